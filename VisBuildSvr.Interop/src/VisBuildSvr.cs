/*
 * Declares two creatable classes imported from the VisBuildSvr.olb type library, each implementing
 * ILogger plus its own logger interface. The methods have no managed body, so the runtime forwards
 * each call to the underlying COM object.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
[assembly: ImportedFromTypeLib("VisBuildSvr.olb")]
[assembly: Guid("FED4C3DB-781D-4F38-88EF-9CD73E020E13")]
namespace VisBuildSvr.Interop
{
	[Guid("45FD5CC9-AD4D-4F06-BCB0-461B599DB372")]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	[ComImport]
	[ClassInterface(ClassInterfaceType.None)]
	public class TextLoggerClass : ILogger, TextLogger
	{
		/// <summary>
		/// Builder and Application cross as COM interface pointers, marked input-only.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void Initialize([In][MarshalAs(UnmanagedType.Interface)] Builder Builder, [In][MarshalAs(UnmanagedType.Interface)] Application appobj);

		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void Dispose();
	}

	[Guid("771CAD08-1718-4C09-B88E-4BAE101C2758")]
	[ComImport]
	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	public class XMLLoggerClass : ILogger, XMLLogger
	{
		/// <summary>
		/// Has the same signature as TextLoggerClass.Initialize, and both classes implement
		/// ILogger, so callers can hold either one through that interface.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void Initialize([In][MarshalAs(UnmanagedType.Interface)] Builder Builder, [In][MarshalAs(UnmanagedType.Interface)] Application appobj);

		[MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern void Dispose();
	}
}
