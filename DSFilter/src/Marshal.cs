using System;
using System.Runtime.InteropServices;
using InteropMarshal = System.Runtime.InteropServices.Marshal;

namespace DSFilter
{
	/// <summary>
	/// The Marshal calls of this assembly (found before System.Runtime.InteropServices.Marshal inside namespace DSFilter).
	/// ReleaseComObject releases COM objects only: where the DirectShow filters are managed objects (the stand-in host
	/// on Linux/Mono) there is no COM reference to release, and the framework would throw ArgumentException.
	/// Everything else is handed on unchanged.
	/// </summary>
	internal static class Marshal
	{
		public static int ReleaseComObject(object o)
		{
			return InteropMarshal.IsComObject(o) ? InteropMarshal.ReleaseComObject(o) : 0;
		}

		public static object GetObjectForIUnknown(IntPtr pUnk) => InteropMarshal.GetObjectForIUnknown(pUnk);

		public static object PtrToStructure(IntPtr ptr, Type structureType) => InteropMarshal.PtrToStructure(ptr, structureType);

		public static void ThrowExceptionForHR(int errorCode) => InteropMarshal.ThrowExceptionForHR(errorCode);

		public static IntPtr AllocCoTaskMem(int cb) => InteropMarshal.AllocCoTaskMem(cb);

		public static void FreeCoTaskMem(IntPtr ptr) => InteropMarshal.FreeCoTaskMem(ptr);

		public static IntPtr AllocHGlobal(int cb) => InteropMarshal.AllocHGlobal(cb);

		public static void FreeHGlobal(IntPtr hglobal) => InteropMarshal.FreeHGlobal(hglobal);

		public static void Copy(IntPtr source, byte[] destination, int startIndex, int length) =>
			InteropMarshal.Copy(source, destination, startIndex, length);

		public static void Copy(byte[] source, int startIndex, IntPtr destination, int length) =>
			InteropMarshal.Copy(source, startIndex, destination, length);
	}
}
