/*
 * Stores each acquisition definition, where one property takes its value from another, as a
 * PnPPropertyAcquisitionRule in project.Rules, paired with a trigger on the source class.
 * SetAcquisitionSource writes a rule and its trigger, and ToDefinition reads the pair back as a
 * PnPAcquisitionDefinition. FindRule finds a rule by class and column and can walk up the base
 * tables. The refresh and update methods run matching rules on rows, either on the row alone or
 * once per qualifying related row. The Acquired or Overridden status of each value is kept as text
 * in the row's acquisition column.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Autodesk.ProcessPower.DataObjects;

namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// State of an acquired value in a row: taken from its source, or overridden by the user
    /// (then acquisition leaves it alone).
    /// </summary>
    public enum AcquisitionStatus
    {
        Acquired,
        Overridden
    }

    /// <summary>
    /// The relationship type through which an acquired value is taken from a related row.
    /// </summary>
    public class PnPAcquisitionRelationship
    {
        public PnPAcquisitionRelationship(string relationshipType)
        {
            RelationshipType = relationshipType;
        }

        public string RelationshipType { get; private set; }
    }

    /// <summary>
    /// A property that takes its value from a source property.
    /// </summary>
    public class PnPAcquisitionDefinition
    {
        public PnPAcquisitionDefinition(PnPObjectProperty property, PnPProperty source, bool? initializeOnly, PnPAcquisitionRelationship relationship)
        {
            Property = property;
            Source = source;
            InitializeOnly = initializeOnly;
            Relationship = relationship;
        }

        public PnPObjectProperty Property { get; private set; }
        public PnPProperty Source { get; private set; }
        /// <summary>
        /// Null means keep the current setting when passed to SetAcquisitionSource: the replaced
        /// rule's value, or false when there was no rule.
        /// </summary>
        public bool? InitializeOnly { get; private set; }
        public PnPAcquisitionRelationship Relationship { get; private set; }
    }

    /// <summary>
    /// Keeps a project's acquisition definitions as acquisition rules with their triggers, and
    /// the per-row status of acquired values in the row's AcquisitionProperties column
    /// ("Column=Status;...").
    /// </summary>
    internal class AcquisitionManager : ProjectService
    {
        internal AcquisitionManager(Project project)
            : base(project)
        {
        }

        public override bool Initialize()
        {
            return true;
        }

        public override bool Terminate()
        {
            return true;
        }

        /// <summary>
        /// There is one rule name per target class and property, so setting a new source replaces
        /// the old rule. For example, class Pipe and property Size give "Acquisition_Pipe_Size".
        /// </summary>
        private static string RuleName(PnPObjectProperty property)
        {
            return "Acquisition_" + property.ClassName + "_" + property.PropertyName;
        }

        private IEnumerable<PnPPropertyAcquisitionRule> AcquisitionRules
        {
            get
            {
                // This is evaluated lazily, so each enumeration rereads project.Rules.
                foreach (PnPRule r in project.Rules)
                {
                    if (r is PnPPropertyAcquisitionRule)
                        yield return (PnPPropertyAcquisitionRule)r;
                }
            }
        }

        private PnPTrigger FindTrigger(string ruleName)
        {
            // Returns the first trigger whose rule name matches, ignoring case, or null when there
            // is none.
            return project.Triggers.Find(t => String.Compare(t.RuleName, ruleName, StringComparison.OrdinalIgnoreCase) == 0);
        }

        /// <summary>
        /// A source of the same class without a relationship reads the row itself; any other
        /// source is read from the related row that caused the run.
        /// </summary>
        public bool SetAcquisitionSource(PnPObjectProperty property, PnPProperty sourceProperty, bool? initializeOnly, PnPAcquisitionRelationship relConstraint)
        {
            if (property == null || sourceProperty == null)
                return false;

            // A source given as a plain PnPProperty has no class of its own and is taken to belong
            // to the target's class.
            PnPObjectProperty source = sourceProperty as PnPObjectProperty;
            string sourceClass = source != null ? source.ClassName : property.ClassName;
            // A rule reads its own row only when there is no relationship and the classes match.
            // For example, Pipe.Size from Pipe.Spec reads the same row, while Pipe.Size from
            // Nozzle.Size, or from any source with a relationship, reads a related row.
            bool sameRow = relConstraint == null && String.Compare(sourceClass, property.ClassName, StringComparison.OrdinalIgnoreCase) == 0;

            string name = RuleName(property);
            bool keepInitializeOnly = false;
            // An existing rule for this name is removed first, but its InitializeOnly value is
            // kept for use when the caller passes null.
            if (project.Rules.Contains(name))
            {
                keepInitializeOnly = ((PnPPropertyAcquisitionRule)project.Rules[name]).InitializeOnly;
                RemoveAcquisitionDefinition(property);
            }

            PnPPropertyAcquisitionRule rule = new PnPPropertyAcquisitionRule(name, property.ClassName, property.PropertyName);
            // The operator's class decides how RunRule runs the rule: a PnPTableColumn reads the
            // row itself, and a PnPRelatedTableColumn reads each related row.
            rule.Operator = sameRow ? new PnPTableColumn(sourceProperty.PropertyName) : new PnPRelatedTableColumn(sourceProperty.PropertyName);
            rule.InitializeOnly = initializeOnly.HasValue ? initializeOnly.Value : keepInitializeOnly;
            rule.RelationshipType = relConstraint != null ? relConstraint.RelationshipType : null;
            project.Rules.Add(rule);
            // The trigger records the source class. ToDefinition reads it back as the source's
            // class, and RunRule uses it to filter related rows.
            project.Triggers.Add(new PnPTrigger(name, sourceClass, PnPTriggerAction.None, sameRow ? PnPTargetObject.Self : PnPTargetObject.Related));
            // Reinitializes the rule manager after the rule and trigger change.
            project.RuleManager.Initialize();
            return true;
        }

        public bool IsAcquisitionProperty(PnPObjectProperty property)
        {
            // Uses the derived lookup, so a property also counts when only a base class of its
            // class has the rule.
            return property != null && GetAcquisitionDefinitionDerived(property) != null;
        }

        public bool IsAcquisitionProperty(string className, string propertyName)
        {
            return IsAcquisitionProperty(new PnPObjectProperty(className, propertyName));
        }

        private static Dictionary<string, string> ParseStatus(PnPRow row)
        {
            // Parses "Size=Overridden;Spec=Acquired" into Size→Overridden and Spec→Acquired. Parts
            // with no '=', or with '=' first, are skipped, and a later duplicate key wins. A null
            // or DBNull cell gives an empty map.
            Dictionary<string, string> map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            object text = row[Project.ACQUISITIONCOLUMN];
            if (text == null || Convert.IsDBNull(text))
                return map;
            foreach (string part in Convert.ToString(text).Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0)
                    map[part.Substring(0, eq)] = part.Substring(eq + 1);
            }
            return map;
        }

        /// <summary>
        /// False when the row is unknown or its table has no acquisition column.
        /// </summary>
        public bool SetAcquisitionStatus(int rowid, string propertyName, AcquisitionStatus status)
        {
            PnPDatabase db = CacheDatabase;
            PnPRow row = db != null ? db.GetRow(rowid) : null;
            if (row == null || !row.Table.AllColumns.Contains(Project.ACQUISITIONCOLUMN))
                return false;

            // The whole cell is rebuilt from the parsed map, so writing it back also drops
            // malformed parts. For example, setting Size to Acquired on "Size=Overridden;x" stores
            // "Size=Acquired".
            Dictionary<string, string> map = ParseStatus(row);
            map[propertyName] = status.ToString();
            List<string> parts = new List<string>();
            foreach (KeyValuePair<string, string> kv in map)
                parts.Add(kv.Key + "=" + kv.Value);
            row[Project.ACQUISITIONCOLUMN] = String.Join(";", parts.ToArray());
            return true;
        }

        public AcquisitionStatus? GetAcquisitionStatus(int rowid, string propertyName)
        {
            PnPDatabase db = CacheDatabase;
            return GetAcquisitionStatus(db != null ? db.GetRow(rowid) : null, propertyName);
        }

        public Dictionary<string, AcquisitionStatus?> GetAcquisitionStatus(int rowid, StringCollection propertyNames)
        {
            PnPDatabase db = CacheDatabase;
            PnPRow row = db != null ? db.GetRow(rowid) : null;
            Dictionary<string, AcquisitionStatus?> result = new Dictionary<string, AcquisitionStatus?>();
            // When the row is missing, every name maps to null.
            foreach (string name in propertyNames)
                result[name] = GetAcquisitionStatus(row, name);
            return result;
        }

        /// <summary>
        /// Null when the row, its acquisition column or a status for the property is missing.
        /// </summary>
        public AcquisitionStatus? GetAcquisitionStatus(PnPRow row, string propertyName)
        {
            if (row == null || !row.Table.AllColumns.Contains(Project.ACQUISITIONCOLUMN))
                return null;
            string text;
            AcquisitionStatus status;
            // Enum.TryParse is case-sensitive here, so "overridden" yields null.
            if (ParseStatus(row).TryGetValue(propertyName, out text) && Enum.TryParse(text, out status))
                return status;
            return null;
        }

        public bool SetAcquisitionIsInitializeOnly(PnPObjectProperty property, bool initializeOnly)
        {
            // Only a rule on the property's own class is changed, not one inherited from a base
            // class. Unlike SetAcquisitionSource, this does not reinitialize the rule manager.
            PnPPropertyAcquisitionRule rule = FindRule(property, false);
            if (rule == null)
                return false;
            rule.InitializeOnly = initializeOnly;
            return true;
        }

        public bool? GetAcquisitionIsInitializeOnly(PnPObjectProperty property)
        {
            PnPPropertyAcquisitionRule rule = FindRule(property, false);
            if (rule == null)
                return null;
            return rule.InitializeOnly;
        }

        public bool AddAcquisitionDefinition(PnPAcquisitionDefinition definition)
        {
            return SetAcquisitionSource(definition.Property, definition.Source, definition.InitializeOnly, definition.Relationship);
        }

        public bool RemoveAcquisitionDefinition(PnPObjectProperty property)
        {
            PnPPropertyAcquisitionRule rule = FindRule(property, false);
            if (rule == null)
                return false;
            // After the removal the rule manager is purged and reinitialized, as
            // SetAcquisitionSource reinitializes it after adding a rule.
            project.Rules.Remove(rule.Name);
            project.RuleManager.Purge();
            project.RuleManager.Initialize();
            return true;
        }

        public List<PnPAcquisitionDefinition> GetAcquisitionDefinitions()
        {
            List<PnPAcquisitionDefinition> list = new List<PnPAcquisitionDefinition>();
            foreach (PnPPropertyAcquisitionRule rule in AcquisitionRules)
                list.Add(ToDefinition(rule));
            return list;
        }

        public PnPAcquisitionDefinition GetAcquisitionDefinition(PnPObjectProperty property)
        {
            PnPPropertyAcquisitionRule rule = FindRule(property, false);
            return rule != null ? ToDefinition(rule) : null;
        }

        /// <summary>
        /// The definition of the property's class or, failing that, of the nearest base class.
        /// </summary>
        public PnPAcquisitionDefinition GetAcquisitionDefinitionDerived(PnPObjectProperty property)
        {
            PnPPropertyAcquisitionRule rule = FindRule(property, true);
            return rule != null ? ToDefinition(rule) : null;
        }

        private PnPAcquisitionDefinition ToDefinition(PnPPropertyAcquisitionRule rule)
        {
            PnPTrigger trigger = FindTrigger(rule.Name);
            // The source class comes from the trigger, or from the target's class when there is no
            // trigger.
            string sourceClass = trigger != null ? trigger.TableName : rule.Classname;
            // The source column is read only when the operator is a PnPTableColumn; otherwise it
            // is null.
            string sourceColumn = rule.Operator is PnPTableColumn ? ((PnPTableColumn)rule.Operator).ColumnName : null;
            return new PnPAcquisitionDefinition(
                new PnPObjectProperty(rule.Classname, rule.ColumnName),
                new PnPObjectProperty(sourceClass, sourceColumn),
                rule.InitializeOnly,
                String.IsNullOrEmpty(rule.RelationshipType) ? null : new PnPAcquisitionRelationship(rule.RelationshipType));
        }

        private PnPPropertyAcquisitionRule FindRule(PnPObjectProperty property, bool derived)
        {
            if (property == null)
                return null;
            PnPTable table = null;
            // With no cache database, or without derived, only the property's own class is
            // searched and the loop makes one pass.
            if (derived && CacheDatabase != null)
                table = CacheDatabase.Tables[property.ClassName];

            // For example, take a rule on Pipe and a property of PipeRun whose base table is Pipe.
            // The first pass checks PipeRun and finds nothing, table then moves to Pipe, and the
            // second pass returns the Pipe rule.
            while (true)
            {
                string cls = table != null ? table.Name : property.ClassName;
                foreach (PnPPropertyAcquisitionRule rule in AcquisitionRules)
                {
                    if (String.Compare(rule.Classname, cls, StringComparison.OrdinalIgnoreCase) == 0 &&
                        String.Compare(rule.ColumnName, property.PropertyName, StringComparison.OrdinalIgnoreCase) == 0)
                        return rule;
                }
                if (table == null || table.BaseTable == null)
                    return null;
                table = table.BaseTable;
            }
        }

        /// <summary>
        /// Runs the property's acquisition rule on the row again: from the row itself, or from
        /// each related row of the trigger's class (through the rule's relationship type).
        /// </summary>
        public bool RefreshAcquisitionValue(int rowid, string propertyName)
        {
            PnPDatabase db = CacheDatabase;
            PnPRow row = db != null ? db.GetRow(rowid) : null;
            if (row == null)
                return false;
            PnPPropertyAcquisitionRule rule = FindRule(new PnPObjectProperty(row.Table.Name, propertyName), true);
            if (rule == null)
                return false;
            RunRule(db, rule, row, null);
            return true;
        }

        private void RunRule(PnPDatabase db, PnPPropertyAcquisitionRule rule, PnPRow row, string relationshipName)
        {
            // A same-row rule runs once, with no other row.
            if (!(rule.Operator is PnPRelatedTableColumn))
            {
                project.RuleManager.RuleEngine.ExecuteRule(rule, row, null);
                return;
            }
            PnPTrigger trigger = FindTrigger(rule.Name);
            // When relationshipName is given, it narrows the related rows further, on top of the
            // rule's own RelationshipType; an empty value means no filter.
            foreach (PnPRelationship rel in db.SelectRowRelationships(row.RowId))
            {
                string relType = rel.RelationshipType;
                if (!String.IsNullOrEmpty(relationshipName) && String.Compare(relType, relationshipName, StringComparison.OrdinalIgnoreCase) != 0)
                    continue;
                if (!String.IsNullOrEmpty(rule.RelationshipType) && String.Compare(relType, rule.RelationshipType, StringComparison.OrdinalIgnoreCase) != 0)
                    continue;
                // A relationship holds two row ids, and the one that is not this row is the other
                // end.
                PnPRow other = db.GetRow(rel[0] == row.RowId ? rel[1] : rel[0]);
                // The other row must pass IsKindOf for the trigger's class; without a trigger, any
                // related row qualifies.
                if (other != null && (trigger == null || other.Table.IsKindOf(trigger.TableName)))
                    project.RuleManager.RuleEngine.ExecuteRule(rule, row, other);
            }
        }

        /// <summary>
        /// Refreshes every acquired property of the rows of the given tables in the drawing.
        /// </summary>
        public bool UpdateExternalAcquisitionValues(int dwgId, StringCollection tblNames)
        {
            if (DataLinksManager == null || tblNames == null)
                return false;
            foreach (string tbl in tblNames)
            {
                // Passing a null relationship name runs each matching rule through every
                // relationship the rule allows.
                PnPRowIdArray rids = DataLinksManager.SelectAcPpRowIds(dwgId, tbl);
                UpdateRows(rids, null);
            }
            return true;
        }

        /// <summary>
        /// Refreshes the acquired properties of the given rows that are taken through the named
        /// relationship type.
        /// </summary>
        public bool UpdateExternalAcquisitionValues(int dwgId, string tblName, string relationshipName, PnPRowIdArray rids)
        {
            if (DataLinksManager == null || rids == null)
                return false;
            UpdateRows(rids, relationshipName);
            return true;
        }

        private void UpdateRows(PnPRowIdArray rids, string relationshipName)
        {
            PnPDatabase db = CacheDatabase;
            if (db == null || rids == null)
                return;
            foreach (int rid in rids)
            {
                PnPRow row = db.GetRow(rid);
                if (row == null)
                    continue;
                // Each row gets every rule whose class it passes IsKindOf for, so rules on base
                // classes run too. The rules are copied to a list first, so the loop does not
                // enumerate project.Rules while the rules run.
                foreach (PnPPropertyAcquisitionRule rule in new List<PnPPropertyAcquisitionRule>(AcquisitionRules))
                {
                    if (row.Table.IsKindOf(rule.Classname))
                        RunRule(db, rule, row, relationshipName);
                }
            }
        }
    }
}
