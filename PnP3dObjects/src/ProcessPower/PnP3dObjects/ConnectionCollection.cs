/*
 * Presents an array of Connection wrappers through the PnP3dCollection base and adds an indexer
 * typed as Connection.
 */
namespace Autodesk.ProcessPower.PnP3dObjects
{
    using System.Runtime.ExceptionServices;
    using System;
    using Autodesk.AutoCAD.Runtime;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.DatabaseServices;


    public class ConnectionCollection : PnP3dCollection
    {
        protected internal ConnectionCollection(Connection[] arrConnections)
            : base(arrConnections)
        {
        }

        private void ConnectionCollection_Wrapper_Dispose()
        {
        }

        /// <summary>
        /// Valid indexes run from 0 to Length-1; with three items, index 3 or -1 throws
        /// IndexOutOfRangeException. The stored element is cast to Connection. Because the indexer
        /// is declared new, code holding a PnP3dCollection reference reaches the base indexer
        /// instead.
        /// </summary>
        public new Connection this[int iIndex]
        {
            get
            {
                if (iIndex >= 0 && iIndex < m_arrPnP3dObjs.Length)
                {
                    return (Connection)m_arrPnP3dObjs[iIndex];
                }
                else
                {
                    throw new IndexOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// base.Dispose(true) runs in finally, so the collection's base cleanup is not skipped when
        /// the class step throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    ConnectionCollection_Wrapper_Dispose();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }

}
