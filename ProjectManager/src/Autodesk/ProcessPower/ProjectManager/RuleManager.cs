using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataLinks;

namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// Holds a project's rule engine and keeps its triggers in order: it starts and stops the
    /// engine, adds self triggers for class rules and drops triggers whose rule is gone.
    /// </summary>
    internal class RuleManager : ProjectService
    {
        private readonly RuleEngine m_engine;

        internal RuleManager(Project project)
            : base(project)
        {
            m_engine = new RuleEngine(this);
            Rules.Manager = this;
        }

        public RuleEngine RuleEngine
        {
            get { return m_engine; }
        }

        public PnPRulesCollection Rules
        {
            get { return project.Rules; }
        }

        public PnPTriggersCollection Triggers
        {
            get { return project.Triggers; }
        }

        /// <summary>
        /// (Re)starts the engine for the current rules; a second call does not subscribe twice.
        /// </summary>
        public override bool Initialize()
        {
            Rules.Manager = this;
            m_engine.Terminate();
            SortTriggers();
            return m_engine.Initialize();
        }

        public override bool Terminate()
        {
            return m_engine.Terminate();
        }

        /// <summary>
        /// Adds a trigger that runs the rule on each new row of its class, unless one exists.
        /// </summary>
        public void AddSelfTrigger(PnPClassRule rule)
        {
            foreach (PnPTrigger t in Triggers)
            {
                if (t.Target == PnPTargetObject.Self &&
                    String.Compare(t.RuleName, rule.Name, StringComparison.OrdinalIgnoreCase) == 0 &&
                    String.Compare(t.TableName, rule.Classname, StringComparison.OrdinalIgnoreCase) == 0)
                    return;
            }
            Triggers.Add(new PnPTrigger(rule.Name, rule.Classname, PnPTriggerAction.None, PnPTargetObject.Self));
        }

        /// <summary>
        /// Removes the triggers whose rule no longer exists.
        /// </summary>
        public void Purge()
        {
            Triggers.RemoveAll(t => !Rules.Contains(t.RuleName));
        }

        /// <summary>
        /// Orders the triggers so that rules of more derived classes come first (the engine
        /// stops at the first class that decides); equal depths keep their order. Without a
        /// cache database the order is kept. The engine's acquisition hierarchy, which follows
        /// this order, is then rebuilt (triggers are loaded after the rules).
        /// </summary>
        public void SortTriggers()
        {
            PnPDatabase db = CacheDatabase;
            if (db != null && Triggers.Count > 1)
            {
                List<KeyValuePair<int, PnPTrigger>> keyed = new List<KeyValuePair<int, PnPTrigger>>();
                foreach (PnPTrigger t in Triggers)
                {
                    string cls = t.TableName;
                    if (Rules.Contains(t.RuleName) && Rules[t.RuleName] is PnPClassRule)
                        cls = ((PnPClassRule)Rules[t.RuleName]).Classname;
                    keyed.Add(new KeyValuePair<int, PnPTrigger>(ClassDepth(db, cls), t));
                }

                // OrderByDescending is a stable sort.
                List<PnPTrigger> sorted = keyed.OrderByDescending(k => k.Key).Select(k => k.Value).ToList();
                Triggers.Clear();
                Triggers.AddRange(sorted);
            }
            m_engine.BuildAcquisitionPropertyHierarchy();
        }

        private static int ClassDepth(PnPDatabase db, string className)
        {
            int depth = 0;
            PnPTable table = String.IsNullOrEmpty(className) ? null : db.Tables[className];
            while (table != null)
            {
                depth++;
                table = table.BaseTable;
            }
            return depth;
        }
    }

    /// <summary>
    /// A rule running on a row; equal when rule name (without case) and row id are equal.
    /// </summary>
    internal class RuleRowIdEntry
    {
        public RuleRowIdEntry(string ruleName, int rowId)
        {
            RuleName = ruleName;
            RowId = rowId;
        }

        public string RuleName { get; private set; }
        public int RowId { get; private set; }

        /// <summary>
        /// The entry for the end of the relationship (r0, r1) that is not the source row.
        /// </summary>
        public static RuleRowIdEntry MakeTargetRowRuleEntry(string ruleName, PnPRow source, PnPRow target, int r0, int r1)
        {
            if (target != null)
                return new RuleRowIdEntry(ruleName, target.RowId);
            return new RuleRowIdEntry(ruleName, r0 == source.RowId ? r1 : r0);
        }

        public override bool Equals(object obj)
        {
            RuleRowIdEntry other = obj as RuleRowIdEntry;
            return other != null && other.RowId == RowId &&
                String.Compare(other.RuleName, RuleName, StringComparison.OrdinalIgnoreCase) == 0;
        }

        public override int GetHashCode()
        {
            return RowId ^ (RuleName == null ? 0 : RuleName.ToUpperInvariant().GetHashCode());
        }
    }

    /// <summary>
    /// Marks a rule and row pair as running for the engine while it lives; IsRuleSet is false
    /// when the pair was already running (and the mark is then left to its owner).
    /// </summary>
    internal class RuleStackHelper : IDisposable
    {
        private RuleEngine m_engine;
        private RuleRowIdEntry m_entry;

        public RuleStackHelper(RuleEngine engine, RuleRowIdEntry entry)
        {
            m_engine = engine;
            m_entry = entry;
            IsRuleSet = !engine.IsRuleInProcess(entry);
            if (IsRuleSet)
                engine.AddRuleInProcess(entry);
        }

        public bool IsRuleSet { get; private set; }

        public void Dispose()
        {
            if (IsRuleSet)
                m_engine.RemoveRuleInProcess(m_entry);
            IsRuleSet = false;
        }
    }

    /// <summary>
    /// Line-group helpers of the rule engine. A group row belongs to a drawing when it, or a row
    /// related to it, is linked to an object of that drawing.
    /// </summary>
    internal static class Utils
    {
        public static bool DoesGroupBelongToDwg(int rowId, int dwgId, DataLinksManager dlm)
        {
            if (dlm.HasLinksInDwg(rowId, dwgId))
                return true;
            PnPRowIdArray related = dlm.GetRelatedRowIds(rowId);
            if (related != null)
            {
                foreach (int id in related)
                {
                    if (dlm.HasLinksInDwg(id, dwgId))
                        return true;
                }
            }
            return false;
        }

        public static PnPRowIdArray CollectLineGroupsInDrawing(Database db, DataLinksManager dlm, string className)
        {
            PnPRowIdArray result = new PnPRowIdArray();
            int dwgId = dlm.GetDrawingId(db);
            PnPTable table = dlm.GetPnPDatabase().Tables[className];
            if (dwgId == -1 || table == null)
                return result;
            foreach (PnPRow row in table.Select())
            {
                if (DoesGroupBelongToDwg(row.RowId, dwgId, dlm))
                    result.AddLast(row.RowId);
            }
            return result;
        }
    }
}
