// Native layer of the 3D plant objects, written in C#: the native heap (operator new and delete) that the native
// objects live on. Each block keeps its size, so delete frees exactly a block that new gave with that size.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: InternalsVisibleTo("Tests")]
[assembly: InternalsVisibleTo("Example")]

namespace Autodesk.ProcessPower.PnP3dObjects
{
    internal static unsafe class NativeMethods
    {
        static readonly Dictionary<IntPtr, ulong> s_blocks = new Dictionary<IntPtr, ulong>();

        /// <summary>
        /// operator new: a zeroed block of the given size.
        /// </summary>
        internal static void* @new(ulong size)
        {
            IntPtr block = Marshal.AllocHGlobal((IntPtr)(long)size);
            byte* bytes = (byte*)block.ToPointer();
            for (ulong i = 0; i < size; i++)
                bytes[i] = 0;
            lock (s_blocks)
                s_blocks.Add(block, size);
            return block.ToPointer();
        }

        internal static T* @new<T>() where T : unmanaged
        {
            return (T*)@new((ulong)sizeof(T));
        }

        /// <summary>
        /// operator delete: frees the storage of an object whose destructor already ran.
        /// </summary>
        internal static void delete(void* p, ulong size)
        {
            lock (s_blocks)
            {
                ulong blockSize;
                if (!s_blocks.TryGetValue((IntPtr)p, out blockSize) || blockSize != size)
                    throw new InvalidOperationException("delete of a block that new did not give with this size");
                s_blocks.Remove((IntPtr)p);
            }
            Marshal.FreeHGlobal((IntPtr)p);
        }

        /// <summary>
        /// A zero-terminated copy of the string on the native heap (null for null).
        /// </summary>
        internal static char* wcsdup(string s)
        {
            if (s == null)
                return null;
            char* copy = (char*)@new((ulong)(s.Length + 1) * sizeof(char));
            for (int i = 0; i < s.Length; i++)
                copy[i] = s[i];
            return copy;
        }

        internal static char* wcsdup(char* s)
        {
            return s == null ? null : wcsdup(new string(s));
        }

        internal static void wcsfree(char* s)
        {
            if (s != null)
                delete(s, (ulong)(new string(s).Length + 1) * sizeof(char));
        }
    }
}
