/*
 * Tests more native plant objects through their managed wrappers. It covers content manager
 * access, which depends on a registered adapter. It also covers reversing an ISO arrow, the port
 * names of ISO reference dimensions, opening plant XData by object id, and migrating old-version
 * pipes in one drawing. Finally it checks that disposing an owning wrapper frees its native block.
 * Several checks read fields of the native structs straight through pointers.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.ProcessPower.AcPp3dObjectsUtils;
using Autodesk.ProcessPower.P3dMigrate;
using Autodesk.ProcessPower.PnP3dObjects;
using Xunit;
using static Tests.PnP3dObjects.NativeObjects;

namespace Tests.PnP3dObjects
{
    public unsafe class PlantObjectTests
    {
        [Fact]
        public void ContentManagerIsGivenOnlyWhileAnAdapterIsRegistered()
        {
            // Before any adapter is registered, asking for the manager throws.
            Assert.Throws<UnregisteredContentAdapterException>(() => ContentManager.GetContentManager());
            // An 8-byte block of raw memory stands in as the adapter.
            void* adapter = NativeMethods.@new(8);
            ContentManager.ContentManager_Wrapper_RegisterContentAdapter(adapter);
            try
            {
                ContentManager first = ContentManager.GetContentManager();
                // Disposing one manager does not stop the next call from giving one backed by a
                // native object.
                first.Dispose();
                Assert.NotEqual(IntPtr.Zero, ContentManager.GetContentManager().UnmanagedObject);
            }
            finally
            {
                // The adapter is unregistered before its memory is freed, so the manager never
                // keeps a freed pointer, even when an assert fails.
                ContentManager.ContentManager_Wrapper_RegisterContentAdapter(null);
                NativeMethods.delete(adapter, 8);
            }
            Assert.Throws<UnregisteredContentAdapterException>(() => ContentManager.GetContentManager());
        }

        [Fact]
        public void IsoArrowReversesAndRefDimsKeepTheirPorts()
        {
            var db = new Database(true, true);
            var arrowObj = PnP3dObjectsMgdUnsafeMethods.acppPnP3dPartCreate<AcPpDb3dIsoArrowSymbol>(Native(db), 1);
            // The wrapper is made with autoDelete false, so disposing it would not free the arrow
            // that the drawing created.
            Wrap<IsoArrowSymbol>("AcPpDb3dIsoArrowSymbol", arrowObj, false).ReverseDirection();
            // ReverseDirection is checked on the native struct's reversed flag.
            Assert.True(arrowObj->m_reversed);

            var dim1 = Wrap<IsoRefDim>("AcPpDb3dIsoRefDim", PnP3dObjectsMgdUnsafeMethods.acppPnP3dIsoRefDimCreate(Native(db), "S1", "S2"), false);
            var dim2 = Wrap<IsoRefDim>("AcPpDb3dIsoRefDim", PnP3dObjectsMgdUnsafeMethods.acppPnP3dIsoRefDimCreate(Native(db), "N1", "N2"), false);
            Assert.Equal(("S1", "S2", "N1", "N2"), (dim1.PortName, dim1.ReferencePortName, dim2.PortName, dim2.ReferencePortName));
        }

        [Fact]
        public void PlantXDataOfAnObjectOpens()
        {
            var db = new Database(true, true);
            AcPpDb3dPart* part = (AcPpDb3dPart*)NewPipe(db);
            // Converts the part's native id field into a managed ObjectId.
            ObjectId id = Runtime.AcDbObjectIdToObjectId(&part->m_objectId);
            AcPpDb3dXData* native = NativeMethods.@new<AcPpDb3dXData>();
            using (var xdata = Wrap<Db3dXData>("AcPpDb3dXData", native, true))
            {
                Assert.True(xdata.Open(id));
                // Opening with no mode gives ForRead, and the native object records the id and the
                // open state.
                Assert.Equal((part->m_objectId.Id, (int)OpenMode.ForRead, true), (native->m_objectId.Id, native->m_openMode, native->m_isOpen));
                // Reopening an already open XData with ForWrite succeeds and switches the mode.
                Assert.True(xdata.Open(id, OpenMode.ForWrite));
                Assert.Equal((int)OpenMode.ForWrite, native->m_openMode);

                // A null id fails and leaves the XData closed.
                Assert.False(xdata.Open(ObjectId.Null));
                Assert.False(native->m_isOpen);
            }
        }

        [Fact]
        public void MigratingADrawingBringsOnlyItsPlantObjectsUpToDate()
        {
            Database dwg = new Database(true, true), other = new Database(true, true);
            // Version 0 makes an outdated pipe; the second pipe in dwg is created current.
            var old = (AcPpDb3dPart*)NewPipe(dwg, 0);
            NewPipe(dwg);
            var otherOld = (AcPpDb3dPart*)NewPipe(other, 0);

            Assert.True(Migrate3DUtils.Migrate3DDwg(dwg));
            // Only the pipe in the migrated drawing reaches the current version; the one in the
            // other drawing stays at 0.
            Assert.Equal((PnP3dObjectsMgdUnsafeMethods.acppPnP3dCurrentVersion, 0), (old->m_version, otherOld->m_version));
            // It returns true only when it migrated something: a second run or an empty drawing
            // gives false.
            Assert.False(Migrate3DUtils.Migrate3DDwg(dwg));
            Assert.False(Migrate3DUtils.Migrate3DDwg(new Database(true, true)));
        }

        [Theory]
        [InlineData("AcPp3dPort", 8)]
        [InlineData("AcPp3dPair", 8)]
        [InlineData("AcPp3dConnection", 8)]
        [InlineData("AcPp3dConnectionIterator", 8)]
        [InlineData("AcPpDb3dXData", 88)]
        public void DisposingAnOwningWrapperFreesItsNativeObject(string nativeClass, int size)
        {
            // The sizes are the byte counts the native objects were allocated with; delete is
            // called with the same size below.
            IntPtr owned = (IntPtr)NewNative(nativeClass);
            // DisposableWrapper as the type argument lets one case serve every class; the concrete
            // wrapper comes from the class name.
            Wrap<DisposableWrapper>(nativeClass, (void*)owned, true).Dispose();
            // A second delete of the block (with the size it was made with) finds it already freed.
            Assert.Throws<InvalidOperationException>(() => NativeMethods.delete((void*)owned, (ulong)size));
        }

        static void* NewNative(string nativeClass)
        {
            switch (nativeClass)
            {
                case "AcPp3dPort": return PnP3dObjectsMgdUnsafeMethods.acppPnP3dPortCreate("P1", "FL");
                case "AcPp3dPair": return Pair.Pair_Wrapper_Create(1, false, false);
                case "AcPp3dConnection": return Connection.Connection_Wrapper_Create(false, false);
                // The iterator needs a store; a new empty one is made for it and is not freed
                // here.
                case "AcPp3dConnectionIterator": return ConnectionIterator.ConnectionIterator_Wrapper_Create(PnP3dObjectsMgdUnsafeMethods.acppPnP3dConnectionManagerCreate());
                // Every other class name, in this theory only AcPpDb3dXData, gets a bare XData
                // block.
                default: return NativeMethods.@new<AcPpDb3dXData>();
            }
        }
    }
}
