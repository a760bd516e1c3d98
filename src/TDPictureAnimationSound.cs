/*
 * Holds a TDSoundMemory and a Duration value. Release or Dispose frees the memory's pMem buffer
 * through CRuntime.free.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace ZendeLor
{
	internal class TDPictureAnimationSound : IDisposable
	{
		public TDSoundMemory Memory;

		public long Duration;

		public TDPictureAnimationSound(TDSoundMemory Memory, long Duration)
		{
			this.Memory = Memory;
			this.Duration = Duration;
		}

		public void Release()
		{
			unsafe
			{
				TDSoundMemory memory = Memory;
				if (memory != null)
				{
					if (memory.pMem != null)
					{
						CRuntime.free(memory.pMem);
						memory.pMem = null;
						// Clearing pMem and zeroing MyByteSize together makes a repeated Release
						// do nothing, and the size stays consistent with the empty pointer.
						memory.MyByteSize = 0;
					}
				}
				Memory = null;
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			Release();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
