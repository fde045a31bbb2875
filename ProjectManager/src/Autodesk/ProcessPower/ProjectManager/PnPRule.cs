using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Autodesk.ProcessPower.DataObjects;

namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// What a rule runs on: the project, the cache database, the row (and its table), the row
    /// that caused the run (the other end of a relationship) and the rule itself.
    /// </summary>
    public class PnPProjectExecutionContext
    {
        private Stack<string> m_modifiedColumns = new Stack<string>();

        /// <summary>
        /// Columns being written by running rules, the innermost on top.
        /// </summary>
        public Stack<string> ModifiedColumns
        {
            get { return m_modifiedColumns; }
        }

        public Project ProjectObject { get; set; }
        public PnPDatabase Database { get; set; }
        public PnPTable Table { get; set; }
        public PnPRow Row { get; set; }
        public PnPRow SourceRow { get; set; }
        public PnPClassRule Rule { get; set; }
    }

    /// <summary>
    /// A named rule of the project (serialised in ProjectRules/ArrayOfPnPRule).
    /// </summary>
    [XmlInclude(typeof(PnPClassRule))]
    public class PnPRule : ICloneable
    {
        public PnPRule()
        {
        }

        public PnPRule(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public virtual object Clone()
        {
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// A rule for the rows of a class: running it evaluates its operator on the row.
    /// </summary>
    public class PnPClassRule : PnPRule
    {
        public PnPClassRule()
        {
        }

        public PnPClassRule(string name, string className)
            : base(name)
        {
            Classname = className;
        }

        public string Classname { get; set; }

        public PnPOperator Operator { get; set; }

        public virtual void Execute(PnPProjectExecutionContext context)
        {
            if (Operator != null && context.Row != null)
                Operator.Evaluate(context);
        }

        public override object Clone()
        {
            PnPClassRule copy = (PnPClassRule)base.Clone();
            if (Operator != null)
                copy.Operator = Operator.Clone();
            return copy;
        }
    }

    /// <summary>
    /// A rule that sets a column of the row from a source (its operator): the same row, the
    /// related row that caused the run, or any related row. An overridden value is left alone,
    /// and an initialize-only rule fills only an empty value.
    /// </summary>
    public class PnPPropertyAcquisitionRule : PnPClassRule
    {
        public PnPPropertyAcquisitionRule()
        {
        }

        public PnPPropertyAcquisitionRule(string name, string className, string columnName)
            : base(name, className)
        {
            ColumnName = columnName;
        }

        public string ColumnName { get; set; }

        public bool InitializeOnly { get; set; }

        /// <summary>
        /// Relationship type the source must be reached through; empty for any.
        /// </summary>
        public string RelationshipType { get; set; }

        public override void Execute(PnPProjectExecutionContext context)
        {
            PnPRow row = context.Row;
            if (row == null || Operator == null || !row.Table.AllColumns.Contains(ColumnName))
                return;
            if (context.SourceRow != null && !String.IsNullOrEmpty(RelationshipType) && !IsRelatedThroughType(context))
                return;

            Project project = context.ProjectObject;
            if (project != null && project.AcquisitionManager.GetAcquisitionStatus(row, ColumnName) == AcquisitionStatus.Overridden)
                return;

            object current = row[ColumnName];
            if (InitializeOnly && current != null && !Convert.IsDBNull(current) && Convert.ToString(current).Length > 0)
                return;

            object value = Operator.Evaluate(context);
            if (value == null)
                return;

            context.ModifiedColumns.Push(ColumnName);
            try
            {
                row[ColumnName] = value;
                if (project != null)
                    project.AcquisitionManager.SetAcquisitionStatus(row.RowId, ColumnName, AcquisitionStatus.Acquired);
            }
            finally
            {
                context.ModifiedColumns.Pop();
            }
        }

        /// <summary>
        /// True when the row and the source row are related through the rule's relationship type.
        /// </summary>
        private bool IsRelatedThroughType(PnPProjectExecutionContext context)
        {
            int source = context.SourceRow.RowId;
            foreach (PnPRelationship rel in context.Database.SelectRowRelationships(context.Row.RowId))
            {
                if ((rel[0] == source || rel[1] == source) && String.Compare(rel.RelationshipType, RelationshipType, StringComparison.OrdinalIgnoreCase) == 0)
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// An expression of a rule; Evaluate gives its value for the context's row.
    /// </summary>
    [XmlInclude(typeof(PnPLiteral))]
    [XmlInclude(typeof(PnPTableColumn))]
    [XmlInclude(typeof(PnPRelatedTableColumn))]
    [XmlInclude(typeof(PnPAnyRelatedTableColumn))]
    [XmlInclude(typeof(PnPSwitch))]
    [XmlInclude(typeof(PnPAssignment))]
    public abstract class PnPOperator
    {
        public abstract object Evaluate(PnPProjectExecutionContext context);

        public virtual PnPOperator Clone()
        {
            return (PnPOperator)MemberwiseClone();
        }
    }

    public class PnPLiteral : PnPOperator
    {
        public PnPLiteral()
        {
        }

        public PnPLiteral(object value)
        {
            Value = value;
        }

        public object Value { get; set; }

        public override object Evaluate(PnPProjectExecutionContext context)
        {
            return Value;
        }
    }

    /// <summary>
    /// The value of a column of the context's row (null when the row has no such column).
    /// </summary>
    public class PnPTableColumn : PnPOperator
    {
        public PnPTableColumn()
        {
        }

        public PnPTableColumn(string columnName)
        {
            ColumnName = columnName;
        }

        public string ColumnName { get; set; }

        protected static object ReadColumn(PnPRow row, string column)
        {
            if (row == null || row.Table == null || !row.Table.AllColumns.Contains(column))
                return null;
            object value = row[column];
            return Convert.IsDBNull(value) ? null : value;
        }

        public override object Evaluate(PnPProjectExecutionContext context)
        {
            return ReadColumn(context.Row, ColumnName);
        }
    }

    /// <summary>
    /// The value of a column of the related row that caused the run. Without one (a source value
    /// changed), of the first row related to the context's row, through the acquisition rule's
    /// relationship type, of the class its Related trigger names, that has a value there.
    /// </summary>
    public class PnPRelatedTableColumn : PnPTableColumn
    {
        public PnPRelatedTableColumn()
        {
        }

        public PnPRelatedTableColumn(string columnName)
            : base(columnName)
        {
        }

        public override object Evaluate(PnPProjectExecutionContext context)
        {
            if (context.SourceRow != null || context.Row == null || context.Database == null)
                return ReadColumn(context.SourceRow, ColumnName);

            PnPPropertyAcquisitionRule rule = context.Rule as PnPPropertyAcquisitionRule;
            PnPTrigger trigger = rule == null || context.ProjectObject == null ? null : context.ProjectObject.Triggers.Find(t =>
                t.Target == PnPTargetObject.Related && String.Compare(t.RuleName, rule.Name, StringComparison.OrdinalIgnoreCase) == 0);
            foreach (PnPRelationship rel in context.Database.SelectRowRelationships(context.Row.RowId))
            {
                if (rule != null && !String.IsNullOrEmpty(rule.RelationshipType) &&
                    String.Compare(rel.RelationshipType, rule.RelationshipType, StringComparison.OrdinalIgnoreCase) != 0)
                    continue;
                PnPRow other = context.Database.GetRow(rel[0] == context.Row.RowId ? rel[1] : rel[0]);
                object value = other != null && (trigger == null || other.Table.IsKindOf(trigger.TableName)) ? ReadColumn(other, ColumnName) : null;
                if (value != null)
                    return value;
            }
            return null;
        }
    }

    /// <summary>
    /// The value of a column of the source row, or else of the first related row that has a
    /// value in that column.
    /// </summary>
    public class PnPAnyRelatedTableColumn : PnPRelatedTableColumn
    {
        public PnPAnyRelatedTableColumn()
        {
        }

        public PnPAnyRelatedTableColumn(string columnName)
            : base(columnName)
        {
        }

        public override object Evaluate(PnPProjectExecutionContext context)
        {
            object value = ReadColumn(context.SourceRow, ColumnName);
            if (value != null || context.Row == null || context.Database == null)
                return value;

            foreach (PnPRelationship rel in context.Database.SelectRowRelationships(context.Row.RowId))
            {
                int other = rel[0] == context.Row.RowId ? rel[1] : rel[0];
                value = ReadColumn(context.Database.GetRow(other), ColumnName);
                if (value != null)
                    return value;
            }
            return null;
        }
    }

    /// <summary>
    /// Chooses an action by the value of its operand; the default action runs when no case
    /// matches (cases compared without case).
    /// </summary>
    public class PnPSwitch : PnPOperator
    {
        public PnPSwitch()
        {
            Cases = new List<PnPCase>();
        }

        public PnPSwitch(PnPOperator switchOperand, PnPOperator defaultAction)
            : this()
        {
            SwitchOperand = switchOperand;
            Default = defaultAction;
        }

        public PnPOperator SwitchOperand { get; set; }
        public PnPOperator Default { get; set; }
        public List<PnPCase> Cases { get; set; }

        public PnPCase FindCase(string value)
        {
            foreach (PnPCase c in Cases)
            {
                if (String.Compare(c.Value, value, StringComparison.OrdinalIgnoreCase) == 0)
                    return c;
            }
            return null;
        }

        public override object Evaluate(PnPProjectExecutionContext context)
        {
            object operand = SwitchOperand != null ? SwitchOperand.Evaluate(context) : null;
            PnPCase match = operand != null ? FindCase(Convert.ToString(operand)) : null;
            PnPOperator action = match != null ? match.Action : Default;
            return action != null ? action.Evaluate(context) : null;
        }

        public override PnPOperator Clone()
        {
            PnPSwitch copy = (PnPSwitch)base.Clone();
            copy.SwitchOperand = SwitchOperand != null ? SwitchOperand.Clone() : null;
            copy.Default = Default != null ? Default.Clone() : null;
            copy.Cases = new List<PnPCase>();
            foreach (PnPCase c in Cases)
                copy.Cases.Add(new PnPCase(c.Value, c.Action != null ? c.Action.Clone() : null));
            return copy;
        }
    }

    public class PnPCase
    {
        public PnPCase()
        {
        }

        public PnPCase(string value, PnPOperator action)
        {
            Value = value;
            Action = action;
        }

        public string Value { get; set; }
        public PnPOperator Action { get; set; }
    }

    /// <summary>
    /// Writes the value of its source into a property of the context's row (when the row has a
    /// column of that name) and gives that value.
    /// </summary>
    public class PnPAssignment : PnPOperator
    {
        public PnPAssignment()
        {
        }

        public PnPAssignment(PnPObjectProperty target, PnPOperator source)
        {
            Target = target;
            Source = source;
        }

        public PnPObjectProperty Target { get; set; }
        public PnPOperator Source { get; set; }

        public override object Evaluate(PnPProjectExecutionContext context)
        {
            object value = Source != null ? Source.Evaluate(context) : null;
            PnPRow row = context.Row;
            if (Target != null && row != null && row.Table.AllColumns.Contains(Target.PropertyName))
                row[Target.PropertyName] = value ?? DBNull.Value;
            return value;
        }

        public override PnPOperator Clone()
        {
            PnPAssignment copy = (PnPAssignment)base.Clone();
            copy.Source = Source != null ? Source.Clone() : null;
            return copy;
        }
    }

    /// <summary>
    /// A property by name.
    /// </summary>
    [XmlInclude(typeof(PnPObjectProperty))]
    public class PnPProperty
    {
        public PnPProperty()
        {
        }

        public PnPProperty(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; set; }
    }

    /// <summary>
    /// A property of the objects of a class.
    /// </summary>
    public class PnPObjectProperty : PnPProperty
    {
        public static string Styles = "Styles";
        public static string GraphicalStyle = "GraphicalStyle";

        public PnPObjectProperty()
        {
        }

        public PnPObjectProperty(string className, string propertyName)
            : base(propertyName)
        {
            ClassName = className;
        }

        public string ClassName { get; set; }
    }
}
