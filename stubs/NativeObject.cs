// Stand-in support: the native interface pointers of WIC, Direct2D and Media Foundation
// (IWICBitmapDecoder*, ID2D1Bitmap*, IMFSourceReader*, ...) are small unmanaged structs that hold
// a GCHandle to the stand-in's managed object. This class allocates, reads and frees them.
using System;
using System.Runtime.InteropServices;

namespace ZendeLor
{
    internal static unsafe class NativeObject
    {
        /// <summary>
        /// Allocates the struct for a native pointer and points it at Target.
        /// </summary>
        internal static T* Create<T>(object Target) where T : unmanaged
        {
            IntPtr* p = (IntPtr*)CRuntime.malloc((uint)IntPtr.Size);
            *p = GCHandle.ToIntPtr(GCHandle.Alloc(Target));
            return (T*)p;
        }

        /// <summary>
        /// The managed object behind a native pointer.
        /// </summary>
        internal static T Get<T>(void* Pointer) where T : class
        {
            return (T)GCHandle.FromIntPtr(*(IntPtr*)Pointer).Target;
        }

        /// <summary>
        /// Frees the handle and the struct (disposing the object when it is disposable); returns
        /// the reference count left, 0.
        /// </summary>
        internal static uint Release(void* Pointer)
        {
            GCHandle Handle = GCHandle.FromIntPtr(*(IntPtr*)Pointer);
            (Handle.Target as IDisposable)?.Dispose();
            Handle.Free();
            CRuntime.free(Pointer);
            return 0;
        }
    }
}
