/*
 * Factory that returns a new DocumentServerDefault from both CreateInstance and Load; Load never
 * reads the given file name.
 */
using Autodesk.ProcessPower.PnPProjectManager;

namespace Autodesk.ProcessPower.ProjectManager
{
    public class DocumentServerDefaultFactory : PnPDocumentServerFactory
    {
        public DocumentServerDefaultFactory() { }
        public DocumentServer CreateInstance()
        {
            return new DocumentServerDefault();
        }
        public DocumentServer Load(string fname)
        {
            return new DocumentServerDefault();
        }
    }
}
