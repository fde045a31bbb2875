// Stand-in for the CAD host's drawing interface (Autodesk.AutoCAD.GraphicsInterface): the types the libraries name.
using System;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.GraphicsInterface
{
    /// <summary>
    /// Memberless drawing contexts, and Drawable hooks returning fixed defaults, unlike the host's
    /// interface.
    /// </summary>
    public class DrawableTraits { }
    public class WorldDraw { }
    public class ViewportDraw { }

    public abstract class Drawable : DisposableWrapper
    {
        protected Drawable(IntPtr unmanagedPointer, bool autoDelete) : base(unmanagedPointer, autoDelete) { }

        protected virtual int SubSetAttributes(DrawableTraits traits) { return 0; }
        protected virtual bool SubWorldDraw(WorldDraw wd) { return true; }
        protected virtual void SubViewportDraw(ViewportDraw vd) { }
        protected virtual int SubViewportDrawLogicalFlags(ViewportDraw vd) { return 0; }
    }
}
