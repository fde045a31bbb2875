using System;
using System.Collections.Specialized;
using System.Text;
using Autodesk.ProcessPower.DataLinks;

namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// Builds tag values from tag formats. A format is text in which "[Column]" stands for the
    /// value of that column of the row; a column without a value gives the default value.
    /// </summary>
    internal class FormatToolsUtil
    {
        public string RebuildTagValue(string format, string defaultValue, int rowId, DataLinksManager dlm)
        {
            StringBuilder tag = new StringBuilder();
            int pos = 0;
            while (pos < format.Length)
            {
                int open = format.IndexOf('[', pos);
                int close = open < 0 ? -1 : format.IndexOf(']', open + 1);
                if (close < 0)
                {
                    tag.Append(format.Substring(pos));
                    break;
                }
                tag.Append(format, pos, open - pos);
                StringCollection names = new StringCollection();
                names.Add(format.Substring(open + 1, close - open - 1));
                StringCollection values = dlm.GetProperties(rowId, names, true);
                string value = values != null && values.Count > 0 ? values[0] : null;
                tag.Append(String.IsNullOrEmpty(value) ? defaultValue : value);
                pos = close + 1;
            }
            return tag.ToString();
        }
    }
}
