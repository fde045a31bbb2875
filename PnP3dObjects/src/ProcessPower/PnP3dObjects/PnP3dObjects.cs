using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.GraphicsInterface;

#pragma warning disable 1591

namespace Autodesk.ProcessPower.PnP3dObjects
{
#pragma warning disable 1591


	/// <summary>
	/// Base wrapper class for PnP3d collections
	/// </summary>
	public abstract class PnP3dCollection : DisposableWrapper, IEnumerable
	{
#pragma warning disable 1591

		protected Autodesk.AutoCAD.Runtime.DisposableWrapper[] m_arrPnP3dObjs;

		protected PnP3dCollection(DisposableWrapper[] arrPnP3dObjs)
		{
			// The array is stored by reference, so changes the caller makes to the same array
			// afterwards show through Count and the indexers.
			m_arrPnP3dObjs = arrPnP3dObjs;
		}

#pragma warning disable 1591

		/// <summary>
		/// The collection holds no native object of its own, so there is nothing to delete; the
		/// member wrappers are not disposed here.
		/// </summary>
		protected override void DeleteUnmanagedObject() { }
		/// <summary>
		/// Returns enumerator for collection
		/// </summary>
		/// <returns>Enumerator over the members of the collection</returns>
		public virtual IEnumerator GetEnumerator()
		{
			// Enumerates the array the wrapper was constructed with, in array order; the
			// collection neither copies nor owns the members.
			return m_arrPnP3dObjs.GetEnumerator();
		}
		/// <summary>
		/// Returns the number of objects in collection
		/// </summary>
		public int Count
		{
			get
			{
				// Count is the length of the array given at construction and cannot change
				// afterwards.
				return m_arrPnP3dObjs.Length;
			}
		}

#pragma warning disable 1591

		protected override void Dispose(bool disposing)
		{
		// Both branches end by calling the base Dispose with the same flag; the finally ensures
		// the base call still runs when disposing is true.
		if (disposing) {
			try {
		}
		finally {
			base.Dispose(true);
		}
		} else {
			base.Dispose(false);
		}
		}
	}

#pragma warning disable 1591


	/// <summary>
	/// Base wrapper class for a list of PnP3d objects
	/// </summary>
	public abstract class PnP3dCollectionList : DisposableWrapper, IEnumerable
	{
#pragma warning disable 1591

		protected List<DisposableWrapper> m_listPnP3dObjs;

		protected PnP3dCollectionList()
		{
		// If creating the list throws, the finally block disposes this partly built wrapper before
		// the exception leaves the constructor.
		bool completedInitialization = false;
		try {
			m_listPnP3dObjs = new List<Autodesk.AutoCAD.Runtime.DisposableWrapper>();
			completedInitialization = true;
		}
		finally {
			if (!completedInitialization) {
				// Disposal runs only when initialization did not complete; on success the object
				// stays live.
				this.Dispose(true);
			}
		}
		}

#pragma warning disable 1591

		/// <summary>
		/// Nothing native to delete; items in the list are not disposed when the list is.
		/// </summary>
		protected override void DeleteUnmanagedObject() { }
		/// <summary>
		/// Adds object to list
		/// </summary>
		/// <param name="item">Object to add to list</param>
		/// <returns>-1</returns>
		public int Add(DisposableWrapper item)
		{
			m_listPnP3dObjs.Add(item);
			// Always returns -1 whether or not the item was added, so callers cannot use the
			// result as the new index.
			return -1;
		}
		/// <summary>
		/// Removes object from list
		/// </summary>
		/// <param name="item">Object to remove from list</param>
		/// <returns>-1</returns>
		public int Remove(DisposableWrapper item)
		{
			// List.Remove removes only the first matching item and does nothing when the item is
			// absent; the return value is -1 in both cases.
			m_listPnP3dObjs.Remove(item);
			// The -1 result does not report whether anything was removed.
			return -1;
		}
		/// <summary>
		/// This method inserts item into list
		/// </summary>
		/// <param name="index">position inside the list</param>
		/// <param name="item">item to insert</param>
		public void Insert(int index, DisposableWrapper item)
		{
			// An index below 0 or greater than Count throws ArgumentOutOfRangeException; inserting
			// at Count appends.
			m_listPnP3dObjs.Insert(index, item);
		}
		/// <summary>
		/// Removes item from list at index
		/// </summary>
		/// <param name="index">index inside the list</param>
		public void RemoveAt(int index)
		{
			// Throws ArgumentOutOfRangeException when the index is not in 0..Count - 1.
			m_listPnP3dObjs.RemoveAt(index);
		}
		/// <summary>
		/// Removes all items from the list
		/// </summary>
		public void Clear()
		{
			// Only removes the references; the removed wrappers are not disposed.
			m_listPnP3dObjs.Clear();
		}
		/// <summary>
		/// Returns enumerator for the list
		/// </summary>
		/// <returns>Enumerator over the objects in the list</returns>
		public virtual IEnumerator GetEnumerator()
		{
			// The List enumerator is a struct, so it is boxed here; modifying the list during
			// enumeration makes the enumerator throw.
			return m_listPnP3dObjs.GetEnumerator();
		}
		/// <summary>
		/// Returns the number of objects in the list
		/// </summary>
		public int Count
		{
			get
			{
				return m_listPnP3dObjs.Count;
			}
		}

#pragma warning disable 1591

		protected override void Dispose(bool disposing)
		{
		if (disposing) {
			try {
		}
		finally {
			base.Dispose(true);
		}
		} else {
			base.Dispose(false);
		}
		}
	}

#pragma warning disable 1591

	/// <summary>
	/// A <see cref="Port"/> represents the individual ends of a <see cref="Part"/> or <see cref="InlineAsset"/>.
	/// </summary>
	[Wrapper("AcPp3dPort")]
	public class Port : DisposableWrapper
	{
#pragma warning disable 1591

		internal unsafe AcPp3dPort* GetImpObj()
		{
			// Reinterprets the wrapped handle as the native port; a zero handle gives a null
			// pointer, which DeleteUnmanagedObject checks for.
			return (AcPp3dPort*)this.UnmanagedObject.ToPointer();
		}

#pragma warning disable 1591

		protected internal Port(System.IntPtr unmanagedPointer, bool autoDelete)
			: base(unmanagedPointer, autoDelete)
		{
		}

#pragma warning disable 1591

		protected override unsafe void DeleteUnmanagedObject()
		{
			var impObj = GetImpObj();
			// A wrapper built on a zero pointer has nothing to destroy, so both the destructor
			// call and the delete are skipped.
			if (impObj != null)
			{
				PnP3dObjectsMgdUnsafeMethods.acppPnP3dPortDtor(impObj);
				// The native object is torn down in two steps: its destructor runs first, then its
				// storage is released with a size of 8, which must match how the native side
				// allocated it. Skipping the destructor call would leak anything the native port
				// owns.
				NativeMethods.delete(impObj, 8);
			}
		}

	
		/// <summary>
		/// Retrieves the name of this port.
		/// </summary>
		/// 
		public unsafe string Name { get { return new string(PnP3dObjectsMgdUnsafeMethods.acppPnP3dPortGetName(GetImpObj())); } }


		/// <summary>
		/// Gets the Engagement Length of this port
		/// </summary>
		public unsafe double EngagementLength { get { return PnP3dObjectsMgdUnsafeMethods.acppPnP3dPortGetEngagementLength(GetImpObj()); } set { PnP3dObjectsMgdUnsafeMethods.acppPnP3dPortSetEngagementLength(GetImpObj(), value); } }


		/// <summary>
		/// Returns a boolean value indicating if the port is a dynamic or not, when the value is <c>true</c>, The port will be consider as a dynamic  port. 
		/// </summary>
		///<value><c>true</c> if the port is dynamic; otherwise, <c>false</c>.</value>
		public unsafe bool IsDynamic { get { return PnP3dObjectsMgdUnsafeMethods.acppPnP3dPortGetDynamic(GetImpObj()); } set { PnP3dObjectsMgdUnsafeMethods.acppPnP3dPortSetDynamic(GetImpObj(), value); } }

		/// <summary>
		/// Gets the end type of this Port instance.
		/// </summary>
		public unsafe string EndType { get { return new string(PnP3dObjectsMgdUnsafeMethods.acppPnP3dPortGetEndType(GetImpObj())); } }

		/// <summary>
		/// Gets a boolean value that indicates if this Port is null or not.
		/// </summary>
		public unsafe bool IsNull { get { return PnP3dObjectsMgdUnsafeMethods.acppPnP3dPortIsNull(GetImpObj()); } }

		/// <summary>
		/// Sets Port instance to null.
		///</summary>
		public unsafe void SetNull() { PnP3dObjectsMgdUnsafeMethods.acppPnP3dPortSetNull(GetImpObj()); }

		/// <summary>
		/// Returns a boolean value indicating if the port is a symbolic type, when the value is <c>true</c>, The port will be consider as a symbolic port.
		/// </summary>
		/// <remarks>
		/// A symbolic port is one which is not defined by specific port dimensions, but rather by the direction and location of the ports. 
		/// </remarks>
		///<value><c>true</c> if the port is symbolic; otherwise, <c>false</c>.</value>

		public unsafe bool IsSymbolic { get { return PnP3dObjectsMgdUnsafeMethods.acppPnP3dPortGetSymbolic(GetImpObj()); } set { PnP3dObjectsMgdUnsafeMethods.acppPnP3dPortSetSymbolic(GetImpObj(), value); } }

#pragma warning disable 1591

		protected override void Dispose(bool disposing)
		{
		if (disposing) {
			try {
		}
		finally {
			base.Dispose(true);
		}
		} else {
			base.Dispose(false);
		}
		}
	}


	/// <summary>
	/// Provides a generic collection of Port objects.
	/// </summary>    
	public class PortCollection : PnP3dCollection
	{
#pragma warning disable 1591

		protected internal PortCollection(Port[] arrPorts)
		: base(arrPorts)
        {
        }
        /// <summary>
        /// Provides access to Port object at specified index in the collection
        /// </summary>        
        public Port this[int index]
        {
            get
            {
                // Out-of-range indexes return null here instead of throwing, unlike the
                // SubPartCollection and PartSizePropertiesCollection indexers, so callers must
                // check for null.
                if (index < 0)
                    return null;
                if (index >= m_arrPnP3dObjs.Length)
                    return null;

                return (Port)m_arrPnP3dObjs[index];
            }
        }

        /// <summary>
        /// Provides access to Port object that has the name attribute with the specified name.
        /// </summary>        
        public Port this[string name]
        {
            get
            {
                // Linear search in array order; the first port whose name matches wins, so with
                // duplicate names later ports cannot be reached by name.
                int index = 0;
                while (index < m_arrPnP3dObjs.Length)
                {
                    Port port = ((Port)m_arrPnP3dObjs[index]);
                    // Passing false makes the comparison case-sensitive and culture-sensitive, so
                    // "P1" and "p1" are different names.
                    if ((String.Compare(port.Name, name, false) == 0))
                        return port;
                    index++;
                }
                
                // port not found
                return null;
            }
        }

#pragma warning disable 1591

		protected override void Dispose(bool disposing)
		{
		if (disposing) {
			try {
		}
		finally {
			base.Dispose(true);
		}
		} else {
			base.Dispose(false);
		}
		}
	}

#pragma warning disable 1591

	/// <summary>
	/// Together with the ports, the special ports provide geometric information about a part.
	/// SpecialPorts are static(class based)
	/// </summary>
	[Wrapper("AcPp3dSpecPort")]
	public class SpecPort : DisposableWrapper
	{
#pragma warning disable 1591

		internal unsafe AcPp3dSpecPort* GetImpObj()
		{
			return (AcPp3dSpecPort*)this.UnmanagedObject.ToPointer();
		}

#pragma warning disable 1591

		protected internal SpecPort(System.IntPtr unmanagedPointer, bool autoDelete) : base(unmanagedPointer, autoDelete)
		{
		}

#pragma warning disable 1591

		protected override void Dispose(bool disposing)
		{
		if (disposing) {
			try {
		}
		finally {
			base.Dispose(true);
		}
		} else {
			base.Dispose(false);
		}
		}
	}



#pragma warning disable 1591

	/// <summary>
	/// Contains utilities used by all spec table parts
	/// </summary>
	internal class SPUtils
	{
		public SPUtils()
		{
		}
	}


#pragma warning restore 1591
	/// <summary>
	/// Provides functionality for setting and retrieving properties for a <see cref="PartSizeProperties"/> object.
	/// </summary>
	[Wrapper("AcPp3dPartSizeProperties")]
	public class PartSizeProperties : DisposableWrapper
	{
#pragma warning disable 1591

		internal unsafe AcPp3dPartSizeProperties* GetImpObj()
		{
			return (AcPp3dPartSizeProperties*)this.UnmanagedObject.ToPointer();
		}

#pragma warning disable 1591

		protected internal PartSizeProperties(System.IntPtr unmanagedPointer, bool autoDelete)
			: base(unmanagedPointer, autoDelete)
		{
		}

		/// <summary>
		/// Gets the length unit property name.
		/// </summary>
		public static unsafe string LengthUnitPropertyName { get { return new string(PnP3dObjectsMgdUnsafeMethods.acppPnP3dPartSizePropertiesLengthUnitPropertyName()); } }

#pragma warning disable 1591

		protected override void Dispose(bool disposing)
		{
		if (disposing) {
			try {
		}
		finally {
			base.Dispose(true);
		}
		} else {
			base.Dispose(false);
		}
		}
	}



	/// <summary>
	/// List of PartSizeProperties
	///</summary>

	public class PartSizePropertiesCollection : PnP3dCollectionList
	{

		public PartSizePropertiesCollection() : base()
		{

		}
        /// <summary>
        /// Provides access to PartSizeProperty at specified index in the list.
        /// </summary>        
        public PartSizeProperties this[int iIndex]
        {
            get
            {
                // Valid indexes run from 0 to Count - 1; anything else throws
                // IndexOutOfRangeException. For example, with 3 items, index 3 throws.
                if ((iIndex >= 0) && (iIndex < m_listPnP3dObjs.Count))
                    return (PartSizeProperties)m_listPnP3dObjs[iIndex];
                else 
                   throw new IndexOutOfRangeException();
            }
        }

#pragma warning disable 1591

		protected override void Dispose(bool disposing)
		{
		if (disposing) {
			try {
		}
		finally {
			base.Dispose(true);
		}
		} else {
			base.Dispose(false);
		}
		}
	}

#pragma warning disable 1591

#pragma warning restore 1591

#pragma warning disable 1591
    /// <summary>
    /// Base class for the part entities.
    /// </summary>
	[Wrapper("AcPpDb3dPart")]
	public abstract class Part : Entity
	{
#pragma warning disable 1591

		internal unsafe AcPpDb3dPart* GetImpObj()
		{
			return (AcPpDb3dPart*)this.UnmanagedObject.ToPointer();
		}

#pragma warning disable 1591

		protected internal Part(System.IntPtr unmanagedPointer, bool autoDelete) : base(unmanagedPointer, autoDelete)
		{
		}

		protected override void DeleteUnmanagedObject()
		{
			// Native cleanup for parts is left entirely to the Entity base class.
			base.DeleteUnmanagedObject();
		}

#pragma warning disable 1591

		protected override void Dispose(bool disposing)
		{
		if (disposing) {
			try {
		}
		finally {
			base.Dispose(true);
		}
		} else {
			base.Dispose(false);
		}
		}

	}

#pragma warning disable 1591

	/// <summary>
	/// In order to represent different kinds of geometries, SubParts are used. 
	/// SubParts are the direct members of the parts, and are responsible for the visualization. 
	/// </summary>
	/// <seealso cref="Drawable"/>
	[Wrapper("AcPpDb3dSubPart")]
	public abstract class SubPart : Drawable
	{
#pragma warning disable 1591

		internal unsafe AcPpDb3dSubPart* GetImpObj()
		{
			return (AcPpDb3dSubPart*)this.UnmanagedObject.ToPointer();
		}

		/// <summary>
		/// Passing a zero pointer with autoDelete true builds a wrapper with no native object;
		/// being private, this constructor can only be used from inside SubPart.
		/// </summary>
		private SubPart():base(IntPtr.Zero, true)
		{
		}

#pragma warning disable 1591

		protected internal SubPart(System.IntPtr unmanagedPointer, bool autoDelete) : base(unmanagedPointer, autoDelete)
		{
		}

#pragma warning disable 1591

		/// <summary>
		/// Returning 0 sets no drawable attributes of its own.
		/// </summary>
		protected override int SubSetAttributes(DrawableTraits traits)
		{
			return 0;
		}
#pragma warning disable 1591

		/// <summary>
		/// Returning true tells the graphics system that world drawing is complete, so
		/// SubViewportDraw is not requested.
		/// </summary>
		protected override bool SubWorldDraw(WorldDraw wd)
		{
			return true;
		}
#pragma warning disable 1591

		/// <summary>
		/// Intentionally draws nothing per viewport.
		/// </summary>
		protected override void SubViewportDraw(ViewportDraw vd){}
#pragma warning disable 1591

		/// <summary>
		/// Returns no logical flags for viewport drawing.
		/// </summary>
		protected override int SubViewportDrawLogicalFlags(ViewportDraw vd)
		{
			return 0;
		}

#pragma warning disable 1591

		protected override void Dispose(bool disposing)
		{
		if (disposing) {
			try {
		}
		finally {
			base.Dispose(true);
		}
		} else {
			base.Dispose(false);
		}
		}

	}

#pragma warning disable 1591

	/// <summary>
	/// Base wrapper class for SubParts collection
	/// </summary>
	public class SubPartCollection : PnP3dCollection
	{
#pragma warning disable 1591

		protected internal SubPartCollection(SubPart[] arrSubParts)
		: base(arrSubParts)
		{
		}

		/// <summary>
		/// Provides access to SubPart object at specified index in the collection
		/// </summary>        
		public SubPart this[int iIndex]
		{
			get
			{
				// Unlike PortCollection, an index outside 0..Length - 1 throws instead of
				// returning null.
				if ((iIndex >= 0) && (iIndex < m_arrPnP3dObjs.Length))
					return (SubPart)m_arrPnP3dObjs[iIndex];
				else throw new IndexOutOfRangeException();
			}
		}

#pragma warning disable 1591

		protected override void Dispose(bool disposing)
		{
		if (disposing) {
			try {
		}
		finally {
			base.Dispose(true);
		}
		} else {
			base.Dispose(false);
		}
		}
	}



	/// <summary>
	/// Represents the end cap of a Pipeline; for all the other objects it represents a hole in the middle of a pipe.
	/// It is an actual object used to make a connection when a pipe branches off from another pipe or terminates.
	/// </summary>
	[Wrapper("AcPpDb3dConnector")]
	public class Connector : Part
	{
#pragma warning disable 1591

		internal unsafe AcPpDb3dConnector* GetImpObj()
		{
			return (AcPpDb3dConnector*)this.UnmanagedObject.ToPointer();
		}

#pragma warning disable 1591

		protected internal Connector(System.IntPtr unmanagedPointer, bool autoDelete)
			: base(unmanagedPointer, autoDelete)
		{
		}
#pragma warning disable 1591

		protected override void Dispose(bool disposing)
		{
		if (disposing) {
			try {
		}
		finally {
			base.Dispose(true);
		}
		} else {
			base.Dispose(false);
		}
		}
	}

#pragma warning disable 1591

	/// <summary>
	/// Represents a Part that may be lined up with another Part to create certain Pipeline
	///</summary>
	[Wrapper("AcPpDb3dSegment")]
	public abstract class Segment : Part
	{
#pragma warning disable 1591

		internal unsafe AcPpDb3dSegment* GetImpObj()
		{
			return (AcPpDb3dSegment*)this.UnmanagedObject.ToPointer();
		}
#pragma warning disable 1591

		protected internal Segment(System.IntPtr unmanagedPointer, bool autoDelete)
			: base(unmanagedPointer, autoDelete)
		{
		}

#pragma warning disable 1591

		protected override void Dispose(bool disposing)
		{
		if (disposing) {
			try {
		}
		finally {
			base.Dispose(true);
		}
		} else {
			base.Dispose(false);
		}
		}
	}


#pragma warning disable 1591
	/// <summary>
	/// Pipe is the segment that has a specified diameter
	/// </summary>
	[Wrapper("AcPpDb3dPipe")]
	public class Pipe : Segment
	{
#pragma warning disable 1591

		internal unsafe AcPpDb3dPipe* GetImpObj()
		{
			return (AcPpDb3dPipe*)this.UnmanagedObject.ToPointer();
		}

#pragma warning disable 1591

		protected internal Pipe(System.IntPtr unmanagedPointer, bool autoDelete)
			: base(unmanagedPointer, autoDelete)
		{
		}

#pragma warning disable 1591

		protected override void Dispose(bool disposing)
		{
		if (disposing) {
			try {
		}
		finally {
			base.Dispose(true);
		}
		} else {
			base.Dispose(false);
		}
		}
	}
#pragma warning restore 1591

#pragma warning disable 1591
	/// <summary>
	/// An In-line Asset becomes a member of a pipeline by linking into its pathway.
	/// </summary>
	[Wrapper("AcPpDb3dInlineAsset")]	
	public abstract class InlineAsset : Part
	{
#pragma warning disable 1591

		internal unsafe AcPpDb3dInlineAsset* GetImpObj()
		{
			return (AcPpDb3dInlineAsset*)this.UnmanagedObject.ToPointer();
		}

#pragma warning disable 1591

		protected internal InlineAsset(System.IntPtr unmanagedPointer, bool autoDelete)
			: base(unmanagedPointer, autoDelete)
		{
		}
#pragma warning disable 1591

		protected override void Dispose(bool disposing)
		{
		if (disposing) {
			try {
		}
		finally {
			base.Dispose(true);
		}
		} else {
			base.Dispose(false);
		}
		}
	}
#pragma warning restore 1591

#pragma warning disable 1591

	/// <summary>
	/// Special type of InlineAsset that uses pipeline representation.
	///</summary>
	[Wrapper("AcPpDb3dPipeInlineAsset")]
	public class PipeInlineAsset : InlineAsset
	{

#pragma warning disable 1591

		internal unsafe AcPpDb3dPipeInlineAsset* GetImpObj()
		{
			return (AcPpDb3dPipeInlineAsset*)this.UnmanagedObject.ToPointer();
		}

#pragma warning disable 1591

		protected internal PipeInlineAsset(System.IntPtr unmanagedPointer, bool autoDelete)
			: base(unmanagedPointer, autoDelete)
		{
		}

#pragma warning disable 1591

		protected override void Dispose(bool disposing)
		{
		if (disposing) {
			try {
		}
		finally {
			base.Dispose(true);
		}
		} else {
			base.Dispose(false);
		}
		}
	}
#pragma warning restore 1591

#pragma warning disable 1591

	/// <summary>
	/// Drawings for the Isometeric part of the construction drawings
	///</summary>
	[Wrapper("AcPpDb3dIsoSymbol")]
	public abstract class IsoSymbol : Part
	{
#pragma warning disable 1591

		internal unsafe AcPpDb3dIsoSymbol* GetImpObj()
		{
			return (AcPpDb3dIsoSymbol*)this.UnmanagedObject.ToPointer();
		}

#pragma warning disable 1591

		protected internal IsoSymbol(System.IntPtr unmanagedPointer, bool autoDelete)
			: base(unmanagedPointer, autoDelete)
		{
		}

#pragma warning disable 1591

		/// <summary>
		/// Member order fixes the underlying values, starting with NoEnclosure = 0; reordering
		/// would change the meaning of stored numbers.
		/// </summary>
		public enum MessageEnclosure
		{
			NoEnclosure,
			DiamondEndedBox,
			RoundEndedBox,
			RectangularBox,
			Circular,
			Triangular,
			DiamondShaped,
			DoubleCircle,
			Ellipse,
			BIPIdentifier,
		}

#pragma warning disable 1591

		protected override void Dispose(bool disposing)
		{
		if (disposing) {
			try {
		}
		finally {
			base.Dispose(true);
		}
		} else {
			base.Dispose(false);
		}
		}
	}

#pragma warning disable 1591

	/// <summary>
	/// Wrapper class for arrow symbol
	/// </summary>
	[Wrapper("AcPpDb3dIsoArrowSymbol")]
	public class IsoArrowSymbol : IsoSymbol
	{
#pragma warning disable 1591

		internal unsafe AcPpDb3dIsoArrowSymbol* GetImpObj()
		{
			return (AcPpDb3dIsoArrowSymbol*)this.UnmanagedObject.ToPointer();
		}

#pragma warning disable 1591

		protected internal IsoArrowSymbol(System.IntPtr unmanagedPointer, bool autoDelete)
			: base(unmanagedPointer, autoDelete)
		{
		}

		/// <summary>
		/// Length of arrow symbol. Write only
		///</summary>
		///<value><c>double</c>.</value>
		public unsafe double Length { set { PnP3dObjectsMgdUnsafeMethods.acppPnP3dIsoArrowSymbolLength(GetImpObj(), value); } }


		/// <summary>
		/// Method that reverses the direction arrow is pointing
		/// </summary>
		public unsafe void ReverseDirection() { PnP3dObjectsMgdUnsafeMethods.acppPnP3dIsoArrowSymbolReverseDirection(GetImpObj()); }

#pragma warning disable 1591

		protected override void Dispose(bool disposing)
		{
		if (disposing) {
			try {
		}
		finally {
			base.Dispose(true);
		}
		} else {
			base.Dispose(false);
		}
		}
	}


	/// <summary>
	/// Wrapper class for sphere symbol
	/// </summary>
	[Wrapper("AcPpDb3dIsoSphereSymbol")]
	public class IsoSphereSymbol : IsoSymbol
	{
#pragma warning disable 1591

		internal unsafe AcPpDb3dIsoSphereSymbol* GetImpObj()
		{
			return (AcPpDb3dIsoSphereSymbol*)this.UnmanagedObject.ToPointer();
		}

#pragma warning disable 1591

		protected internal IsoSphereSymbol(System.IntPtr unmanagedPointer, bool autoDelete)
			: base(unmanagedPointer, autoDelete)
		{
		}

		/// <summary>
		/// Radius of sphere symbol
		///</summary>
		///<value><c>double</c>.</value>
		public unsafe double Radius { set { PnP3dObjectsMgdUnsafeMethods.acppPnP3dIsoSphereSymbolRadius(GetImpObj(), value); } }
#pragma warning disable 1591

		protected override void Dispose(bool disposing)
		{
		if (disposing) {
			try {
		}
		finally {
			base.Dispose(true);
		}
		} else {
			base.Dispose(false);
		}
		}
	}


	/// <summary>
	/// Wrapper class for start point symbol
	/// </summary>
	[Wrapper("AcPpDb3dIsoStartPointSymbol")]
	public class IsoStartPointSymbol : IsoSymbol
	{
#pragma warning disable 1591

		internal unsafe AcPpDb3dIsoStartPointSymbol* GetImpObj()
		{
			return (AcPpDb3dIsoStartPointSymbol*)this.UnmanagedObject.ToPointer();
		}

#pragma warning disable 1591

		protected internal IsoStartPointSymbol(System.IntPtr unmanagedPointer, bool autoDelete)
			: base(unmanagedPointer, autoDelete)
		{
		}

		/// <summary>
		/// Radius of start point symbol
		///</summary>
		///<value><c>double</c>.</value>
		public unsafe double Radius { set { PnP3dObjectsMgdUnsafeMethods.acppPnP3dIsoStartPointSymbolRadius(GetImpObj(), value); } }
#pragma warning disable 1591

		protected override void Dispose(bool disposing)
		{
		if (disposing) {
			try {
		}
		finally {
			base.Dispose(true);
		}
		} else {
			base.Dispose(false);
		}
		}
	}


#pragma warning disable 1591

	/// <summary>
	/// Wrapper class for reference dimension
	/// </summary>
	[Wrapper("AcPpDb3dIsoRefDim")]
	public class IsoRefDim : IsoSymbol
	{
#pragma warning disable 1591

		internal unsafe AcPpDb3dIsoRefDim* GetImpObj()
		{
			return (AcPpDb3dIsoRefDim*)this.UnmanagedObject.ToPointer();
		}

#pragma warning disable 1591

		protected internal IsoRefDim(System.IntPtr unmanagedPointer, bool autoDelete)
			: base(unmanagedPointer, autoDelete)
		{
		}

#pragma warning disable 1591

		/// <summary>
		/// Values run from Default = 0 upward in declaration order; keep the order stable.
		/// </summary>
		public enum RefCenterline
		{
			Default,
			DashedExisting,
			Centerline,
			Phantom,
			HiddenDotted,
			ShortCenterline,
		}

#pragma warning disable 1591

		/// <summary>
		/// Declaration order sets the numeric values, with Building = 0.
		/// </summary>
		public enum RefCategory
		{
			Building,
			EquipmentItem,
			FloorLevel,
			GridLine,
			HorizontalSteel,
			VerticalSteel,
			Pipeline,
			Wall,
			Misc,
		}

#pragma warning disable 1591

		/// <summary>
		/// Declaration order sets the numeric values, with North = 0.
		/// </summary>
		public enum RefOrientation
		{
			North,
			South,
			East,
			West,
			Up,
			Down,
			Angled,
		}
		/// <summary>
		/// Port name
		///</summary>
		///<value><c>string</c>.</value>
		public unsafe String PortName { get { return new string(PnP3dObjectsMgdUnsafeMethods.acppPnP3dIsoRefDimGetSourcePortName(GetImpObj())); } }
		/// <summary>
		/// Reference port name
		///</summary>
		///<value><c>string</c>.</value>
		public unsafe String ReferencePortName { get { return new string(PnP3dObjectsMgdUnsafeMethods.acppPnP3dIsoRefDimGetTargetPortName(GetImpObj())); } }

#pragma warning disable 1591

		protected override void Dispose(bool disposing)
		{
		if (disposing) {
			try {
		}
		finally {
			base.Dispose(true);
		}
		} else {
			base.Dispose(false);
		}
		}
	}
#pragma warning restore 1591

#pragma warning disable 1591

	/// <summary>
	/// Represents a subpart using graph geometry, with optional text
	///</summary>
	///<remarks>
	/// <para>A good example of a Block SubPart is a BoltSet.</para>
	///</remarks>
	[Wrapper("AcPpDb3dBoltSetSubPart")]
	public class BoltSetSubPart : SubPart
	{
#pragma warning disable 1591

		internal unsafe AcPpDb3dBoltSetSubPart* GetImpObj()
		{
			return (AcPpDb3dBoltSetSubPart*)this.UnmanagedObject.ToPointer();
		}

#pragma warning disable 1591

		protected internal BoltSetSubPart(System.IntPtr unmanagedPointer, bool autoDelete)
			: base(unmanagedPointer, autoDelete)
		{
		}
		/// <summary>
		/// Length of a BoltSetSubPart
		///</summary>
		///<value><c>double</c>.</value>
		public unsafe double Length { get { return PnP3dObjectsMgdUnsafeMethods.acppPnP3dBoldSetSubPartGetLength(GetImpObj()); } set { PnP3dObjectsMgdUnsafeMethods.acppPnP3dBoldSetSubPartSetLength(GetImpObj(), value); } }
		/// <summary>
		/// Gets or sets an offset of a BoltSetSubPart
		///</summary>
		///<value><c>double</c>.</value>
		public unsafe double Offset { get { return PnP3dObjectsMgdUnsafeMethods.acppPnP3dBoldSetSubPartGetOffset(GetImpObj()); } set { PnP3dObjectsMgdUnsafeMethods.acppPnP3dBoldSetSubPartSetOffset(GetImpObj(), value); } }

#pragma warning disable 1591

		protected override void Dispose(bool disposing)
		{
		if (disposing) {
			try {
		}
		finally {
			base.Dispose(true);
		}
		} else {
			base.Dispose(false);
		}
		}
	}
#pragma warning restore 1591

#pragma warning disable 1591

	/// <summary>
	/// Represents an asymmetric subpart that is rotated accodring to the symbols at each end and the subparts parent part.
	///</summary>
	///<remarks>
	/// <para>A JointMarkerSubPart is a finite line drawn between two points. 
	/// The line can possess symbols at each end and potentially a text string in the middle of the line. 
	/// This line and its symbols are rotated to match the plane of the part in which they exist using 3D transformations.</para>
	/// <para>A good example of a JointMarkerSubPart is a CFW (Field Weld) subpart.</para>
	///</remarks>
	[Wrapper("AcPpDb3dJointMarkerSubPart")]
	public class JointMarkerSubPart : SubPart
	{
#pragma warning disable 1591

		internal unsafe AcPpDb3dJointMarkerSubPart* GetImpObj()
		{
			return (AcPpDb3dJointMarkerSubPart*)this.UnmanagedObject.ToPointer();
		}

#pragma warning disable 1591

		protected internal JointMarkerSubPart(System.IntPtr unmanagedPointer, bool autoDelete)
			: base(unmanagedPointer, autoDelete)
		{
		}

#pragma warning disable 1591

		protected override void Dispose(bool disposing)
		{
		if (disposing) {
			try {
		}
		finally {
			base.Dispose(true);
		}
		} else {
			base.Dispose(false);
		}
		}
	}
#pragma warning restore 1591

#pragma warning disable 1591

	/// <summary>
	/// Represents a JointMarkerSubPart relating to a joint method weld.
	///</summary>
	///<remarks>
	/// WeldSubPart also stores the weld width.
	///</remarks>
	[Wrapper("AcPpDb3dWeldSubPart")]
	public class WeldSubPart : JointMarkerSubPart
	{
#pragma warning disable 1591

		internal unsafe AcPpDb3dWeldSubPart* GetImpObj()
		{
			return (AcPpDb3dWeldSubPart*)this.UnmanagedObject.ToPointer();
		}

#pragma warning disable 1591

		protected internal WeldSubPart(System.IntPtr unmanagedPointer, bool autoDelete)
			: base(unmanagedPointer, autoDelete)
		{
		}
		/// <summary>
		/// Gets or sets the weld width
		///</summary>
		///<value><c>double</c>.</value>
		public unsafe double Width { get { return PnP3dObjectsMgdUnsafeMethods.acppPnP3dWeldSubPartGetWidth(GetImpObj()); } set { PnP3dObjectsMgdUnsafeMethods.acppPnP3dWeldSubPartSetWidth(GetImpObj(), value); } }

#pragma warning disable 1591

		protected override void Dispose(bool disposing)
		{
		if (disposing) {
			try {
		}
		finally {
			base.Dispose(true);
		}
		} else {
			base.Dispose(false);
		}
		}
	}
#pragma warning restore 1591

#pragma warning disable 1591

	/// <summary>
	/// Represents an independant subpart whose position is indicated by its parent part's start position.
	/// </summary>
	[Wrapper("AcPpDb3dSupport")]
	public class Support:Part
	{
#pragma warning disable 1591

		internal unsafe AcPpDb3dSupport* GetImpObj()
		{
			return (AcPpDb3dSupport*)this.UnmanagedObject.ToPointer();
		}

#pragma warning disable 1591

		protected internal Support(System.IntPtr unmanagedPointer, bool autoDelete)
			: base(unmanagedPointer, autoDelete)
		{
		}
#pragma warning disable 1591

		protected override void Dispose(bool disposing)
		{
		if (disposing) {
			try {
		}
		finally {
			base.Dispose(true);
		}
		} else {
			base.Dispose(false);
		}
		}
	}
#pragma warning restore 1591
}

#pragma warning restore 1591
