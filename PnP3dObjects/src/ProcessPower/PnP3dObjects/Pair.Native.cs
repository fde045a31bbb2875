// Native layer of the 3D plant objects, written in C#: the native half of Pair. A pair is the object id of one
// side of a connection, a copy of its port, and its flags.
namespace Autodesk.ProcessPower.PnP3dObjects
{
    using System;

    public partial class Pair
    {
        /// <summary>
        /// Makes a native pair of an object id and its flags; its port is the null port until one is set.
        /// </summary>
        internal static unsafe AcPp3dPair* Pair_Wrapper_Create(long objectId, bool unresolved, bool drawingOnly)
        {
            AcPp3dPair* pair = NativeMethods.@new<AcPp3dPair>();
            Pair_Wrapper_Ctor(pair);
            pair->m_pImp->m_objectId.Id = objectId;
            pair->m_pImp->m_unresolved = unresolved;
            pair->m_pImp->m_drawingOnly = drawingOnly;
            return pair;
        }

        /// <summary>
        /// Constructs an empty pair in place.
        /// </summary>
        internal static unsafe void Pair_Wrapper_Ctor(AcPp3dPair* pair)
        {
            pair->m_pImp = NativeMethods.@new<AcPp3dPairImp>();
            PnP3dObjectsMgdUnsafeMethods.acppPnP3dPortCtor(&pair->m_pImp->m_port);
        }

        internal static unsafe void Pair_Wrapper_Dtor(AcPp3dPair* pair)
        {
            PnP3dObjectsMgdUnsafeMethods.acppPnP3dPortDtor(&pair->m_pImp->m_port);
            NativeMethods.delete(pair->m_pImp, (ulong)sizeof(AcPp3dPairImp));
            pair->m_pImp = null;
        }

        internal static unsafe void Pair_Wrapper_Assign(AcPp3dPair* dst, AcPp3dPair* src)
        {
            dst->m_pImp->m_objectId = src->m_pImp->m_objectId;
            PnP3dObjectsMgdUnsafeMethods.acppPnP3dPortAssign(&dst->m_pImp->m_port, &src->m_pImp->m_port);
            dst->m_pImp->m_unresolved = src->m_pImp->m_unresolved;
            dst->m_pImp->m_drawingOnly = src->m_pImp->m_drawingOnly;
        }

        /// <summary>
        /// Same object and same port name.
        /// </summary>
        internal static unsafe bool Pair_Wrapper_Equals(AcPp3dPair* a, AcPp3dPair* b)
        {
            return a->m_pImp->m_objectId.Id == b->m_pImp->m_objectId.Id
                && new string(a->m_pImp->m_port.m_pImp->m_name) == new string(b->m_pImp->m_port.m_pImp->m_name);
        }

        /// <summary>
        /// The pair names a plant object that exists, and a port.
        /// </summary>
        internal static unsafe bool Pair_Wrapper_IsValid(AcPp3dPair* pair)
        {
            return PnP3dObjectsMgdUnsafeMethods.acppPnP3dPartFromId(pair->m_pImp->m_objectId.Id) != null
                && !pair->m_pImp->m_port.m_pImp->m_null;
        }

        private static unsafe void delete(void* p, ulong size)
        {
            NativeMethods.delete(p, size);
        }

        internal static unsafe AcDbObjectId* Pair_ObjectId_Get(AcPp3dPair* pair)
        {
            return &pair->m_pImp->m_objectId;
        }

        internal static unsafe void Pair_mPort_Set(AcPp3dPair* pair, AcPp3dPort* port)
        {
            PnP3dObjectsMgdUnsafeMethods.acppPnP3dPortAssign(&pair->m_pImp->m_port, port);
        }

        private static unsafe bool Pair_IsUnresolved_Get(AcPp3dPair* pair)
        {
            return pair->m_pImp->m_unresolved;
        }

        private static unsafe bool Pair_IsDrawingOnly_Get(AcPp3dPair* pair)
        {
            return pair->m_pImp->m_drawingOnly;
        }

        internal static unsafe void Pair_Clear(AcPp3dPair* pair)
        {
            pair->m_pImp->m_objectId.Id = 0;
            PnP3dObjectsMgdUnsafeMethods.acppPnP3dPortSetNull(&pair->m_pImp->m_port);
            pair->m_pImp->m_unresolved = false;
            pair->m_pImp->m_drawingOnly = false;
        }
    }
}
