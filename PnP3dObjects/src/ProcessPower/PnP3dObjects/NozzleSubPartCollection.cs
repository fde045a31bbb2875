/*
 * Presents an array of NozzleSubPart wrappers through PnP3dCollection with an indexer typed as
 * NozzleSubPart.
 */
namespace Autodesk.ProcessPower.PnP3dObjects
{
    using System.Runtime.ExceptionServices;
    using System;
    using Autodesk.AutoCAD.Runtime;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.DatabaseServices;


    public class NozzleSubPartCollection : PnP3dCollection
    {
        protected internal NozzleSubPartCollection(NozzleSubPart[] arrNozzleSubParts)
            : base(arrNozzleSubParts)
        {
        }

        private void NozzleSubPartCollection_Wrapper_Dispose()
        {
        }

        /// <summary>
        /// Accepts 0 to Length-1, so an empty collection throws IndexOutOfRangeException for every
        /// index, including 0. The element is cast to NozzleSubPart, and since the indexer is
        /// declared new, a PnP3dCollection reference still uses the base indexer.
        /// </summary>
        public new NozzleSubPart this[int iIndex]
        {
            get
            {
                if (iIndex >= 0 && iIndex < m_arrPnP3dObjs.Length)
                {
                    return (NozzleSubPart)m_arrPnP3dObjs[iIndex];
                }
                else
                {
                    throw new IndexOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// base.Dispose(true) runs in finally so the base collection cleanup still happens if the
        /// class step throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    NozzleSubPartCollection_Wrapper_Dispose();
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
