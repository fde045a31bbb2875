// Native layer of the 3D plant objects, written in C#: ports, iso symbols, sub-parts, the plant objects of drawings
// and the connection stores, as the wrappers of PnP3dObjects.cs call them.
namespace Autodesk.ProcessPower.PnP3dObjects
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    internal static unsafe class PnP3dObjectsMgdUnsafeMethods
    {
        /// <summary>
        /// Format version of the plant data this layer writes; Migrate3DDwg brings older objects up to it.
        /// </summary>
        internal const int acppPnP3dCurrentVersion = 1;

        /// <summary>
        /// Every plant object made, in creation order. Plant objects belong to their drawing and are never deleted.
        /// </summary>
        static readonly List<IntPtr> s_plantObjects = new List<IntPtr>();

        /// <summary>
        /// Name of the length-unit size property.
        /// </summary>
        static readonly char* s_lengthUnitPropertyName = NativeMethods.wcsdup("LengthUnit");

        #region Port

        internal static AcPp3dPort* acppPnP3dPortCreate(string name, string endType)
        {
            AcPp3dPort* port = NativeMethods.@new<AcPp3dPort>();
            acppPnP3dPortCtor(port);
            port->m_pImp->m_name = NativeMethods.wcsdup(name);
            port->m_pImp->m_endType = NativeMethods.wcsdup(endType);
            port->m_pImp->m_null = false;
            return port;
        }

        /// <summary>
        /// Constructs a null port in place.
        /// </summary>
        internal static void acppPnP3dPortCtor(AcPp3dPort* port)
        {
            port->m_pImp = NativeMethods.@new<AcPp3dPortImp>();
            port->m_pImp->m_null = true;
        }

        internal static void acppPnP3dPortDtor(AcPp3dPort* port)
        {
            acppPnP3dPortSetNull(port);
            NativeMethods.delete(port->m_pImp, (ulong)sizeof(AcPp3dPortImp));
            port->m_pImp = null;
        }

        /// <summary>
        /// Makes dst a copy of src that owns its own strings.
        /// </summary>
        internal static void acppPnP3dPortAssign(AcPp3dPort* dst, AcPp3dPort* src)
        {
            if (dst->m_pImp == src->m_pImp)
                return;
            acppPnP3dPortSetNull(dst);
            *dst->m_pImp = *src->m_pImp;
            dst->m_pImp->m_name = NativeMethods.wcsdup(src->m_pImp->m_name);
            dst->m_pImp->m_endType = NativeMethods.wcsdup(src->m_pImp->m_endType);
        }

        internal static char* acppPnP3dPortGetName(AcPp3dPort* port) { return port->m_pImp->m_name; }
        internal static char* acppPnP3dPortGetEndType(AcPp3dPort* port) { return port->m_pImp->m_endType; }
        internal static double acppPnP3dPortGetEngagementLength(AcPp3dPort* port) { return port->m_pImp->m_engagementLength; }
        internal static void acppPnP3dPortSetEngagementLength(AcPp3dPort* port, double length) { port->m_pImp->m_engagementLength = length; }
        internal static bool acppPnP3dPortGetDynamic(AcPp3dPort* port) { return port->m_pImp->m_dynamic; }
        internal static void acppPnP3dPortSetDynamic(AcPp3dPort* port, bool dynamic) { port->m_pImp->m_dynamic = dynamic; }
        internal static bool acppPnP3dPortGetSymbolic(AcPp3dPort* port) { return port->m_pImp->m_symbolic; }
        internal static void acppPnP3dPortSetSymbolic(AcPp3dPort* port, bool symbolic) { port->m_pImp->m_symbolic = symbolic; }
        internal static bool acppPnP3dPortIsNull(AcPp3dPort* port) { return port->m_pImp->m_null; }

        /// <summary>
        /// Frees the port's strings and resets it to the null port.
        /// </summary>
        internal static void acppPnP3dPortSetNull(AcPp3dPort* port)
        {
            NativeMethods.wcsfree(port->m_pImp->m_name);
            NativeMethods.wcsfree(port->m_pImp->m_endType);
            *port->m_pImp = default(AcPp3dPortImp);
            port->m_pImp->m_null = true;
        }

        #endregion

        #region Part sizes

        internal static char* acppPnP3dPartSizePropertiesLengthUnitPropertyName() { return s_lengthUnitPropertyName; }

        /// <summary>
        /// Makes dst hold a copy of the size properties of src.
        /// </summary>
        internal static void acppPnP3dPartSizePropertiesAssign(AcPp3dPartSizeProperties* dst, AcPp3dPartSizeProperties* src)
        {
            if (dst == src)
                return;
            if (dst->m_values != IntPtr.Zero)
                GCHandle.FromIntPtr(dst->m_values).Free();
            dst->m_values = IntPtr.Zero;
            if (src->m_values != IntPtr.Zero)
            {
                var values = (Dictionary<string, object>)GCHandle.FromIntPtr(src->m_values).Target;
                dst->m_values = GCHandle.ToIntPtr(GCHandle.Alloc(new Dictionary<string, object>(values)));
            }
        }

        #endregion

        #region Plant objects

        /// <summary>
        /// Makes a plant object of the given struct (which begins with AcPpDb3dPart) in a drawing, with the plant data
        /// format version given. Its object id is its address.
        /// </summary>
        internal static T* acppPnP3dPartCreate<T>(AcDbDatabase* database, int version) where T : unmanaged
        {
            T* obj = NativeMethods.@new<T>();
            AcPpDb3dPart* part = (AcPpDb3dPart*)obj;
            part->m_pDatabase = database;
            part->m_objectId.Id = (long)part;
            part->m_version = version;
            lock (s_plantObjects)
                s_plantObjects.Add((IntPtr)part);
            return obj;
        }

        /// <summary>
        /// The plant object with this id, or null when there is none.
        /// </summary>
        internal static AcPpDb3dPart* acppPnP3dPartFromId(long id)
        {
            lock (s_plantObjects)
                return id != 0 && s_plantObjects.Contains((IntPtr)id) ? (AcPpDb3dPart*)id : null;
        }

        /// <summary>
        /// The plant objects of a drawing, in creation order.
        /// </summary>
        internal static List<IntPtr> acppPnP3dPartsOf(AcDbDatabase* database)
        {
            lock (s_plantObjects)
                return s_plantObjects.FindAll(p => ((AcPpDb3dPart*)p)->m_pDatabase == database);
        }

        #endregion

        #region Iso symbols

        internal static void acppPnP3dIsoArrowSymbolLength(AcPpDb3dIsoArrowSymbol* symbol, double length) { symbol->m_length = length; }
        internal static void acppPnP3dIsoArrowSymbolReverseDirection(AcPpDb3dIsoArrowSymbol* symbol) { symbol->m_reversed = !symbol->m_reversed; }
        internal static void acppPnP3dIsoSphereSymbolRadius(AcPpDb3dIsoSphereSymbol* symbol, double radius) { symbol->m_radius = radius; }
        internal static void acppPnP3dIsoStartPointSymbolRadius(AcPpDb3dIsoStartPointSymbol* symbol, double radius) { symbol->m_radius = radius; }

        internal static AcPpDb3dIsoRefDim* acppPnP3dIsoRefDimCreate(AcDbDatabase* database, string sourcePortName, string targetPortName)
        {
            AcPpDb3dIsoRefDim* refDim = acppPnP3dPartCreate<AcPpDb3dIsoRefDim>(database, acppPnP3dCurrentVersion);
            refDim->m_sourcePortName = NativeMethods.wcsdup(sourcePortName);
            refDim->m_targetPortName = NativeMethods.wcsdup(targetPortName);
            return refDim;
        }

        internal static char* acppPnP3dIsoRefDimGetSourcePortName(AcPpDb3dIsoRefDim* refDim) { return refDim->m_sourcePortName; }
        internal static char* acppPnP3dIsoRefDimGetTargetPortName(AcPpDb3dIsoRefDim* refDim) { return refDim->m_targetPortName; }

        #endregion

        #region Sub-parts

        internal static double acppPnP3dBoldSetSubPartGetLength(AcPpDb3dBoltSetSubPart* subPart) { return subPart->m_length; }
        internal static void acppPnP3dBoldSetSubPartSetLength(AcPpDb3dBoltSetSubPart* subPart, double length) { subPart->m_length = length; }
        internal static double acppPnP3dBoldSetSubPartGetOffset(AcPpDb3dBoltSetSubPart* subPart) { return subPart->m_offset; }
        internal static void acppPnP3dBoldSetSubPartSetOffset(AcPpDb3dBoltSetSubPart* subPart, double offset) { subPart->m_offset = offset; }
        internal static double acppPnP3dWeldSubPartGetWidth(AcPpDb3dWeldSubPart* subPart) { return subPart->m_width; }
        internal static void acppPnP3dWeldSubPartSetWidth(AcPpDb3dWeldSubPart* subPart, double width) { subPart->m_width = width; }

        #endregion

        #region Connection stores

        internal static AcPpDb3dConnectionManager* acppPnP3dConnectionManagerCreate()
        {
            AcPpDb3dConnectionManager* store = NativeMethods.@new<AcPpDb3dConnectionManager>();
            store->m_connections = GCHandle.ToIntPtr(GCHandle.Alloc(new List<IntPtr>()));
            return store;
        }

        /// <summary>
        /// The connections of the store (AcPp3dConnection pointers), in the order they were added.
        /// </summary>
        internal static List<IntPtr> acppPnP3dConnectionManagerConnections(AcPpDb3dConnectionManager* store)
        {
            return (List<IntPtr>)GCHandle.FromIntPtr(store->m_connections).Target;
        }

        /// <summary>
        /// Adds a copy of the connection to the store.
        /// </summary>
        internal static void acppPnP3dConnectionManagerAddConnection(AcPpDb3dConnectionManager* store, AcPp3dConnection* connection)
        {
            AcPp3dConnection* copy = Connection.Connection_Wrapper_Create(false, false);
            Connection.Connection_Wrapper_Assign(copy, connection);
            acppPnP3dConnectionManagerConnections(store).Add((IntPtr)copy);
        }

        #endregion
    }
}
