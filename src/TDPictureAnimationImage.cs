/*
 * Holds a ZendeLorImage with an item width and item count. Release or Dispose passes the image's
 * pMem buffer to CRuntime.free and then drops the image reference.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace ZendeLor
{
	internal class TDPictureAnimationImage : IDisposable
	{
		public ZendeLorImage Image;

		public int ItemWidth;

		public int ItemCount;

		public TDPictureAnimationImage(ZendeLorImage Image, int ItemWidth, int ItemCount)
		{
			this.Image = Image;
			this.ItemWidth = ItemWidth;
			this.ItemCount = ItemCount;
		}

		public void Release()
		{
			unsafe
			{
				ZendeLorImage image = Image;
				if (image != null)
				{
					// Setting pMem to null after the free makes a repeated Release skip the free.
					if (image.pMem != null)
					{
						CRuntime.free(image.pMem);
						image.pMem = null;
					}
				}
				Image = null;
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// The disposing flag is not checked, so both disposal paths run Release.
			Release();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
