// Native layer of the 3D plant objects, written in C#: the native half of ConnectionIterator. An iterator walks the
// connections of a connection store, from a start position to the end.
namespace Autodesk.ProcessPower.PnP3dObjects
{
    using System;
    using System.Collections.Generic;

    public partial class ConnectionIterator
    {
        /// <summary>
        /// Makes a native iterator over the connections of the store, starting at the first one.
        /// </summary>
        internal static unsafe AcPp3dConnectionIterator* ConnectionIterator_Wrapper_Create(AcPpDb3dConnectionManager* store)
        {
            AcPp3dConnectionIterator* iterator = NativeMethods.@new<AcPp3dConnectionIterator>();
            iterator->m_pImp = NativeMethods.@new<AcPp3dConnectionIteratorImp>();
            iterator->m_pImp->m_pStore = store;
            return iterator;
        }

        private static unsafe void ConnectionIterator_Wrapper_Dtor(AcPp3dConnectionIterator* iterator)
        {
            NativeMethods.delete(iterator->m_pImp, (ulong)sizeof(AcPp3dConnectionIteratorImp));
            iterator->m_pImp = null;
        }

        private static unsafe void delete(void* p, ulong size)
        {
            NativeMethods.delete(p, size);
        }

        private static unsafe List<IntPtr> ConnectionIterator_Wrapper_Connections(AcPp3dConnectionIterator* iterator)
        {
            return PnP3dObjectsMgdUnsafeMethods.acppPnP3dConnectionManagerConnections(iterator->m_pImp->m_pStore);
        }

        private static unsafe bool ConnectionIterator_Done(AcPp3dConnectionIterator* iterator)
        {
            return iterator->m_pImp->m_current >= ConnectionIterator_Wrapper_Connections(iterator).Count;
        }

        /// <summary>
        /// Steps to the next connection; with validate, past the connections whose sides do not both name an existing
        /// plant object and a port. False when the walk is done.
        /// </summary>
        private static unsafe bool ConnectionIterator_Next_bool(AcPp3dConnectionIterator* iterator, bool validate)
        {
            List<IntPtr> connections = ConnectionIterator_Wrapper_Connections(iterator);
            if (iterator->m_pImp->m_current >= connections.Count)
                return false;
            iterator->m_pImp->m_current++;
            while (validate && iterator->m_pImp->m_current < connections.Count)
            {
                AcPp3dConnectionImp* connection = ((AcPp3dConnection*)connections[iterator->m_pImp->m_current])->m_pImp;
                if (Pair.Pair_Wrapper_IsValid(&connection->m_pair1) && Pair.Pair_Wrapper_IsValid(&connection->m_pair2))
                    break;
                iterator->m_pImp->m_current++;
            }
            return iterator->m_pImp->m_current < connections.Count;
        }

        /// <summary>
        /// Back to the start position; false when there is nothing to walk from there.
        /// </summary>
        private static unsafe bool ConnectionIterator_Start(AcPp3dConnectionIterator* iterator)
        {
            iterator->m_pImp->m_current = iterator->m_pImp->m_start;
            return !ConnectionIterator_Done(iterator);
        }

        /// <summary>
        /// Starts (and moves) the walk at the first connection that has the pair on either side; at the end when no
        /// connection has it.
        /// </summary>
        private static unsafe void ConnectionIterator_SetStartPosition(AcPp3dConnectionIterator* iterator, AcPp3dPair* pair)
        {
            List<IntPtr> connections = ConnectionIterator_Wrapper_Connections(iterator);
            int start = 0;
            for (; start < connections.Count; start++)
            {
                AcPp3dConnectionImp* connection = ((AcPp3dConnection*)connections[start])->m_pImp;
                if (Pair.Pair_Wrapper_Equals(&connection->m_pair1, pair) || Pair.Pair_Wrapper_Equals(&connection->m_pair2, pair))
                    break;
            }
            iterator->m_pImp->m_start = start;
            iterator->m_pImp->m_current = start;
        }
    }
}
