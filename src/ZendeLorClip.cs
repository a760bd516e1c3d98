using System;
using System.Drawing;

namespace ZendeLor
{
	/// <summary>
	/// A 32-bit drawing surface with a clip rectangle: only pixels with MyXb ≤ x < MyXe and
	/// MyYb ≤ y < MyYe are written. The surface is the image's buffer, not a copy.
	/// </summary>
	public unsafe class ZendeLorClip
	{
		internal uint* pMem;
		internal int MyMemWidth;
		internal int MyXb;
		internal int MyYb;
		internal int MyXe;
		internal int MyYe;

		/// <param name="Image">The surface drawn into.</param>
		/// <param name="Clip">The clip rectangle, clamped to the image.</param>
		public ZendeLorClip(ZendeLorImage Image, Rectangle Clip)
		{
			Clip.Intersect(new Rectangle(0, 0, Image.MyWidth, Image.MyHeight));
			this.pMem = Image.pMem;
			this.MyMemWidth = Image.MyMemWidth;
			this.MyXb = Clip.Left;
			this.MyYb = Clip.Top;
			this.MyXe = Clip.Right;
			this.MyYe = Clip.Bottom;
		}
	}
}
