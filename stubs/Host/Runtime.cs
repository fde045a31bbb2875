// Stand-in for the CAD host's runtime API (Autodesk.AutoCAD.Runtime): only the members the libraries call.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>
    /// Each non-null native pointer maps to a weak reference to its wrapper, so Create hands back
    /// the live wrapper, and Dispose drops that entry. DeleteUnmanagedObject does nothing unless
    /// overridden, whereas the host's wrappers release the native object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class WrapperAttribute : Attribute
    {
        public WrapperAttribute(string unmanagedClassName) { UnmanagedClassName = unmanagedClassName; }
        public string UnmanagedClassName { get; }
    }

    /// <summary>Base of every wrapper of a native object.</summary>
    public abstract class DisposableWrapper : IDisposable
    {
        static readonly Dictionary<IntPtr, WeakReference> s_live = new Dictionary<IntPtr, WeakReference>();
        IntPtr m_imp;
        bool m_autoDelete;

        protected DisposableWrapper() { }

        protected DisposableWrapper(IntPtr unmanagedPointer, bool autoDelete)
        {
            m_imp = unmanagedPointer;
            m_autoDelete = autoDelete;
            if (unmanagedPointer != IntPtr.Zero)
                lock (s_live) s_live[unmanagedPointer] = new WeakReference(this);
        }

        public IntPtr UnmanagedObject { get { return m_imp; } }

        protected virtual void DeleteUnmanagedObject() { }

        protected virtual void Dispose(bool disposing)
        {
            IntPtr imp = m_imp;
            if (imp == IntPtr.Zero)
                return;
            m_imp = IntPtr.Zero;
            if (m_autoDelete)
            {
                m_imp = imp;
                try { DeleteUnmanagedObject(); }
                finally { m_imp = IntPtr.Zero; }
            }
            lock (s_live)
            {
                WeakReference wr;
                if (s_live.TryGetValue(imp, out wr) && wr.Target == this)
                    s_live.Remove(imp);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Gives the wrapper of a native object: the live wrapper of that pointer when there is one of the type,
        /// else a new one made through the type's (IntPtr, bool) constructor.
        /// </summary>
        public static DisposableWrapper Create(Type type, IntPtr unmanagedPointer, bool autoDelete)
        {
            if (unmanagedPointer == IntPtr.Zero)
                return null;
            lock (s_live)
            {
                WeakReference wr;
                if (s_live.TryGetValue(unmanagedPointer, out wr) && type.IsInstanceOfType(wr.Target))
                    return (DisposableWrapper)wr.Target;
            }
            return (DisposableWrapper)Activator.CreateInstance(type,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                new object[] { unmanagedPointer, autoDelete }, null);
        }
    }

    public enum ErrorStatus
    {
        NullObjectPointer = 1,
        FileNotFound,
        InvalidInput,
        KeyNotFound,
        DwgNeedsRecovery,
    }

    public class Exception : System.Exception
    {
        public Exception(ErrorStatus errorStatus) : base(errorStatus.ToString()) { ErrorStatus = errorStatus; }
        public Exception(ErrorStatus errorStatus, string message) : base(message) { ErrorStatus = errorStatus; }
        public ErrorStatus ErrorStatus { get; }
    }
}
