// Stand-in for Direct2D, a renderer: no drawing device here. Its types are unmanaged structs
// over managed objects (see NativeObject.cs), with only the members the library calls.
using System;
using System.Runtime.InteropServices;

namespace ZendeLor
{
    /// <summary>
    /// A Direct2D bitmap: a 32-bit pixel buffer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct ID2D1Bitmap
    {
        private IntPtr Handle;

        public uint Release()
        {
            fixed (ID2D1Bitmap* p = &this)
            {
                return NativeObject.Release(p);
            }
        }
    }
}
