/*
 * Tests the managed wrappers for ports, port collections, pairs, connections and the connection
 * iterator, all built on native objects from NativeObjects. They check lookup by index and by
 * case-sensitive name, how SetNull resets a port, the flags a pair or connection gets at creation,
 * and what Clear resets. They also count an iterator's walk over a connection store, with and
 * without validation and from a chosen start pair.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.PnP3dObjects;
using Xunit;
using static Tests.PnP3dObjects.NativeObjects;

namespace Tests.PnP3dObjects
{
    public unsafe class ConnectionTests
    {
        [Fact]
        public void PortsAreFoundByIndexAndNameWithTheirState()
        {
            Port p1 = NewPort("S1", "BV"), p2 = NewPort("S2", "FL");
            var ports = new PortCollection(new[] { p1, p2 });
            Assert.Same(p2, ports[1]);
            // An index past the end gives null, not an exception.
            Assert.Null(ports[2]);
            Assert.Same(p2, ports["S2"]);
            // Name lookup is case-sensitive.
            Assert.Null(ports["s2"]);

            p2.EngagementLength = 12.5;
            p2.IsDynamic = true;
            p2.IsSymbolic = true;
            Assert.Equal(("S2", "FL", 12.5, true, true, false), (p2.Name, p2.EndType, p2.EngagementLength, p2.IsDynamic, p2.IsSymbolic, p2.IsNull));
            p2.SetNull();
            // SetNull empties the name and end type and resets every other field, so the "S2"
            // lookup after it finds nothing.
            Assert.Equal(("", "", 0.0, false, false, true), (p2.Name, p2.EndType, p2.EngagementLength, p2.IsDynamic, p2.IsSymbolic, p2.IsNull));
            Assert.Null(ports["S2"]);
            // Nulling p2 leaves p1, in the same collection, unchanged.
            Assert.Equal("BV", p1.EndType);
        }

        [Fact]
        public void PairsAndAConnectionDescribeTwoPartsPorts()
        {
            var db = new Database(true, true);
            long a = NewPipe(db), b = NewPipe(db);
            using (Port port = NewPort("P1", "FL"))
            using (var pair1 = Wrap<Pair>("AcPp3dPair", Pair.Pair_Wrapper_Create(a, false, true), true))
            using (var pair2 = Wrap<Pair>("AcPp3dPair", Pair.Pair_Wrapper_Create(b, true, false), true))
            using (var connection = Wrap<Connection>("AcPp3dConnection", Connection.Connection_Wrapper_Create(true, false), true))
            {
                pair1.Port = port;
                Assert.Equal((false, true), (pair1.IsUnresolved, pair1.IsDrawingOnly));
                Assert.Equal((true, false), (pair2.IsUnresolved, pair2.IsDrawingOnly));

                connection.Pair1 = pair1;
                connection.Pair2 = pair2;
                connection.Port2 = port;
                // pair1 is cleared after being assigned to the connection, yet the connection
                // still reports a, so it holds its own copy.
                pair1.Clear();
                Assert.Equal((ObjectId.Null, false), (pair1.ObjectId, pair1.IsDrawingOnly));
                Assert.Equal((new ObjectId((IntPtr)a), new ObjectId((IntPtr)b)), (connection.ObjectId1, connection.ObjectId2));
                Assert.Equal((true, false), (connection.IsExternal, connection.IsDrawingOnly));

                // Clear resets both object ids and the external flag.
                connection.Clear();
                Assert.Equal((ObjectId.Null, ObjectId.Null, false), (connection.ObjectId1, connection.ObjectId2, connection.IsExternal));
            }
        }

        [Fact]
        public void IteratorWalksTheStoreFromItsStartValidatingWhenAsked()
        {
            var db = new Database(true, true);
            long a = NewPipe(db), b = NewPipe(db), c = NewPipe(db);
            // The native store gets no wrapper and is not freed in this test.
            AcPpDb3dConnectionManager* store = PnP3dObjectsMgdUnsafeMethods.acppPnP3dConnectionManagerCreate();
            AddConnection(store, a, "P1", b, "P1");
            AddConnection(store, b, "P2", 0, "P1"); // one side names no plant object: not valid
            AddConnection(store, b, "P2", c, "P1");

            using (var iterator = Wrap<ConnectionIterator>("AcPp3dConnectionIterator", ConnectionIterator.ConnectionIterator_Wrapper_Create(store), true))
            using (Pair atC = NewPair(c, "P1"), nowhere = NewPair(a, "P9"))
            {
                // Without validation all three connections are visited; with validation the one
                // naming object 0 is skipped.
                Assert.Equal(3, Walk(iterator, false));
                Assert.Equal(2, Walk(iterator, true));

                // Starting at the pair on c, port P1, leaves only the last connection: one step.
                iterator.SetStartPosition(atC);
                Assert.Equal(1, Walk(iterator, false));

                // No connection uses port P9, so Start fails and the iterator is already done.
                iterator.SetStartPosition(nowhere);
                Assert.False(iterator.Start());
                Assert.True(iterator.Done());
                Assert.False(iterator.Next());
            }
        }

        /// <summary>
        /// Counts the positions from Start until Done; validate is passed only to Next.
        /// </summary>
        static int Walk(ConnectionIterator iterator, bool validate)
        {
            int count = 0;
            for (iterator.Start(); !iterator.Done(); iterator.Next(validate))
                count++;
            return count;
        }

        /// <summary>
        /// The store keeps a copy: the wrappers and ports used here are all disposed.
        /// </summary>
        static void AddConnection(AcPpDb3dConnectionManager* store, long id1, string port1, long id2, string port2)
        {
            // A connection that is neither external nor drawing-only; GetImpObj hands the native
            // pointer to the store, which takes its copy.
            using (var connection = Wrap<Connection>("AcPp3dConnection", Connection.Connection_Wrapper_Create(false, false), true))
            using (Pair pair1 = NewPair(id1, port1), pair2 = NewPair(id2, port2))
            {
                connection.Pair1 = pair1;
                connection.Pair2 = pair2;
                PnP3dObjectsMgdUnsafeMethods.acppPnP3dConnectionManagerAddConnection(store, connection.GetImpObj());
            }
        }
    }
}
