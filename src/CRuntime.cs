using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ZendeLor
{
    /// <summary>
    /// The C runtime's and Win32's module functions that the library calls, handed on to .NET.
    /// </summary>
    internal static unsafe class CRuntime
    {
        /// <summary>
        /// Allocates Size bytes of native memory; returns null when the memory can't be had.
        /// </summary>
        internal static void* malloc(uint Size)
        {
            try
            {
                return Marshal.AllocHGlobal(new IntPtr((long)Size)).ToPointer();
            }
            catch (OutOfMemoryException)
            {
                return null;
            }
        }

        internal static void free(void* Memory)
        {
            if (Memory != null)
            {
                Marshal.FreeHGlobal(new IntPtr(Memory));
            }
        }

        /// <summary>
        /// Milliseconds since an arbitrary start, for measuring elapsed time.
        /// </summary>
        internal static ulong GetTickCount64()
        {
            return (ulong)(Stopwatch.GetTimestamp() * 1000 / Stopwatch.Frequency);
        }

        /// <summary>
        /// Wraps a .NET object (such as an open FileStream) as a handle that CloseHandle closes.
        /// </summary>
        internal static void* CreateHandle(IDisposable Target)
        {
            return GCHandle.ToIntPtr(GCHandle.Alloc(Target)).ToPointer();
        }

        internal static bool CloseHandle(void* Handle)
        {
            if (Handle == null)
            {
                return false;
            }
            GCHandle h = GCHandle.FromIntPtr(new IntPtr(Handle));
            (h.Target as IDisposable)?.Dispose();
            h.Free();
            return true;
        }
    }
}
