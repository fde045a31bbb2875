/*
 * Tests the rule engine and property acquisition on the "Misc" part of a freshly created plant
 * project. The constructor adds an Asset table with string columns and Pump and Line tables based
 * on it, then opens a new drawing and registers it with the part's data links manager. Each test
 * creates rows linked to new objects in that drawing, relates rows, and reads values back to see
 * which rules ran. Two helper rule types report what they saw through static fields, which each
 * test resets before relying on them. Several tests save, close and reload the project, then
 * reassign the plant, part and manager fields, which is why those fields are not readonly.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.PlantInstance;
using Autodesk.ProcessPower.ProjectManager;
using Xunit;

namespace Tests.ProjectManager
{
    /// <summary>A rule of the caller's own type: it notes whether the project was processing rules while it ran.</summary>
    public class NoteProcessingRule : PnPClassRule
    {
        /// <summary>
        /// Set by Execute and read by the test afterwards. It is static because the engine creates
        /// the rule instance, not the test.
        /// </summary>
        public static bool SawProcessing;

        public NoteProcessingRule() { }
        public NoteProcessingRule(string name, string className) : base(name, className) { }

        public override void Execute(PnPProjectExecutionContext context)
        {
            // Read before base.Execute so that it records the flag while this rule is running.
            SawProcessing = context.ProjectObject.IsProcessingRules;
            base.Execute(context);
        }
    }

    /// <summary>An acquisition rule of the caller's own type whose run raises its own trigger again; it stops itself after five runs.</summary>
    public class ReenteringRule : PnPPropertyAcquisitionRule
    {
        /// <summary>
        /// Counts Execute calls; Again is the callback that re-raises the rule's own trigger, and
        /// each test sets it.
        /// </summary>
        public static int Runs;
        public static Action<PnPProjectExecutionContext> Again;

        public ReenteringRule() { }
        public ReenteringRule(string name, string className, string columnName) : base(name, className, columnName) { Operator = new PnPLiteral("x"); }

        public override void Execute(PnPProjectExecutionContext context)
        {
            // Pre-increment caps re-entry: runs 1 to 4 call Again and the fifth stops, so a loop
            // in the engine ends at five runs. The tests then expect exactly 1.
            if (++Runs < 5)
                Again(context);
        }
    }

    [Collection("PlantApplication")]
    public class RuleTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so every test gets its own folder and project.
        /// </summary>
        readonly string m_dir = ProjectFixture.NewFolder();
        PlantProject m_plant;
        Project m_part;
        DataLinksManager m_dlm;
        readonly Document m_doc;
        /// <summary>
        /// Captured before the constructor opens its own drawing, so that Dispose can put back
        /// whatever document was active.
        /// </summary>
        readonly Document m_previousDoc = Application.DocumentManager.MdiActiveDocument;

        public RuleTests()
        {
            m_plant = ProjectFixture.Create(m_dir);
            m_part = m_plant.ProjectParts["Misc"];
            m_dlm = m_part.DataLinksManager;
            PnPDatabase db = m_dlm.GetPnPDatabase();
            // The columns are added only to Asset. Pump and Line are created with Asset as their
            // base, and the tests read Pump.Size and Line.Service, so they rely on columns being
            // inherited.
            PnPTable asset = new PnPTable("Asset", db.Tables[PnPDatabase.PnPBase], true);
            foreach (string col in new[] { "Service", "Size", "NominalSize", "AcquisitionProperties", "GraphicalStyle" })
                asset.Columns.Add(new PnPColumn(col, typeof(string), 256));
            db.Tables.Add(asset);
            db.Tables.Add(new PnPTable("Pump", asset, false));
            db.Tables.Add(new PnPTable("Line", asset, false));
            // A new empty document, registered below as a.dwg in the test folder, so that rows can
            // be linked to its objects.
            m_doc = Application.DocumentManager.Add(null);
            m_dlm.AddDrawing(m_doc.Database, Path.Combine(m_dir, "a.dwg"), true);
        }

        public void Dispose()
        {
            Application.DocumentManager.MdiActiveDocument = m_previousDoc;
            m_plant.Close();
        }

        /// <summary>
        /// Packs arguments into the StringCollection that the links manager calls take for column
        /// names and values.
        /// </summary>
        static StringCollection S(params string[] s)
        {
            StringCollection c = new StringCollection();
            c.AddRange(s);
            return c;
        }

        /// <summary>A row of the class linked to a new object of the drawing, with the given column, value pairs.</summary>
        int NewRow(string cls, params string[] columnValues)
        {
            // The arguments alternate column and value. For example, ("Size", "DN50") gives names
            // {Size} and values {DN50}. An odd count throws on columnValues[i + 1].
            StringCollection names = new StringCollection(), values = new StringCollection();
            for (int i = 0; i < columnValues.Length; i += 2)
            {
                names.Add(columnValues[i]);
                values.Add(columnValues[i + 1]);
            }
            ObjectId oid;
            using (Transaction tr = m_doc.Database.TransactionManager.StartTransaction())
            {
                DBDictionary nod = (DBDictionary)tr.GetObject(m_doc.Database.NamedObjectsDictionaryId, OpenMode.ForWrite);
                // A new Xrecord under a GUID key gives each call a distinct object id to link the
                // row to.
                oid = nod.SetAt(Guid.NewGuid().ToString(), new Xrecord());
            }
            // Creating the linked row is what fires the class's Self triggers, so acquisition has
            // already run when this returns.
            return m_dlm.CreateLinkSetProperties(oid, cls, names, values);
        }

        string Value(int rowId, string column)
        {
            // Reads a single column and returns its only value.
            return m_dlm.GetProperties(rowId, S(column), true)[0];
        }

        static PnPObjectProperty P(string cls, string column) { return new PnPObjectProperty(cls, column); }

        [Fact]
        public void RowCreated_SelfTriggerCopiesAValueThroughItsRule()
        {
            // Both source and target are on Pump, with no relationship. This makes the new row's
            // own creation copy Size into NominalSize.
            Assert.True(m_part.SetAcquisitionSource(P("Pump", "NominalSize"), P("Pump", "Size"), null, null));
            int pump = NewRow("Pump", "Size", "DN50");
            Assert.Equal("DN50", Value(pump, "NominalSize"));
            Assert.Equal(AcquisitionStatus.Acquired, m_part.GetAcquisitionStatus(pump, "NominalSize"));
        }

        [Theory]
        [InlineData(true, "Flow", "Water")]
        [InlineData(false, "Flow", "Water")]
        [InlineData(true, "Other", "")]
        public void RelationshipCreated_EitherEndUpdatesTheRowRelatedThroughTheRulesType(bool sourceFirst, string type, string expected)
        {
            // The rule only follows relationships of type "Flow". The theory relates the rows in
            // either direction, and with type "Other" it expects the pump to stay empty.
            m_part.SetAcquisitionSource(P("Pump", "Service"), P("Line", "Service"), null, new PnPAcquisitionRelationship("Flow"));
            int line = NewRow("Line", "Service", "Water");
            int pump = NewRow("Pump");
            Assert.Equal("", Value(pump, "Service"));
            if (sourceFirst)
                m_dlm.Relate(type, "From", line, "To", pump);
            else
                m_dlm.Relate(type, "From", pump, "To", line);
            Assert.Equal(expected, Value(pump, "Service"));
            Assert.Equal("Water", Value(line, "Service"));
        }

        [Fact]
        public void AcquisitionOfTheMostDerivedClass_WinsOverItsBaseClass_AlsoAfterLoading()
        {
            // Asset acquires from Size, while Pump overrides this by acquiring from Service. Pump
            // rows must therefore get "Water", and Line rows, which only Asset covers, get "DN50".
            m_part.SetAcquisitionSource(P("Asset", "NominalSize"), P("Asset", "Size"), null, null);
            m_part.SetAcquisitionSource(P("Pump", "NominalSize"), P("Pump", "Service"), null, null);
            Assert.Equal("Water", Value(NewRow("Pump", "Service", "Water", "Size", "DN50"), "NominalSize"));
            m_plant.Save();
            m_plant.Close();

            m_plant = PlantProject.LoadProject(Path.Combine(m_dir, "Project.xml"), true, "", "");
            m_part = m_plant.ProjectParts["Misc"];
            m_dlm = m_part.DataLinksManager;
            // The reloaded manager needs the drawing registered again before new rows can be
            // linked to it.
            m_dlm.AddDrawing(m_doc.Database, Path.Combine(m_dir, "b.dwg"), true);
            Assert.Equal("Water", Value(NewRow("Pump", "Service", "Water", "Size", "DN50"), "NominalSize"));
            Assert.Equal("DN50", Value(NewRow("Line", "Size", "DN50"), "NominalSize"));
        }

        [Theory]
        [InlineData("Pump", false, "Steam")]
        [InlineData("Pump", true, "Water")]
        [InlineData("Line", false, "Steam")]
        public void SourceValueChange_IsFollowedUnlessInitializeOnly(string targetClass, bool initializeOnly, string expected)
        {
            // The theory expects a Pump target to follow the source change unless initializeOnly
            // is set. A Line target relating to a Line source follows as well.
            m_part.SetAcquisitionSource(P(targetClass, "Service"), P("Line", "Service"), initializeOnly, new PnPAcquisitionRelationship("Flow"));
            Assert.Equal(initializeOnly, m_part.GetAcquisitionIsInitializeOnly(P(targetClass, "Service")));
            int source = NewRow("Line", "Service", "Water");
            int target = NewRow(targetClass);
            m_dlm.Relate("Flow", "From", source, "To", target);
            Assert.Equal("Water", Value(target, "Service"));
            m_dlm.SetProperties(source, S("Service"), S("Steam"));
            Assert.Equal("Steam", Value(source, "Service"));
            Assert.Equal(expected, Value(target, "Service"));
        }

        [Fact]
        public void ARuleThatRaisesItsOwnTriggerAgain_RunsOnceForItsRow()
        {
            // A control valve's rule that relates the valve again.
            PnPDatabase db = m_dlm.GetPnPDatabase();
            PnPTable valve = new PnPTable("ControlValve", db.Tables["Asset"], false);
            valve.Columns.Add(new PnPColumn("BodyType", typeof(string), 256));
            db.Tables.Add(valve);
            int line = NewRow("Line");
            m_part.Rules.Add(new ReenteringRule("Valve.Service", "ControlValve", "Service"));
            m_part.Triggers.Add(new PnPTrigger("Valve.Service", "ControlValve", PnPTriggerAction.None, PnPTargetObject.Self));
            // Relating the valve row again raises its relationship trigger from inside its own
            // rule.
            ReenteringRule.Again = c => m_dlm.Relate(c.Row.RowId, line);
            ReenteringRule.Runs = 0;
            NewRow("ControlValve", "BodyType", "ControlValve");
            // One run proves that the engine did not re-run the rule for the same row while that
            // rule was running.
            Assert.Equal(1, ReenteringRule.Runs);

            // An acquisition rule that writes its value through the links manager.
            m_part.DisableRules();
            // The pump is related with rules disabled, so that only the property change below
            // fires anything.
            int pump = NewRow("Pump");
            m_dlm.Relate(line, pump);
            m_part.EnableRules();
            m_part.Rules.Add(new ReenteringRule("Pump.Service", "Pump", "Service"));
            // The trigger sits on Line with a Related target, so changing a line runs the rule on
            // its related pump row.
            m_part.Triggers.Add(new PnPTrigger("Pump.Service", "Line", PnPTriggerAction.None, PnPTargetObject.Related));
            // This time the rule writes the pump's value through the links manager, which again
            // starts a property change while the rule runs.
            ReenteringRule.Again = c => m_dlm.SetProperties(c.Row.RowId, S("Service"), S("Water"));
            ReenteringRule.Runs = 0;
            m_dlm.SetProperties(line, S("Service"), S("Water"));
            Assert.Equal(1, ReenteringRule.Runs);
        }

        [Fact]
        public void DisableRules_StopsTheEngineUntilEveryDisableIsUndone()
        {
            m_part.SetAcquisitionSource(P("Pump", "NominalSize"), P("Pump", "Size"), null, null);
            // Disables are counted. After two calls the first EnableRules still leaves the engine
            // off, and only the second turns it back on.
            m_part.DisableRules();
            m_part.DisableRules();
            Assert.Equal("", Value(NewRow("Pump", "Size", "DN50"), "NominalSize"));
            m_part.EnableRules();
            Assert.Equal("", Value(NewRow("Pump", "Size", "DN50"), "NominalSize"));
            m_part.EnableRules();
            Assert.Equal("DN50", Value(NewRow("Pump", "Size", "DN50"), "NominalSize"));
        }

        [Fact]
        public void RulesAndTriggers_AreSavedInTheProjectXmlAndRunAfterLoading()
        {
            // The custom rule type must be enlisted so that the project XML can write it and read
            // it back after loading.
            PnPRulesCollection.EnlistRuleForSerialization(typeof(NoteProcessingRule));
            NoteProcessingRule rule = new NoteProcessingRule("Pump.Kind", "Pump");
            rule.Operator = new PnPAssignment(P("Pump", "NominalSize"), new PnPLiteral("Standard"));
            m_part.Rules.Add(rule);
            m_part.Triggers.Add(new PnPTrigger("Pump.Kind", "Pump", PnPTriggerAction.None, PnPTargetObject.Self));
            // The acquisition adds a rule and a trigger of its own, which is why two of each are
            // expected after reloading.
            m_part.SetAcquisitionSource(P("Pump", "Service"), P("Line", "Service"), true, null);
            m_plant.Save();
            m_plant.Close();

            m_plant = PlantProject.LoadProject(Path.Combine(m_dir, "Project.xml"), true, "", "");
            m_part = m_plant.ProjectParts["Misc"];
            m_dlm = m_part.DataLinksManager;
            m_dlm.AddDrawing(m_doc.Database, Path.Combine(m_dir, "a.dwg"), true);
            Assert.Equal(2, m_part.Rules.Count);
            Assert.Equal(2, m_part.Triggers.Count);
            PnPAcquisitionDefinition def = Assert.Single(m_part.GetAcquisitionDefinitions());
            Assert.Equal("Line", ((PnPObjectProperty)def.Source).ClassName);
            Assert.True(def.InitializeOnly);

            NoteProcessingRule.SawProcessing = false;
            int pump = NewRow("Pump");
            Assert.Equal("Standard", Value(pump, "NominalSize"));
            // The rule saw IsProcessingRules set while it ran, and the next line checks that the
            // flag is cleared once processing ends.
            Assert.True(NoteProcessingRule.SawProcessing);
            Assert.False(m_part.IsProcessingRules);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ARuleAddedToAProjectWithoutRules_RunsOnTheNextRow(bool symbolPicklist)
        {
            // There are two routes to the same graphical style: a symbol picklist keyed by
            // Pump.Service, or an explicit class rule with a Self trigger. Either one must take
            // effect on the very next row.
            if (symbolPicklist)
            {
                PnPPicklist styles = new PnPPicklist(Project.PicklistSymbol, "Pump.Service", "", false, -1);
                styles.Add("Water", "WaterPumpSymbol", true);
                m_part.Picklists.Add(styles, false);
            }
            else
            {
                m_part.Rules.Add(new PnPClassRule("Pump.Style", "Pump") { Operator = new PnPAssignment(P("Pump", "GraphicalStyle"), new PnPLiteral("WaterPumpSymbol")) });
                m_part.Triggers.Add(new PnPTrigger("Pump.Style", "Pump", PnPTriggerAction.None, PnPTargetObject.Self));
            }
            Assert.Equal("WaterPumpSymbol", Value(NewRow("Pump", "Service", "Water"), "GraphicalStyle"));
        }

        [Fact]
        public void MigrateRulesToTriggers_GivesPlainClassRulesOfAVersion1ProjectASelfTrigger()
        {
            m_part.Rules.Add(new PnPClassRule("Plain", "Pump"));
            m_part.Rules.Add(new NoteProcessingRule("Custom", "Pump"));
            m_part.Rules.Add(new PnPPropertyAcquisitionRule("Acquired", "Pump", "Size"));
            // At the current project version, migration adds no triggers.
            m_part.MigrateRulesToTriggers();
            Assert.Empty(m_part.Triggers);

            // After the project is set to version 1, migration gives a Self trigger only to the
            // plain PnPClassRule, not to the custom subclass or to the acquisition rule. Calling
            // it twice still leaves one trigger.
            m_part.SetVersion(PnPProjectUtils.PRJ_VERSION_1);
            m_part.MigrateRulesToTriggers();
            m_part.MigrateRulesToTriggers();
            PnPTrigger t = Assert.Single(m_part.Triggers);
            Assert.Equal("Plain", t.RuleName);
            Assert.Equal(PnPTargetObject.Self, t.Target);
        }

        [Fact]
        public void AcquisitionDefinitions_AreAddedFoundThroughBaseClassesAndRemoved()
        {
            Assert.True(m_part.AddAcquisitionDefinition(new PnPAcquisitionDefinition(P("Asset", "NominalSize"), P("Asset", "Size"), null, null)));
            // IsAcquisitionProperty looks through base classes, so Pump.NominalSize counts through
            // Asset's definition.
            Assert.True(m_part.IsAcquisitionProperty("Pump", "NominalSize"));
            Assert.False(m_part.IsAcquisitionProperty("Pump", "Size"));
            // The plain getter needs the exact class, while the Derived variant walks up to
            // Asset's definition.
            Assert.Null(m_part.GetAcquisitionDefinition(P("Pump", "NominalSize")));
            Assert.Equal("Asset", m_part.GetAcquisitionDefinitionDerived(P("Pump", "NominalSize")).Property.ClassName);
            Assert.Equal("Size", m_part.GetAcquisitionDefinition(P("Asset", "NominalSize")).Source.PropertyName);

            // Removal also needs the exact class, and removing the definition takes its trigger
            // with it.
            Assert.False(m_part.RemoveAcquisitionDefinition(P("Pump", "NominalSize")));
            Assert.True(m_part.RemoveAcquisitionDefinition(P("Asset", "NominalSize")));
            Assert.Empty(m_part.GetAcquisitionDefinitions());
            Assert.Empty(m_part.Triggers);
            Assert.False(m_part.IsAcquisitionProperty("Pump", "NominalSize"));
        }

        [Fact]
        public void RefreshAcquisitionValue_LeavesAnOverriddenValueAlone()
        {
            m_part.SetAcquisitionSource(P("Pump", "NominalSize"), P("Pump", "Size"), null, null);
            int pump = NewRow("Pump", "Size", "DN50");
            // With rules off, Size becomes DN80 while NominalSize is set by hand to "mine",
            // without acquisition running.
            m_part.DisableRules();
            m_dlm.SetProperties(pump, S("Size", "NominalSize"), S("DN80", "mine"));
            m_part.EnableRules();

            Assert.True(m_part.SetAcquisitionStatus(pump, "NominalSize", AcquisitionStatus.Overridden));
            // Refresh reports success, but an Overridden status keeps the manual value.
            Assert.True(m_part.RefreshAcquisitionValue(pump, "NominalSize"));
            Assert.Equal("mine", Value(pump, "NominalSize"));
            Assert.Equal(AcquisitionStatus.Overridden, m_part.GetAcquisitionStatusRow(m_dlm.GetPnPDatabase().GetRow(pump), "NominalSize"));

            m_part.SetAcquisitionStatus(pump, "NominalSize", AcquisitionStatus.Acquired);
            // Once the status is back to Acquired, refresh copies the current Size, DN80.
            Assert.True(m_part.RefreshAcquisitionValue(pump, "NominalSize"));
            Assert.Equal("DN80", Value(pump, "NominalSize"));
            // Service has no acquisition definition on Pump, so refresh returns false.
            Assert.False(m_part.RefreshAcquisitionValue(pump, "Service"));
        }

        [Fact]
        public void UpdateExternalAcquisitionValues_OfADrawingFillsTheRowsOfTheGivenClasses()
        {
            m_part.SetAcquisitionSource(P("Pump", "Service"), P("Line", "Service"), null, null);
            // Rows are created and related with rules disabled, so the pump's Service stays empty
            // until the explicit update.
            m_part.DisableRules();
            int line = NewRow("Line", "Service", "Water");
            int pump = NewRow("Pump");
            m_dlm.Relate(line, pump);
            m_part.EnableRules();
            Assert.Equal("", Value(pump, "Service"));

            // The update covers rows of the given classes in this drawing and copies Water from
            // the related line.
            Assert.True(m_part.UpdateExternalAcquisitionValues(m_doc.Database, S("Pump")));
            Assert.Equal("Water", Value(pump, "Service"));
        }
    }
}
