/*
 * Runs project rules on data-link events: Initialize subscribes a handler that sends created rows
 * and relationships to ProcessTriggers and acquisition-value changes to UpdateAcquisitionValue.
 * ProcessTriggers matches triggers to the row's table and runs each rule on the row, on rows
 * across its relationships, or on all rows of the rule's class in the drawing. Each run is wrapped
 * in a RuleStackHelper for a rule/row entry and goes ahead only when IsRuleSet is true.
 * ExecuteRule fills one shared execution context and executes the class rule, first checking
 * acquisition rules against the map built by BuildAcquisitionPropertyHierarchy.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using acApp = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.Common;
using System.Collections.Specialized;
using Autodesk.ProcessPower.Utils;
using System.Windows.Forms;

namespace Autodesk.ProcessPower.ProjectManager
{
    internal class RuleEngine : IService
    {
        /// <summary>
        /// Created on first read of the property, and then reused by every ExecuteRule call.
        /// Setting it to null makes the next read create a fresh context.
        /// </summary>
        private PnPProjectExecutionContext classContext;

        public PnPProjectExecutionContext ClassRuleExecutionContext
        {
            get
            {
                if (classContext == null)
                    classContext = new PnPProjectExecutionContext();
                return classContext;
            }
            set { classContext = value; }
        }

        private readonly RuleManager manager;
        public RuleManager RuleManager
        {
            get { return manager; }
        }

        /// <summary>
        /// Row ids whose data-link event is being handled. Only the keys matter; the value is
        /// always true. IsProcessing reports whether any row is in the set.
        /// </summary>
        private SortedList<int, bool> rowsInProcess = new SortedList<int, bool>();

        public bool IsProcessing
        {
            get { return rowsInProcess.Count != 0; }
        }

        /// <summary>
        /// Rule/row entries managed through IsRuleInProcess, AddRuleInProcess and
        /// RemoveRuleInProcess. Only the keys matter; the stored value is always false.
        /// </summary>
        private Dictionary<RuleRowIdEntry, bool> rulesInProcess = new Dictionary<RuleRowIdEntry, bool>();

        /// <summary>
        /// Nesting counter for muting events. Two StopHandlingEvents calls followed by one
        /// ResumeHandlingEvents leave it at 1, so events are still ignored. Resuming at zero does
        /// nothing, so the count never goes negative.
        /// </summary>
        private int m_nDisable = 0;
        public void StopHandlingEvents()
        {
            m_nDisable++;
        }

        public void ResumeHandlingEvents()
        {
            if (m_nDisable > 0)
                m_nDisable--;
        }

        public bool HandlingEvents
        {
            get
            {
                return m_nDisable == 0;
            }
        }

        internal bool IsRuleInProcess(RuleRowIdEntry rentry)
        {
            return rulesInProcess.ContainsKey(rentry);
        }

        internal void AddRuleInProcess(RuleRowIdEntry rentry)
        {
            rulesInProcess[rentry] = false;
        }

        internal void RemoveRuleInProcess(RuleRowIdEntry rentry)
        {
            // The null check keeps a null key away from the dictionary, which throws on null. An
            // entry that is absent is ignored.
            if (rentry != null && rulesInProcess.ContainsKey(rentry))
                rulesInProcess.Remove(rentry);
        }

        // Keep a tab of Acquisition Rules to their property hierarchy
        // Eg. PressureDrop  : MechanicalEquipment, Equipment, PipeRun, PipingComponent
        //     BorrowPressure: Pump, Vessel, RotoDynamicEquipment, MechanicalEquipment, 
        //                     ProcessEquipment, Equipment
        private SortedList<String, StringCollection> acqPropHierarchy = new SortedList<string, StringCollection>(StringComparer.Ordinal);

        protected internal RuleEngine(RuleManager manager)
        {
            if (manager == null)
            {
                throw new Autodesk.AutoCAD.Runtime.Exception(
                    ErrorStatus.NullObjectPointer);
            }

            this.manager = manager;
        }

        /// <summary>
        /// With no rules there is nothing to react to, so it reports success without subscribing.
        /// It fails when there is no data-links manager, and otherwise returns false only if the
        /// subscription throws.
        /// </summary>
        public bool Initialize()
        {
            if (RuleManager.Rules.Count == 0)
                return true;

            if (RuleManager.DataLinksManager == null)
            {
                return false;
            }

            bool ret = true;

            try
            {
                RuleManager.DataLinksManager.DataLinkOperationOccurred += new DataLinkEventHandler(this.DataLinksManager_DataLinkOperationOccurred);
            }
            catch (System.Exception)
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Mirrors Initialize. Removing a new delegate for the same instance method detaches the
        /// earlier one, because delegates compare equal on target and method.
        /// </summary>
        public bool Terminate()
        {
            if (RuleManager.Rules.Count == 0)
                return true;

            if (RuleManager.DataLinksManager == null)
            {
                return false;
            }

            bool ret = true;

            try
            {
                RuleManager.DataLinksManager.DataLinkOperationOccurred -= new DataLinkEventHandler(this.DataLinksManager_DataLinkOperationOccurred);
            }
            catch (System.Exception)
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Decides whether an acquisition rule should yield to another rule for the same column
        /// that targets a more derived class. It walks the class list registered for the column in
        /// order: a name missing from the cache gives false, the rule's own class gives true, and a
        /// class derived from the rule's class that the target also derives from gives false.
        /// Example: list [MechanicalEquipment, Equipment], rule on Equipment, target Pump; the
        /// first entry yields false if MechanicalEquipment is kind of Equipment and Pump is kind of
        /// MechanicalEquipment.
        /// </summary>
        private bool IsRuleMostSpecificForClass(PnPPropertyAcquisitionRule acqRule, string targetClassName)
        {
            if (acqRule == null)
                return false;

            if (acqPropHierarchy == null)
                return true;
            if (String.IsNullOrEmpty(targetClassName))
                return true;
            // A column with no registered classes, or an empty target name, means no competing
            // rule is known, so the rule applies.
            if (!acqPropHierarchy.ContainsKey(acqRule.ColumnName))
                return true;

            PnPTable targetClass = null;
            try
            {
                // A throwing table lookup is swallowed and treated the same as a missing target
                // table, which rejects the rule.
                targetClass = RuleManager.CacheDatabase.Tables[targetClassName];
            }
            catch
            {
            }

            if (targetClass == null)
                return false;

            bool? bIsRuleMostSpecificForClass = null;

            StringCollection classHierarchy = acqPropHierarchy[acqRule.ColumnName];
            foreach (String className in classHierarchy)
            {
                PnPTable definedClass = null;
                try
                {
                    definedClass = RuleManager.CacheDatabase.Tables[className];
                }
                catch
                {
                }

                if (definedClass == null)
                {
                    bIsRuleMostSpecificForClass = false;
                    break;
                }

                if (String.CompareOrdinal(acqRule.Classname, className) == 0)
                {
                    bIsRuleMostSpecificForClass = true;
                    break;
                }

                if (definedClass.IsKindOf(acqRule.Classname) && targetClass.IsKindOf(className))
                {
                    bIsRuleMostSpecificForClass = false;
                    break;
                }
            }

            // The list ended without a decision, for example because it was empty, so the rule is
            // accepted.
            if (bIsRuleMostSpecificForClass == null)
                return true;

            return bIsRuleMostSpecificForClass.Value;
        }

        /// <summary>
        /// Returns true when the rule's operand column differs from the column that was modified
        /// most recently (the entry returned by Peek). ProcessTriggers then skips the rule. With no
        /// modified column, an empty one, or an operator of none of the checked kinds, it returns
        /// false and the rule stays eligible. The first operator type that matches decides.
        /// </summary>
        private bool IsDisjointFromLastColumnValueChange(PnPRule rule)
        {
            if (ClassRuleExecutionContext.ModifiedColumns.Count == 0)
                return false;

            bool retVal = false;
            String peek = ClassRuleExecutionContext.ModifiedColumns.Peek();
            if (!String.IsNullOrEmpty(peek))
            {
                PnPClassRule classRule = rule as PnPClassRule;
                PnPPropertyAcquisitionRule acqRule = rule as PnPPropertyAcquisitionRule;

                if (acqRule != null)
                {
                    if (acqRule.Operator is PnPAnyRelatedTableColumn)
                        retVal = ((PnPAnyRelatedTableColumn)acqRule.Operator).ColumnName != peek;
                    else if (acqRule.Operator is PnPRelatedTableColumn)
                        retVal = ((PnPRelatedTableColumn)acqRule.Operator).ColumnName != peek;
                    else if (acqRule.Operator is PnPTableColumn)
                        retVal = ((PnPTableColumn)acqRule.Operator).ColumnName != peek;
                }
                else if (classRule != null && classRule.Operator is PnPSwitch)
                {
                    // A switch whose operand is not a table column leaves the result false, so the
                    // rule is not treated as disjoint.
                    PnPTableColumn switchOpSwitchOperand = ((PnPSwitch)classRule.Operator).SwitchOperand as PnPTableColumn;
                    if (switchOpSwitchOperand != null)
                    {
                        retVal = switchOpSwitchOperand.ColumnName != peek;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Handling ControlValve Body Special Case
        /// </summary>
        private bool ProcessTriggerForControlValve(PnPRow row, PnPTrigger trigger, PnPTargetObject? targetType, PnPRule rule)
        {
            bool bResult = false;

            // The as cast yields null when the BodyType value is not a string. targetTable starts
            // as that raw value and is passed by ref to FindGlobalString, which can replace it
            // with the string-table entry.
            string bodyTypeEntry = row["BodyType"] as string;
            string targetTable = bodyTypeEntry;

            Project project = RuleManager.Project;
            // Returning false here makes ProcessTriggers fall through to its generic trigger
            // handling for this row.
            if (project == null || !project.Isloaded())
                return bResult;

            AppStringTableReader stringTableReader = project.OwnerPlantProject.GetStringTableReader();
            AppStringTableReader.StringTableType stringTableType = project.GetStringTableType();

            if (row.Table.AllColumns.Contains("BodyType"))
            {
                stringTableReader.FindGlobalString(stringTableType, bodyTypeEntry, ref targetTable);
            }

            // Only triggers that target Self, whose table name matches the resolved body type
            // case-insensitively, are handled here. A true result is returned only when the rule
            // actually ran, and it makes ProcessTriggers skip the generic path for this trigger.
            if (String.Compare(targetTable, trigger.TableName, true) == 0 && trigger.Target == PnPTargetObject.Self)
            {
                if (!targetType.HasValue ||
                    trigger.Target == targetType.Value)
                {
                    Boolean executeRule = false;
                    // The guard is held while the rule runs, so a run it raises again on the
                    // same row is blocked.
                    using (RuleStackHelper help = new RuleStackHelper(this, new RuleRowIdEntry(rule.Name, row.RowId)))
                    {
                        executeRule = help.IsRuleSet;

                        if (executeRule)
                        {
                            ExecuteRule(rule, row, null);
                            bResult = true;
                        }
                    }
                }
            }
            return bResult;
        }

        /// <summary>
        /// Only triggers with action None are considered. A null targetType accepts every trigger
        /// target, while a given value limits the run to triggers with that target. After the
        /// ControlValve special case, a trigger applies when the row's table is kind of the
        /// trigger's table, the rule is not disjoint from the last column change, and the trigger's
        /// table is not SSPL$ControlValve_Normally. Self, Related and Rule targets are then handled
        /// separately.
        /// </summary>
        internal void ProcessTriggers(PnPRow row, PnPTargetObject? targetType, int dwgId, PpCommonRelationship? rel, PnPRow row2)
        {
            if (row == null)
                return;

            PnPDatabase cache = RuleManager.CacheDatabase;

            PnPRelationship[] relationships = null;
            foreach (PnPTrigger trigger in RuleManager.Triggers)
            {
                if (trigger.Action != PnPTriggerAction.None)
                    continue;

                PnPRule rule = null;
                // A rule lookup that throws skips this trigger and moves on to the next one.
                if (RuleManager.Rules.Contains(trigger.RuleName))
                {
                    try
                    {
                        rule = RuleManager.Rules[trigger.RuleName];
                    }
                    catch
                    {
                        continue;
                    }

                    PnPTable table = row.Table;
                    if (String.Compare(table.Name, "ControlValve", true) == 0 && ProcessTriggerForControlValve(row, trigger, targetType, rule))
                        continue;
                    if (table.IsKindOf(trigger.TableName) &&
                        !IsDisjointFromLastColumnValueChange(rule) &&
                        String.Compare(trigger.TableName, "SSPL$ControlValve_Normally", true) != 0)
                    {
                        if (trigger.Target == PnPTargetObject.Self)
                        {
                            if (!targetType.HasValue || trigger.Target == targetType.Value)
                            {
                                using (RuleStackHelper help = new RuleStackHelper(this, new RuleRowIdEntry(rule.Name, row.RowId)))
                                {
                                    if (help.IsRuleSet)
                                    {
                                        ExecuteRule(rule, row, null);
                                    }
                                }
                            }
                        }

                        if (trigger.Target == PnPTargetObject.Related)
                        {
                            if (targetType.HasValue && trigger.Target != targetType.Value)
                                continue;

                            // A given relationship with a positive id is processed alone, and the
                            // relationship scan is skipped. Otherwise the code scans every
                            // relationship of the row.
                            if (rel.HasValue)
                            {
                                if (rel.Value.RelationshipId > 0)
                                {
                                    RuleRowIdEntry entry = RuleRowIdEntry.MakeTargetRowRuleEntry(rule.Name, row, row2, rel.Value.RowId1, rel.Value.RowId2);

                                    using (RuleStackHelper help = new RuleStackHelper(this, entry))
                                    {
                                        if (help.IsRuleSet)
                                        {
                                            ProcessTriggerRelated(rule, rel.Value.RowId1, rel.Value.RowId2, row, row2, dwgId);
                                        }
                                    }

                                    continue;
                                }
                            }

                            // Fetched at most once per call and reused by every later trigger with
                            // a Related target on the same row.
                            if (relationships == null)
                            {
                                relationships = cache.SelectRowRelationships(row.RowId);
                            }

                            foreach (PnPRelationship compRel in relationships)
                            {
                                try
                                {
                                    // Reading the guid acts as a check. A relationship whose guid
                                    // read throws is skipped.
                                    Guid gidCheck = compRel.RelationshipGuid;
                                }
                                catch (System.Exception)
                                {
                                    continue;
                                }

                                // The two indexes are the relationship's row ids.
                                // ProcessTriggerRelated picks whichever one is not this row.
                                RuleRowIdEntry entry = RuleRowIdEntry.MakeTargetRowRuleEntry(rule.Name, row, null, compRel[0], compRel[1]);
                                using (RuleStackHelper help = new RuleStackHelper(this, entry))
                                {
                                    if (help.IsRuleSet)
                                    {
                                        ProcessTriggerRelated(rule, compRel[0], compRel[1], row, null, dwgId);
                                    }
                                }
                            }

                            continue;
                        }

                        if (trigger.Target == PnPTargetObject.Rule)
                        {
                            if (targetType.HasValue && trigger.Target != targetType.Value)
                                continue;

                            PnPPropertyAcquisitionRule acqRule = rule as PnPPropertyAcquisitionRule;
                            if (acqRule != null)
                            {
                                PnPTable acqTable = RuleManager.CacheDatabase.Tables[acqRule.Classname];
                                if (acqTable != null)
                                {
                                    // Line groups are collected from the working database through
                                    // the utility, not by a drawing-id row query. Ids of -1 are
                                    // skipped.
                                    if (acqRule.Classname.Equals("PipeLineGroup") || acqRule.Classname.Equals("SignalLineGroup"))
                                    {
                                        PnPRowIdArray rowIds = null;
                                        rowIds = Utils.CollectLineGroupsInDrawing(HostApplicationServices.WorkingDatabase, RuleManager.DataLinksManager, acqRule.Classname);
                                        foreach (int rowId in rowIds)
                                        {
                                            if (rowId != -1)
                                            {
                                                RuleRowIdEntry entry = new RuleRowIdEntry(rule.Name, rowId);
                                                using (RuleStackHelper help = new RuleStackHelper(this, entry))
                                                {
                                                    if (help.IsRuleSet)
                                                    {
                                                        ExecuteRule(acqRule, acqTable.Rows.Find(rowId), null);
                                                    }
                                                }
                                            }
                                        }

                                        continue;
                                    }

                                    // Row ids of the rule's class in drawing dwgId are mapped to
                                    // object ids. Only objects in that same drawing are kept, and
                                    // each is mapped back to a row id before the rule runs on that
                                    // row.
                                    PnPRowIdArray rows = RuleManager.DataLinksManager.SelectAcPpRowIds(dwgId, acqRule.Classname);
                                    PpObjectIdArray ids = RuleManager.DataLinksManager.SelectAcPpObjectIds(rows);

                                    foreach (PpObjectId id in ids)
                                    {
                                        if (id.DwgId == dwgId)
                                        {
                                            int rowId = RuleManager.DataLinksManager.FindAcPpRowId(id);
                                            if (rowId != -1)
                                            {
                                                RuleRowIdEntry entry = new RuleRowIdEntry(rule.Name, rowId);
                                                using (RuleStackHelper help = new RuleStackHelper(this, entry))
                                                {
                                                    if (help.IsRuleSet)
                                                    {
                                                        ExecuteRule(acqRule, acqTable.Rows.Find(rowId), null);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks the relationship end that is not srcrow. Example: r0=12, r1=40 and srcrow 40 give
        /// rowid 12. If srcrow is in neither slot, nothing runs. The rule runs only when that row
        /// has links in dwgId or belongs to a group there, using tgtrow when given and otherwise
        /// the cached row, with srcrow as the source row.
        /// </summary>
        private void ProcessTriggerRelated(
            PnPRule rule,
            int r0,
            int r1,
            PnPRow srcrow,
            PnPRow tgtrow,
            int dwgId)
        {
            PnPRow row = null;
            int rowid = -1;

            if (r0 == srcrow.RowId)
                rowid = r1;
            else if (r1 == srcrow.RowId)
                rowid = r0;

            if (rowid != -1)
            {
                bool bLinked = RuleManager.DataLinksManager.HasLinksInDwg(rowid, dwgId);
                if (!bLinked)
                {
                    try
                    {
                        // A failing group check leaves bLinked false, so the rule does not run.
                        bLinked = Utils.DoesGroupBelongToDwg(rowid, dwgId, RuleManager.DataLinksManager);
                    }
                    catch
                    {
                    }
                }

                if (bLinked)
                {
                    PnPDatabase cache = RuleManager.CacheDatabase;
                    row = tgtrow;
                    if (row == null)
                        row = cache.GetRow(rowid);
                }
            }

            if (row != null)
                ExecuteRule(rule, row, srcrow);
        }

        /// <summary>
        /// Needs an active document. The drawing id comes from the active document's database, not
        /// from the event, and an unknown drawing (-1) stops processing. A null targetType lets
        /// triggers of every target kind run.
        /// </summary>
        internal void ProcessTriggers(PnPRow row, PpCommonRelationship rel, PnPRow row2)
        {
            if (acApp.DocumentManager.MdiActiveDocument == null)
                return;

            int dwgId = RuleManager.DataLinksManager.GetDrawingId(acApp.DocumentManager.MdiActiveDocument.Database);

            if (dwgId == -1)
                return;

            ProcessTriggers(row, null, dwgId, rel, row2);
        }

        /// <summary>
        /// Ignores events while muted or while the sender is undoing, and ignores every action
        /// other than the three below. A row id is marked in process only if it is not there yet,
        /// and only that call removes it in the finally block. A nested event for the same row
        /// therefore keeps the outer mark until the outer call ends. Exceptions are swallowed.
        /// </summary>
        private void DataLinksManager_DataLinkOperationOccurred(object sender, DataLinkEventArgs e)
        {
            if (!HandlingEvents)
                return;

            DataLinksManager dlm = sender as DataLinksManager;
            if (dlm != null && dlm.IsUndoing)
                return;

            if (e.Action != DataLinkAction.RowCreated && e.Action != DataLinkAction.RelationshipCreated && e.Action != DataLinkAction.AcquisitionRuleValueChanged)
                return;

            bool removeEntry = false;
            try
            {
                if (!rowsInProcess.ContainsKey(e.RowId))
                {
                    rowsInProcess.Add(e.RowId, true);
                    removeEntry = true;
                }

                if (e.Action == DataLinkAction.RowCreated)
                {
                    PnPRow row = RuleManager.CacheDatabase.GetRow(e.RowId);
                    if (row == null || row.Table == null)
                        return;
                    // The project's own row is excluded from triggers on creation.
                    if (row.RowId == this.RuleManager.Project.ProjectRowId)
                        return;

                    ProcessTriggers(row, new PpCommonRelationship(), null);
                }
                else if (e.Action == DataLinkAction.RelationshipCreated)
                {
                    PnPRow row1 = RuleManager.CacheDatabase.GetRow(e.Relationship.RowId1);
                    PnPRow row2 = RuleManager.CacheDatabase.GetRow(e.Relationship.RowId2);
                    // Triggers run from both ends of a new relationship, each time with the other
                    // end passed as row2.
                    if (row1 != null)
                    {
                        ProcessTriggers(row1, e.Relationship, row2);
                    }
                    if (row2 != null)
                    {
                        ProcessTriggers(row2, e.Relationship, row1);
                    }
                }
                else if (e.Action == DataLinkAction.AcquisitionRuleValueChanged)
                {
                    // RowId1 is the source and RowId2 the target. Both rows must exist.
                    PnPRow srcRow = RuleManager.CacheDatabase.GetRow(e.Relationship.RowId1);
                    PnPRow tgtRow = RuleManager.CacheDatabase.GetRow(e.Relationship.RowId2);
                    if (srcRow != null && tgtRow != null)
                    {
                        UpdateAcquisitionValue(tgtRow, srcRow);
                    }
                }
                return;
            }
            catch (System.Exception)
            {
                return;
            }
            finally
            {
                if (removeEntry)
                    rowsInProcess.Remove(e.RowId);
            }
        }

        /// <summary>
        /// Goes over every trigger regardless of its action or target, and uses only acquisition
        /// rules that have an operator. If the target is kind of the rule's class and the source is
        /// kind of the trigger's table, the rule runs on the target. In the reverse case it runs on
        /// the source.
        /// </summary>
        public void UpdateAcquisitionValue(PnPRow rowTarget, PnPRow rowSource)
        {
            if (rowSource == null || rowTarget == null)
                return;
            PnPTable tableTarget = rowTarget.Table;
            PnPTable tableSource = rowSource.Table;
            if (tableTarget == null || tableSource == null)
                return;

            foreach (PnPTrigger trigger in RuleManager.Triggers)
            {
                if (RuleManager.Rules.Contains(trigger.RuleName))
                {

                    PnPPropertyAcquisitionRule rule = RuleManager.Rules[trigger.RuleName] as PnPPropertyAcquisitionRule;
                    if (rule != null && rule.Operator != null)
                    {
                        if (tableTarget.IsKindOf(rule.Classname) && tableSource.IsKindOf(trigger.TableName))
                        {
                            // The guard is held while executing, and a rule already running on
                            // the row is not run again.
                            using (RuleStackHelper help = new RuleStackHelper(this, new RuleRowIdEntry(rule.Name, rowTarget.RowId)))
                            {
                                if (help.IsRuleSet)
                                {
                                    ExecuteRule(rule, rowTarget, null);
                                }
                            }
                        }
                        else if (tableSource.IsKindOf(rule.Classname) && tableTarget.IsKindOf(trigger.TableName))
                        {
                            using (RuleStackHelper help = new RuleStackHelper(this, new RuleRowIdEntry(rule.Name, rowSource.RowId)))
                            {
                                if (help.IsRuleSet)
                                {
                                    ExecuteRule(rule, rowSource, null);
                                }
                            }
                        }
                    }
                }
            }
        }

        private static string DRAWINGSTABLE = Project.DRAWINGSTABLE;

        /// <summary>
        /// Rules that are not class rules are ignored, and acquisition rules must pass the
        /// specificity check. The row's table must be kind of the rule's class, unless the rule's
        /// name contains _Normally and the row is a ControlValve. Each call overwrites the fields
        /// of the same shared context before executing.
        /// </summary>
        public void ExecuteRule(PnPRule rule, PnPRow row, PnPRow srcrow)
        {
            if (!(rule is PnPClassRule))
                return;

            PnPPropertyAcquisitionRule acqRule = rule as PnPPropertyAcquisitionRule;
            if (acqRule != null && !IsRuleMostSpecificForClass(acqRule, row.ClassName))
                return;

            PnPTable tbl = row.Table;
            PnPClassRule classRule = (PnPClassRule)rule;

            if (tbl.IsKindOf(classRule.Classname) || (classRule.Name.Contains("_Normally") && String.Compare(tbl.Name, "ControlValve", true) == 0))
            {
                ClassRuleExecutionContext.ProjectObject = RuleManager.Project;
                // The database is taken directly from the data-links manager on each call rather
                // than through the CacheDatabase property.
                ClassRuleExecutionContext.Database = RuleManager.DataLinksManager.GetPnPDatabase();
                ClassRuleExecutionContext.Table = row.Table;
                ClassRuleExecutionContext.Row = row;
                ClassRuleExecutionContext.SourceRow = srcrow;
                ClassRuleExecutionContext.Rule = classRule;

                classRule.Execute(ClassRuleExecutionContext);
            }
        }

        /// <summary>
        /// Rebuilds the column-to-classes map from scratch in trigger order, and that order fixes
        /// the walk in IsRuleMostSpecificForClass. A column key is added even when its class is
        /// then left out, which gives an empty list. If the cache is unavailable, every class is
        /// added. A rule named by several triggers adds its class once per trigger.
        /// </summary>
        public void BuildAcquisitionPropertyHierarchy()
        {
            acqPropHierarchy.Clear();

            PnPDatabase cache = null;
            try
            {
                cache = RuleManager.CacheDatabase;
            }
            catch
            {
            }

            foreach (PnPTrigger trigger in RuleManager.Triggers)
            {
                if (RuleManager.Rules.Contains(trigger.RuleName))
                {
                    PnPPropertyAcquisitionRule rule = RuleManager.Rules[trigger.RuleName] as PnPPropertyAcquisitionRule;
                    if (rule != null)
                    {
                        if (!acqPropHierarchy.ContainsKey(rule.ColumnName))
                        {
                            acqPropHierarchy.Add(rule.ColumnName, new StringCollection());
                        }

                        bool bAdd = true;
                        if (cache != null)
                        {
                            bAdd = cache.Tables.Contains(rule.Classname);
                        }

                        if (bAdd)
                        {
                            acqPropHierarchy[rule.ColumnName].Add(rule.Classname);
                        }
                    }
                }
            }
        }
    }
}
