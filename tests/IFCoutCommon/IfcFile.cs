/*
 * Writes an export to a uniquely named temporary file, reads the text, deletes the file, and
 * checks the STEP header, schema line and footer. It then parses every line that starts with "#"
 * into an entity type and a top-level argument list, both keyed by entity id. Finally it checks
 * that every reference outside string literals names a defined entity. The accessor methods let
 * tests move from a "#n" reference to its type or arguments, split nested lists, read reals, find
 * representation items and read property sets.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using IFCoutCommon;
using Xunit;

namespace Tests.IFCoutCommon
{
    /// <summary>Writes an export to a temporary file and reads its entity lines back; checks the file's structure.</summary>
    internal class IfcFile
    {
        /// <summary>
        /// Entity id to type name, e.g. 12 -&gt; "IFCCARTESIANPOINT".
        /// </summary>
        private readonly Dictionary<int, string> _types = new Dictionary<int, string>();
        /// <summary>
        /// Entity id to raw top-level arguments, with nested lists and quoted strings kept as text.
        /// </summary>
        private readonly Dictionary<int, List<string>> _args = new Dictionary<int, List<string>>();

        internal IfcFile(IFCExport export, string schema = "IFC4X3")
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ifc");
            export.SetFilePath(path);
            export.Write();
            string text = File.ReadAllText(path);
            File.Delete(path);
            // The checks expect "\n" line endings; "\r\n" would fail both these checks and the
            // per-line regex.
            Assert.StartsWith("ISO-10303-21;\nHEADER;", text);
            Assert.Contains("FILE_SCHEMA(('" + schema + "'));\nENDSEC;\nDATA;\n", text);
            Assert.EndsWith("ENDSEC;\nEND-ISO-10303-21;\n", text);
            foreach (string line in text.Split('\n').Where(l => l.StartsWith("#")))
            {
                // Matches "#id=TYPE(args);" and captures the id, the uppercase type and everything
                // between the outer parentheses.
                Match m = Regex.Match(line, @"^#(\d+)=([A-Z0-9]+)\((.*)\);$");
                Assert.True(m.Success, line);
                // Dictionary.Add throws on a repeated id, so duplicate entity numbers fail the
                // test.
                _types.Add(int.Parse(m.Groups[1].Value), m.Groups[2].Value);
                _args.Add(int.Parse(m.Groups[1].Value), Split(m.Groups[3].Value));
            }
            // String literals (with '' as the escaped quote) are blanked first so a "#" inside
            // text is not taken for a reference. The lookahead skips the "#n=" definitions
            // themselves and stops partial-digit matches.
            foreach (Match r in Regex.Matches(Regex.Replace(text, "'([^']|'')*'", ""), @"#(\d+)(?!\d|=)"))
                Assert.True(_types.ContainsKey(int.Parse(r.Groups[1].Value)), "undefined " + r.Value);
        }

        internal List<int> All(string type)
        {
            // Results are sorted by id, which is file order for the tests that index into them.
            return _types.Where(t => t.Value == type).Select(t => t.Key).OrderBy(i => i).ToList();
        }

        internal string Type(string reference)
        {
            return _types[Id(reference)];
        }

        internal List<string> Args(int id)
        {
            return _args[id];
        }

        internal List<string> Args(string reference)
        {
            return _args[Id(reference)];
        }

        /// <summary>Coordinates of a point or direction reference.</summary>
        internal double[] Coords(string reference)
        {
            return List(Args(reference)[0]).Select(Real).ToArray();
        }

        /// <summary>Items of the shape representations of the given type, in file order.</summary>
        internal List<string> Items(string representationType)
        {
            // A shape representation's argument [2] is its quoted type and [3] its item list;
            // items of all matching representations are joined in id order.
            return All("IFCSHAPEREPRESENTATION").Where(i => Args(i)[2] == "'" + representationType + "'").SelectMany(i => List(Args(i)[3])).ToList();
        }

        /// <summary>Names and values of the property set a relation attaches, plus the set's name.</summary>
        internal Dictionary<string, string> Properties(int relation, out string setName)
        {
            // The relation's argument [5] is the property set, whose [2] is its name and [4] its
            // property list.
            List<string> set = Args(Args(relation)[5]);
            setName = set[2];
            // Each property's [0] is its name and [2] its value; ToDictionary throws if a name
            // repeats.
            return List(set[4]).Select(Args).ToDictionary(p => p[0], p => p[2]);
        }

        internal static int Id(string reference)
        {
            return int.Parse(reference.Substring(1));
        }

        internal static double Real(string s)
        {
            return double.Parse(s, CultureInfo.InvariantCulture);
        }

        internal static List<string> List(string list)
        {
            // Removes the outer parentheses and splits what remains; "(1.,2.)" gives ["1.", "2."].
            return Split(list.Substring(1, list.Length - 2));
        }

        /// <summary>Splits an attribute list at its top-level commas.</summary>
        private static List<string> Split(string s)
        {
            List<string> parts = new List<string>();
            int depth = 0, start = 0;
            bool quoted = false;
            for (int i = 0; i < s.Length; i++)
            {
                // A doubled quote toggles twice, so escaped quotes inside a string leave it
                // quoted.
                if (s[i] == '\'')
                    quoted = !quoted;
                else if (!quoted && s[i] == '(')
                    depth++;
                else if (!quoted && s[i] == ')')
                    depth--;
                else if (!quoted && depth == 0 && s[i] == ',')
                {
                    parts.Add(s.Substring(start, i - start));
                    start = i + 1;
                }
                // A closing parenthesis without its opening one fails at once.
                Assert.True(depth >= 0, s);
            }
            Assert.True(depth == 0 && !quoted, s);
            // An empty argument text gives an empty list instead of one empty item, as in "()".
            if (s.Length > 0)
                parts.Add(s.Substring(start));
            return parts;
        }
    }
}
