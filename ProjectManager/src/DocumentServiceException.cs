/*
 * Exception that carries an ErrorCode, whose name becomes the message, plus named string
 * parameters for extra detail. Parameter names match with case ignored. Only the third constructor
 * sets the cloud-project flag, so it stays false otherwise.
 */
using System;
using System.Collections.Generic;

namespace Autodesk.ProcessPower.ProjectManager
{
    [SerializableAttribute]
    public class DocumentServiceException : System.Exception
    {
        /// <summary>
        /// Parameter names callers can pass to SetParameter and GetParameter.
        /// </summary>
        public const string DWGNAME_PARAM           = "DRAWING_NAME";
        public const string PERMISSION_PARAM        = "PERMISSION_NAME";


        private Dictionary<string, string> m_params;
        private ErrorCode m_error;
        public DocumentServiceException(ErrorCode error, System.Exception inner)
            : base(error.ToString(), inner)
        {
            m_error = error;
            m_params = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            
        }
        public DocumentServiceException(ErrorCode error, List<Tuple<string, string>> pars, System.Exception inner)
            : base(error.ToString(), inner)
        {
            m_error = error;
            m_params = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // A later tuple with the same name (case ignored) overwrites an earlier one; passing
            // null for pars throws when the loop starts.
            foreach (Tuple<string, string> t in pars)
                m_params[t.Item1] = t.Item2;
        }

        public DocumentServiceException(ErrorCode error, System.Exception inner, bool isCloudProject)
            : base(error.ToString(), inner)
        {
            IsCloudProject = isCloudProject;
            m_error = error;
            m_params = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        public ErrorCode Error
        {
            get { return m_error; }
        }

        /// <summary>
        /// Returns null, not the empty string, for an unknown name, because TryGetValue sets the
        /// out value to its default on a miss.
        /// </summary>
        public string GetParameter(string name)
        {
            string value = string.Empty;
            m_params.TryGetValue(name, out value);
            return value;
        }

        /// <summary>
        /// Adds a parameter or replaces an existing one whose name differs only in case.
        /// </summary>
        public void SetParameter(string name, string value)
        {
            m_params[name] = value;
        }

        /// <summary>
        /// Builds a new list on every call, so changing it has no effect on the exception.
        /// </summary>
        public List<Tuple<string, string>> GetParameters()
        {
            List<Tuple<string, string>> tup = new List<Tuple<string, string>>();
            foreach (KeyValuePair<String, string> pr in m_params)
                tup.Add(new Tuple<string, string>(pr.Key, pr.Value));
            return tup;
        }

        /// <summary>
        /// Getter-only auto-property, so only a constructor can set it.
        /// </summary>
        public bool IsCloudProject { get; }
    }
}
