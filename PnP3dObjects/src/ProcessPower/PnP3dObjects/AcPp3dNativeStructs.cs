// Native layer of the 3D plant objects, written in C#: the native structs the wrappers point at.
// A derived struct begins with its base, so one pointer can be read as the base or the derived struct. Port, pair,
// connection and iterator are one pointer to their implementation (8 bytes, the size their wrappers delete with);
// the plant XData is 88 bytes.
namespace Autodesk.ProcessPower.PnP3dObjects
{
    using System;
    using System.Runtime.InteropServices;

    // Ports, pairs, connections

    internal unsafe struct AcPp3dPort
    {
        internal AcPp3dPortImp* m_pImp;
    }

    internal unsafe struct AcPp3dPortImp
    {
        internal char* m_name;
        internal char* m_endType;
        internal double m_engagementLength;
        internal bool m_dynamic;
        internal bool m_symbolic;
        internal bool m_null;
    }

    /// <summary>A port taken from the spec.</summary>
    internal struct AcPp3dSpecPort
    {
        internal AcPp3dPort m_base;
    }

    internal struct AcPp3dNonSpecPort
    {
        internal AcPp3dSpecPort m_base;
    }

    internal unsafe struct AcPp3dPair
    {
        internal AcPp3dPairImp* m_pImp;
    }

    internal struct AcPp3dPairImp
    {
        internal AcDbObjectId m_objectId;
        internal AcPp3dPort m_port;
        internal bool m_unresolved;
        internal bool m_drawingOnly;
    }

    internal unsafe struct AcPp3dConnection
    {
        internal AcPp3dConnectionImp* m_pImp;
    }

    internal struct AcPp3dConnectionImp
    {
        internal AcPp3dPair m_pair1;
        internal AcPp3dPair m_pair2;
        internal bool m_external;
        internal bool m_drawingOnly;
    }

    internal unsafe struct AcPp3dConnectionIterator
    {
        internal AcPp3dConnectionIteratorImp* m_pImp;
    }

    internal unsafe struct AcPp3dConnectionIteratorImp
    {
        internal AcPpDb3dConnectionManager* m_pStore;
        internal int m_start;
        internal int m_current;
    }

    /// <summary>A store of connections: a handle to the list of its AcPp3dConnection pointers.</summary>
    internal struct AcPpDb3dConnectionManager
    {
        internal IntPtr m_connections;
    }

    // Part sizes and content

    /// <summary>A set of size properties: a handle to a name-to-value dictionary (zero: no properties).</summary>
    internal struct AcPp3dPartSizeProperties
    {
        internal IntPtr m_values;
    }

    internal struct AcPp3dSpecPart
    {
        internal AcPp3dPartSizeProperties m_base;
        internal AcPp3dPartSizeProperties mPartSizeSpec;
    }

    internal struct AcPp3dNonSpecPart
    {
        internal AcPp3dPartSizeProperties m_base;
    }

    internal unsafe struct AcPp3dContentManager
    {
        internal void* m_pContentAdapter;
    }

    // Plant objects of a drawing: each begins with AcPpDb3dPart

    internal unsafe struct AcPpDb3dPart
    {
        internal AcDbDatabase* m_pDatabase;
        internal AcDbObjectId m_objectId;
        internal int m_version;
    }

    internal struct AcPpDb3dConnector { internal AcPpDb3dPart m_base; }
    internal struct AcPpDb3dSegment { internal AcPpDb3dPart m_base; }
    internal struct AcPpDb3dPipe { internal AcPpDb3dSegment m_base; }
    internal struct AcPpDb3dInlineAsset { internal AcPpDb3dPart m_base; }
    internal struct AcPpDb3dPipeInlineAsset { internal AcPpDb3dInlineAsset m_base; }
    internal struct AcPpDb3dSupport { internal AcPpDb3dPart m_base; }
    internal struct AcPpDb3dEquipment { internal AcPpDb3dPart m_base; }

    internal struct AcPpDb3dCenterOfGravity
    {
        internal AcPpDb3dPart m_base;
        internal CenterOfGravityType m_status;
        internal double m_weight;

        /// <summary>Same values as the managed CenterOfGravityType.</summary>
        internal enum CenterOfGravityType
        {
            Unknown = 0,
            Calculated = 1,
            UserDefined = 2,
        }
    }

    internal struct AcPpDb3dIsoSymbol { internal AcPpDb3dPart m_base; }

    internal struct AcPpDb3dIsoArrowSymbol
    {
        internal AcPpDb3dIsoSymbol m_base;
        internal double m_length;
        internal bool m_reversed;
    }

    internal struct AcPpDb3dIsoSphereSymbol
    {
        internal AcPpDb3dIsoSymbol m_base;
        internal double m_radius;
    }

    internal struct AcPpDb3dIsoStartPointSymbol
    {
        internal AcPpDb3dIsoSymbol m_base;
        internal double m_radius;
    }

    internal unsafe struct AcPpDb3dIsoRefDim
    {
        internal AcPpDb3dIsoSymbol m_base;
        internal char* m_sourcePortName;
        internal char* m_targetPortName;
    }

    // Sub-parts (drawn by their parts; the base keeps no state of its own)

    internal struct AcPpDb3dSubPart { }
    internal struct AcPpDb3dBlockSubPart { internal AcPpDb3dSubPart m_base; }
    internal struct AcPpDb3dNozzleSubPart { internal AcPpDb3dBlockSubPart m_base; }

    internal struct AcPpDb3dBoltSetSubPart
    {
        internal AcPpDb3dSubPart m_base;
        internal double m_length;
        internal double m_offset;
    }

    internal struct AcPpDb3dJointMarkerSubPart { internal AcPpDb3dSubPart m_base; }

    internal struct AcPpDb3dWeldSubPart
    {
        internal AcPpDb3dJointMarkerSubPart m_base;
        internal double m_width;
    }

    /// <summary>The plant XData of one object, as opened; the rest of the 88 bytes is unused.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 88)]
    internal struct AcPpDb3dXData
    {
        internal AcDbObjectId m_objectId;
        internal int m_openMode;
        internal bool m_isOpen;
    }
}
