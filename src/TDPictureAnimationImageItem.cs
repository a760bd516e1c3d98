/*
 * Pairs a TDPictureAnimationImage with its own TDAnimateMemory. Release frees only that memory's
 * pMem buffer and clears both references. The shared image is left for its own Release.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace ZendeLor
{
	internal class TDPictureAnimationImageItem : IDisposable
	{
		public TDPictureAnimationImage ImageItem;

		public TDAnimateMemory Memory;

		public TDPictureAnimationImageItem(TDPictureAnimationImage ImageItem, TDAnimateMemory Memory)
		{
			this.ImageItem = ImageItem;
			this.Memory = Memory;
		}

		public void Release()
		{
			unsafe
			{
				TDAnimateMemory memory = Memory;
				if (memory != null)
				{
					if (memory.pMem != null)
					{
						CRuntime.free(memory.pMem);
						memory.pMem = null;
						// MyFrames is reset to 0 only when a buffer was freed, so a frame count
						// never stays attached to a null pointer.
						memory.MyFrames = 0;
					}
				}
				Memory = null;
			}
			ImageItem = null;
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
