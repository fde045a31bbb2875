// Replacement of the IFC library GeometryGym.Ifc, written from the exporter's calls (not the library): rooted objects
// (project with its units and context, building, element), property sets and relationships. IFC4 / IFC4X3 attribute order.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GeometryGym.Ifc
{
    /// <summary>An object with a GlobalId (a fresh GUID, written in the 22-character form) and a name.</summary>
    public abstract class IfcRoot : StepEntity
    {
        protected IfcRoot(DatabaseIfc db) : base(db) { Guid = Guid.NewGuid(); }
        public Guid Guid { get; set; }
        public string Name { get; set; }
        /// <summary>GlobalId, OwnerHistory, Name, Description.</summary>
        protected string RootArguments() { return Step.GlobalId(Guid) + ",$," + Step.Text(Name) + ",$"; }
    }

    public abstract class IfcObjectDefinition : IfcRoot
    {
        protected IfcObjectDefinition(DatabaseIfc db) : base(db) { }
    }

    /// <summary>The project: lengths in millimetres, plane angles in radians, and the database's 3D model context.</summary>
    public class IfcProject : IfcObjectDefinition
    {
        private readonly IfcGeometricRepresentationContext _context;
        private readonly IfcUnitAssignment _units;
        public IfcProject(DatabaseIfc db, string name) : base(db)
        {
            Name = name;
            _context = db.Context;
            _units = new IfcUnitAssignment(new IfcSIUnit(db, "LENGTHUNIT", ".MILLI.", "METRE"), new IfcSIUnit(db, "PLANEANGLEUNIT", "$", "RADIAN"));
        }
        internal override string Arguments() { return RootArguments() + ",$,$,$,(" + Step.Ref(_context) + ")," + Step.Ref(_units); }
    }

    internal class IfcUnitAssignment : StepEntity
    {
        private readonly IfcSIUnit[] _units;
        internal IfcUnitAssignment(params IfcSIUnit[] units) : base(units[0]._db) { _units = units; }
        internal override string Arguments() { return Step.Refs(_units); }
    }

    internal class IfcSIUnit : StepEntity
    {
        private readonly string _type, _prefix, _name;
        internal IfcSIUnit(DatabaseIfc db, string type, string prefix, string name) : base(db)
        {
            _type = type;
            _prefix = prefix;
            _name = name;
        }
        internal override string Arguments() { return "*,." + _type + ".," + _prefix + ",." + _name + "."; }
    }

    public abstract class IfcProduct : IfcObjectDefinition
    {
        protected readonly IfcLocalPlacement _placement;
        protected readonly IfcProductDefinitionShape _representation;
        protected IfcProduct(DatabaseIfc db, string name, IfcLocalPlacement placement, IfcProductDefinitionShape representation) : base(db)
        {
            Name = name;
            _placement = placement;
            _representation = representation;
        }
        /// <summary>Root attributes, ObjectType, ObjectPlacement, Representation.</summary>
        protected string ProductArguments() { return RootArguments() + ",$," + Step.Ref(_placement) + "," + Step.Ref(_representation); }
    }

    public class IfcBuilding : IfcProduct
    {
        public IfcBuilding(DatabaseIfc db, string name, IfcLocalPlacement placement) : base(db, name, placement, null) { }
        /// <summary>
        /// CompositionType is always ELEMENT, and elevations and address are always unset. The stub
        /// has no setter for them.
        /// </summary>
        internal override string Arguments() { return ProductArguments() + ",$,.ELEMENT.,$,$,$"; }
    }

    public abstract class IfcElement : IfcProduct
    {
        protected IfcElement(DatabaseIfc db, string name, IfcLocalPlacement placement, IfcProductDefinitionShape representation)
            : base(db, name, placement, representation) { }
    }

    public class IfcBuildingElementProxy : IfcElement
    {
        public IfcBuildingElementProxy(DatabaseIfc db, string name, IfcLocalPlacement placement, IfcProductDefinitionShape representation)
            : base(db, name, placement, representation) { }
        /// <summary>
        /// PredefinedType is always unset. The proxy cannot be given a type.
        /// </summary>
        internal override string Arguments() { return ProductArguments() + ",$,$"; }
    }

    public abstract class IfcProperty : StepEntity
    {
        protected IfcProperty(DatabaseIfc db, string name) : base(db) { Name = name; }
        internal string Name { get; }
    }

    /// <summary>A text property: IfcLabel value, or none ($) for null.</summary>
    public class IfcPropertySingleValue : IfcProperty
    {
        private readonly string _value;
        public IfcPropertySingleValue(DatabaseIfc db, string name, string value) : base(db, name) { _value = value; }
        internal override string Arguments() { return Step.Text(Name) + ",$," + (_value == null ? "$" : "IFCLABEL(" + Step.Text(_value) + ")") + ",$"; }
    }

    /// <summary>Named properties; names are unique in a set, so a property replaces an earlier one of the same name.</summary>
    public class IfcPropertySet : IfcRoot
    {
        private readonly List<IfcProperty> _properties = new List<IfcProperty>();
        public IfcPropertySet(DatabaseIfc db, string name) : base(db) { Name = name; }
        /// <summary>The database is the properties' own, so the list must not be empty.</summary>
        public IfcPropertySet(string name, IEnumerable<IfcProperty> properties) : this(properties.First()._db, name)
        {
            foreach (IfcProperty property in properties)
                AddProperty(property);
        }
        public void AddProperty(IfcProperty property)
        {
            int i = _properties.FindIndex(p => p.Name == property.Name);
            if (i >= 0)
                _properties[i] = property;
            else
                _properties.Add(property);
        }
        internal override string Arguments() { return RootArguments() + "," + Step.Refs(_properties); }
    }

    public class IfcRelDefinesByProperties : IfcRoot
    {
        private readonly IfcObjectDefinition _object;
        private readonly IfcPropertySet _definition;
        public IfcRelDefinesByProperties(IfcObjectDefinition relatedObject, IfcPropertySet definition) : base(relatedObject._db)
        {
            _object = relatedObject;
            _definition = definition;
        }
        internal override string Arguments() { return RootArguments() + ",(" + Step.Ref(_object) + ")," + Step.Ref(_definition); }
    }

    public class IfcRelAggregates : IfcRoot
    {
        private readonly IfcObjectDefinition _whole, _part;
        public IfcRelAggregates(IfcObjectDefinition whole, IfcObjectDefinition part) : base(whole._db)
        {
            _whole = whole;
            _part = part;
        }
        internal override string Arguments() { return RootArguments() + "," + Step.Ref(_whole) + ",(" + Step.Ref(_part) + ")"; }
    }

    public class IfcRelContainedInSpatialStructure : IfcRoot
    {
        private readonly List<IfcProduct> _elements;
        private readonly IfcBuilding _structure;
        public IfcRelContainedInSpatialStructure(IfcBuilding structure, List<IfcProduct> elements) : base(structure._db)
        {
            _structure = structure;
            _elements = new List<IfcProduct>(elements);
        }
        internal override string Arguments() { return RootArguments() + "," + Step.Refs(_elements) + "," + Step.Ref(_structure); }
    }
}
