// Native layer of the 3D plant objects, written in C#: the native half of Connection. A connection is two pairs
// (one per side) and its flags.
namespace Autodesk.ProcessPower.PnP3dObjects
{
    using System;

    public partial class Connection
    {
        /// <summary>
        /// Makes a native connection with empty pairs and the flags given.
        /// </summary>
        internal static unsafe AcPp3dConnection* Connection_Wrapper_Create(bool external, bool drawingOnly)
        {
            // The handle and its implementation are two separate allocations: the handle holds
            // only the pointer, and the pairs and flags live in the implementation.
            AcPp3dConnection* connection = NativeMethods.@new<AcPp3dConnection>();
            connection->m_pImp = NativeMethods.@new<AcPp3dConnectionImp>();
            // Each side's pair is set up in place inside the implementation before the flags are
            // written. Later calls such as Assign, Clear and Dtor work on these pairs, so a
            // connection must come from this method first.
            Pair.Pair_Wrapper_Ctor(&connection->m_pImp->m_pair1);
            Pair.Pair_Wrapper_Ctor(&connection->m_pImp->m_pair2);
            connection->m_pImp->m_external = external;
            connection->m_pImp->m_drawingOnly = drawingOnly;
            return connection;
        }

        /// <summary>
        /// Destroys both pairs before freeing the implementation that contains them. The handle
        /// itself is not freed here. Nulling m_pImp means a later call through this handle fails on
        /// a null pointer instead of reaching freed memory.
        /// </summary>
        private static unsafe void Connection_Wrapper_Dtor(AcPp3dConnection* connection)
        {
            Pair.Pair_Wrapper_Dtor(&connection->m_pImp->m_pair1);
            Pair.Pair_Wrapper_Dtor(&connection->m_pImp->m_pair2);
            NativeMethods.delete(connection->m_pImp, (ulong)sizeof(AcPp3dConnectionImp));
            connection->m_pImp = null;
        }

        /// <summary>
        /// Copies member by member into the implementation dst already owns, so both connections
        /// must have been created. The two keep separate implementations and pairs.
        /// </summary>
        internal static unsafe void Connection_Wrapper_Assign(AcPp3dConnection* dst, AcPp3dConnection* src)
        {
            Pair.Pair_Wrapper_Assign(&dst->m_pImp->m_pair1, &src->m_pImp->m_pair1);
            Pair.Pair_Wrapper_Assign(&dst->m_pImp->m_pair2, &src->m_pImp->m_pair2);
            dst->m_pImp->m_external = src->m_pImp->m_external;
            dst->m_pImp->m_drawingOnly = src->m_pImp->m_drawingOnly;
        }

        private static unsafe void delete(void* p, ulong size)
        {
            NativeMethods.delete(p, size);
        }

        /// <summary>
        /// Side 1 is always m_pair1 and side 2 is m_pair2; every pair and port accessor below keeps
        /// that mapping.
        /// </summary>
        private static unsafe void Connection_mPair1_Set(AcPp3dConnection* connection, AcPp3dPair* pair)
        {
            Pair.Pair_Wrapper_Assign(&connection->m_pImp->m_pair1, pair);
        }

        private static unsafe void Connection_mPair2_Set(AcPp3dConnection* connection, AcPp3dPair* pair)
        {
            Pair.Pair_Wrapper_Assign(&connection->m_pImp->m_pair2, pair);
        }

        private static unsafe AcDbObjectId* Connection_ObjectId1_Get(AcPp3dConnection* connection)
        {
            return Pair.Pair_ObjectId_Get(&connection->m_pImp->m_pair1);
        }

        private static unsafe AcDbObjectId* Connection_ObjectId2_Get(AcPp3dConnection* connection)
        {
            return Pair.Pair_ObjectId_Get(&connection->m_pImp->m_pair2);
        }

        private static unsafe void Connection_mPort1_Set(AcPp3dConnection* connection, AcPp3dPort* port)
        {
            Pair.Pair_mPort_Set(&connection->m_pImp->m_pair1, port);
        }

        private static unsafe void Connection_mPort2_Set(AcPp3dConnection* connection, AcPp3dPort* port)
        {
            Pair.Pair_mPort_Set(&connection->m_pImp->m_pair2, port);
        }

        private static unsafe bool Connection_IsExternal_Get(AcPp3dConnection* connection)
        {
            return connection->m_pImp->m_external;
        }

        private static unsafe bool Connection_IsDrawingOnly_Get(AcPp3dConnection* connection)
        {
            return connection->m_pImp->m_drawingOnly;
        }

        /// <summary>
        /// Resets both pairs and both flags but keeps the implementation allocated. The connection
        /// stays usable, unlike after Dtor.
        /// </summary>
        private static unsafe void Connection_Clear(AcPp3dConnection* connection)
        {
            Pair.Pair_Clear(&connection->m_pImp->m_pair1);
            Pair.Pair_Clear(&connection->m_pImp->m_pair2);
            connection->m_pImp->m_external = false;
            connection->m_pImp->m_drawingOnly = false;
        }
    }
}
