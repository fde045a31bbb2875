using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// The rules of a project, found by name (compared without case). Serialised with the root
    /// element ArrayOfPnPRule; rule classes defined elsewhere are enlisted for serialisation.
    /// </summary>
    [XmlRoot("ArrayOfPnPRule")]
    public class PnPRulesCollection : List<PnPRule>
    {
        private static List<Type> s_ruleTypes = new List<Type>();

        public static void EnlistRuleForSerialization(Type ruleType)
        {
            lock (s_ruleTypes)
            {
                if (!s_ruleTypes.Contains(ruleType))
                    s_ruleTypes.Add(ruleType);
            }
        }

        private static XmlSerializer CreateSerializer()
        {
            lock (s_ruleTypes)
            {
                return new XmlSerializer(typeof(PnPRulesCollection), s_ruleTypes.ToArray());
            }
        }

        internal RuleManager Manager { get; set; }

        /// <summary>
        /// The first rule starts the manager's engine, which does not listen while there are none.
        /// </summary>
        public new void Add(PnPRule rule)
        {
            base.Add(rule);
            if (Count == 1 && Manager != null)
                Manager.Initialize();
        }

        private int IndexOf(string name)
        {
            return FindIndex(r => String.Compare(r.Name, name, StringComparison.OrdinalIgnoreCase) == 0);
        }

        public bool Contains(string name)
        {
            return IndexOf(name) >= 0;
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown name.
        /// </summary>
        public PnPRule this[string name]
        {
            get
            {
                int i = IndexOf(name);
                if (i < 0)
                    throw new KeyNotFoundException(name);
                return this[i];
            }
        }

        public bool Remove(string name)
        {
            int i = IndexOf(name);
            if (i < 0)
                return false;
            RemoveAt(i);
            return true;
        }

        public void ToXmlStream(Stream stream)
        {
            CreateSerializer().Serialize(stream, this);
        }

        public static PnPRulesCollection FromXmlStream(Stream stream)
        {
            return (PnPRulesCollection)CreateSerializer().Deserialize(stream);
        }
    }

    /// <summary>
    /// Runs a rule when something happens to rows of a table: on the row itself (Self), on the
    /// rows related to it (Related) or on all rows of the rule's class in the drawing (Rule).
    /// </summary>
    public class PnPTrigger : ICloneable
    {
        public PnPTrigger()
        {
        }

        public PnPTrigger(string ruleName, string tableName, PnPTriggerAction action, PnPTargetObject target)
        {
            RuleName = ruleName;
            TableName = tableName;
            Action = action;
            Target = target;
        }

        public string RuleName { get; set; }
        public string TableName { get; set; }
        public PnPTriggerAction Action { get; set; }
        public PnPTargetObject Target { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// The triggers of a project, in the order they run. Serialised with the root element
    /// ProjectTriggers, the name of the node that holds them in the project XML.
    /// </summary>
    [XmlRoot("ProjectTriggers")]
    public class PnPTriggersCollection : List<PnPTrigger>
    {
        public void ToXmlStream(Stream stream)
        {
            new XmlSerializer(typeof(PnPTriggersCollection)).Serialize(stream, this);
        }

        public static PnPTriggersCollection FromXmlStream(Stream stream)
        {
            return (PnPTriggersCollection)new XmlSerializer(typeof(PnPTriggersCollection)).Deserialize(stream);
        }
    }
}
