/*
 * Wraps a native buffer of one uint per pixel, allocated with CRuntime.malloc, plus its width,
 * height and a mode byte; callers free the buffer with Release.
 */
using System;
using System.Drawing;

namespace ZendeLor
{
	public unsafe class ZendeLorImage
	{
		internal long MyByteSize;
		internal int MyMemWidth;
		internal uint* pMem;

		internal byte MyMode;
		internal int MyWidth;
		internal int MyHeight;

		public bool HasMemory
		{
			get
			{
				return pMem != (uint*)0;
			}
		}

		public IntPtr Memory
		{
			get
			{
				return new IntPtr(this.pMem);
			}
		}

		public int MemoryWidth
		{
			get
			{
				return this.MyMemWidth;
			}
		}

		public byte Mode
		{
			get
			{
				return MyMode;
			}
		}

		public int Width
		{
			get
			{
				return MyWidth;
			}
		}

		public int Height
		{
			get
			{
				return MyHeight;
			}
		}

		public Size Size
		{
			get
			{
				return new Size(MyWidth, MyHeight);
			}
		}

		public ZendeLorImage(byte Mode, int Width, int Height)
		{
			// Four bytes per pixel, so 10 by 20 pixels gives 800 bytes.
			uint size = (uint)(Width * Height * 4);
			void* m = CRuntime.malloc(size);
			// If allocation fails, every field keeps its default, so HasMemory is false and the
			// size is zero.
			if (m != null)
			{
				this.pMem = (uint*)m;
				this.MyMode = Mode;
				this.MyByteSize = size;
				this.MyMemWidth = Width;
				this.MyWidth = Width;
				this.MyHeight = Height;
			}
		}

		public ZendeLorImage()
		{
		}

		public void Release()
		{
			uint* ptr = this.pMem;
			if (ptr != null)
			{
				CRuntime.free(ptr);
				// Clearing the pointer makes a second Release do nothing.
				this.pMem = (uint*)0;
			}
		}
	}

}
