/*
 * Defines a disposable exception base that carries an optional message, and eleven subclasses.
 * Each subclass adds a message constructor, a parameterless constructor and a Dispose(bool)
 * override. Dispose() calls Dispose(true) and then suppresses finalization. Each override runs its
 * own step and then reaches PnP3dException.Dispose(true) through finally.
 * ContentManager.GetContentManager raises UnregisteredContentAdapterException.
 */
namespace Autodesk.ProcessPower.PnP3dObjects
{
    using System.Runtime.InteropServices;
    using System.Runtime.ExceptionServices;
    using System;
    using Autodesk.AutoCAD.Runtime;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.DatabaseServices;

    /// <summary>
    /// Derives from System.Exception and also implements IDisposable, so instances follow the
    /// Dispose()/Dispose(bool) pattern while still being throwable.
    /// </summary>
    public class PnP3dException : System.Exception, IDisposable
    {
        public PnP3dException(string msg)
            : base(msg)
        {
        }

        /// <summary>
        /// Leaves the message to System.Exception's default text.
        /// </summary>
        public PnP3dException()
        {
        }

        private void PnP3dException_Wrapper_Dispose()
        {
        }

        /// <summary>
        /// Only the disposing branch does anything, and the step it calls has an empty body; the
        /// MarshalAs U1 attribute marks the bool as a one-byte value for interop.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                PnP3dException_Wrapper_Dispose();
            }
        }

        /// <summary>
        /// Dispose(true) runs first so that subclass overrides chain down to this class;
        /// GC.SuppressFinalize then tells the runtime to skip finalization for the object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Adds a message constructor and a parameterless one; disposing runs its own empty step and
    /// then the base step through finally.
    /// </summary>
    public class FailedException : PnP3dException
    {
        public FailedException(string msg) : base(msg) {}
        public FailedException() {}

        private void FailedException_Wrapper_Dispose()
        {
        }

        /// <summary>
        /// Marked so that corrupted-state exceptions can reach its handlers; the finally makes
        /// PnP3dException.Dispose(true) run even if the class step throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    FailedException_Wrapper_Dispose();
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

    /// <summary>
    /// Thrown by ContentManager.GetContentManager in place of whatever exception the native lookup
    /// or wrapper construction raised; that call uses the parameterless constructor, so it carries
    /// the default message.
    /// </summary>
    public class UnregisteredContentAdapterException : PnP3dException
    {
        public UnregisteredContentAdapterException(string msg) : base(msg) {}
        public UnregisteredContentAdapterException() {}

        private void UnregisteredContentAdapterException_Wrapper_Dispose()
        {
        }

        /// <summary>
        /// With disposing true, the class step runs and the base step follows in finally; with
        /// false only the base is called, and the base does nothing for false.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    UnregisteredContentAdapterException_Wrapper_Dispose();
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

    /// <summary>
    /// Carries an optional message and follows the same disposal chain as the other subclasses.
    /// </summary>
    public class UnregisteredSpecManagerException : PnP3dException
    {
        public UnregisteredSpecManagerException(string msg) : base(msg) {}
        public UnregisteredSpecManagerException() {}

        private void UnregisteredSpecManagerException_Wrapper_Dispose()
        {
        }

        /// <summary>
        /// base.Dispose(true) is reached through finally, so the chain completes even if the class
        /// step throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    UnregisteredSpecManagerException_Wrapper_Dispose();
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

    /// <summary>
    /// Both constructors forward to PnP3dException, and the message constructor passes the text on
    /// to System.Exception.
    /// </summary>
    public class InvalidDatabaseException : PnP3dException
    {
        public InvalidDatabaseException(string msg)
            : base(msg)
        { }
        public InvalidDatabaseException() {}

        private void InvalidDatabaseException_Wrapper_Dispose()
        {
        }

        /// <summary>
        /// Runs its own step and then reaches the base through finally; disposing false skips the
        /// class step and goes to the base.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    InvalidDatabaseException_Wrapper_Dispose();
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

    /// <summary>
    /// Same shape as the other subclasses: an optional message and a Dispose(bool) override that
    /// chains to PnP3dException.
    /// </summary>
    public class UnableToAcquireGeometryException : PnP3dException
    {
        public UnableToAcquireGeometryException(string msg)
            : base(msg)
        { }
        public UnableToAcquireGeometryException() {}

        private void UnableToAcquireGeometryException_Wrapper_Dispose()
        {
        }

        /// <summary>
        /// The finally guarantees the base step after the class step, even on a throw; the false
        /// branch goes straight to the base.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    UnableToAcquireGeometryException_Wrapper_Dispose();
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

    /// <summary>
    /// Takes an optional message; the parameterless constructor relies on System.Exception's
    /// default text.
    /// </summary>
    public class InvalidSpecPartException : PnP3dException
    {
        public InvalidSpecPartException(string msg)
            : base(msg)
        { }
        public InvalidSpecPartException() {}

        private void InvalidSpecPartException_Wrapper_Dispose()
        {
        }

        /// <summary>
        /// Chains to PnP3dException.Dispose(true) in finally after its own step; with disposing
        /// false only the base is called.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    InvalidSpecPartException_Wrapper_Dispose();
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

    /// <summary>
    /// Carries an optional message and disposes through the shared chain to PnP3dException.
    /// </summary>
    public class UnableToAppendException : PnP3dException
    {
        public UnableToAppendException(string msg)
            : base(msg)
        { }
        public UnableToAppendException() {}

        private void UnableToAppendException_Wrapper_Dispose()
        {
        }

        /// <summary>
        /// The class step comes first and the base step follows in finally, so disposal completes
        /// even if the class step throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    UnableToAppendException_Wrapper_Dispose();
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

    /// <summary>
    /// Message and parameterless constructors forward to the base; its disposal override chains the
    /// same way as the other subclasses.
    /// </summary>
    public class InvalidDatalinksManagerException : PnP3dException
    {
        public InvalidDatalinksManagerException(string msg)
            : base(msg)
        { }
        public InvalidDatalinksManagerException() {}

        private void InvalidDatalinksManagerException_Wrapper_Dispose()
        {
        }

        /// <summary>
        /// With disposing true, the base step in finally runs regardless of the class step; with
        /// false only the base is reached.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    InvalidDatalinksManagerException_Wrapper_Dispose();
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

    /// <summary>
    /// Takes an optional message and has its own Dispose(bool) override that ends in the base.
    /// </summary>
    public class InvalidInlineAssetException : PnP3dException
    {
        public InvalidInlineAssetException(string msg)
            : base(msg)
        { }
        public InvalidInlineAssetException() {}

        private void InvalidInlineAssetException_Wrapper_Dispose()
        {
        }

        /// <summary>
        /// The base call sits in finally, so a throw in the class step still lets PnP3dException
        /// finish disposal.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    InvalidInlineAssetException_Wrapper_Dispose();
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

    /// <summary>
    /// Carries an optional message; disposal chains to PnP3dException like the other subclasses.
    /// </summary>
    public class InvalidConnectorException : PnP3dException
    {
        public InvalidConnectorException(string msg)
            : base(msg)
        { }
        public InvalidConnectorException() {}

        private void InvalidConnectorException_Wrapper_Dispose()
        {
        }

        /// <summary>
        /// Runs its own step, then reaches base.Dispose(true) through finally; disposing false goes
        /// directly to the base.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    InvalidConnectorException_Wrapper_Dispose();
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

    /// <summary>
    /// Takes an optional message and shares the common disposal chain.
    /// </summary>
    public class UnableToLinkException : PnP3dException
    {
        public UnableToLinkException(string msg)
            : base(msg)
        { }
        public UnableToLinkException() {}

        private void UnableToLinkException_Wrapper_Dispose()
        {
        }

        /// <summary>
        /// The finally ensures base.Dispose(true) runs after the class step; the false branch calls
        /// only the base.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    UnableToLinkException_Wrapper_Dispose();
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
