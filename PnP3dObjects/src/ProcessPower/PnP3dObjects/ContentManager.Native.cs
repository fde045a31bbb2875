// Native layer of the 3D plant objects, written in C#: the native half of ContentManager. The content manager is
// process-wide and serves content only while a content adapter is registered.
namespace Autodesk.ProcessPower.PnP3dObjects
{
    using System;

    public partial class ContentManager
    {
        static readonly unsafe AcPp3dContentManager* s_contentManager = NativeMethods.@new<AcPp3dContentManager>();

        /// <summary>
        /// Registers the content adapter of the process (null: none).
        /// </summary>
        internal static unsafe void ContentManager_Wrapper_RegisterContentAdapter(void* contentAdapter)
        {
            s_contentManager->m_pContentAdapter = contentAdapter;
        }

        private static unsafe AcPp3dContentManager* ContentManager_Wrapper_GetContentManager()
        {
            if (s_contentManager->m_pContentAdapter == null)
                throw new InvalidOperationException("No content adapter is registered.");
            return s_contentManager;
        }
    }
}
