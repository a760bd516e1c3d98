// Writes a thumbnail PNG of a picture file through TDImageThumbnail:
//     example <picture> <out.png> [width height]
// The thumbnail fits the picture into width x height (160 x 120 when not given), keeping its shape.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using ZendeLor;

static class Program
{
    static int Main(string[] Args)
    {
        if (Args.Length != 2 && Args.Length != 4)
        {
            Console.Error.WriteLine("usage: example <picture> <out.png> [width height]");
            return 2;
        }
        int BoxWidth = Args.Length == 4 ? int.Parse(Args[2]) : 160;
        int BoxHeight = Args.Length == 4 ? int.Parse(Args[3]) : 120;
        using (var Thumbnail = new TDImageThumbnail())
        {
            if (!Thumbnail.OpenSource(Args[0]))
            {
                Console.Error.WriteLine("not a picture: " + Args[0]);
                return 1;
            }
            double Scale = Math.Min((double)BoxWidth / Thumbnail.Width, (double)BoxHeight / Thumbnail.Height);
            int Width = Math.Max(1, (int)Math.Round(Thumbnail.Width * Scale));
            int Height = Math.Max(1, (int)Math.Round(Thumbnail.Height * Scale));

            // The library draws into a caller's 32-bit ARGB buffer, here cleared to transparent.
            IntPtr Memory = Marshal.AllocHGlobal(Width * Height * 4);
            Marshal.Copy(new byte[Width * Height * 4], 0, Memory, Width * Height * 4);
            Thumbnail.MakeImage(Memory, Width, Height, new Rectangle(0, 0, Width, Height));
            using (var View = new Bitmap(Width, Height, Width * 4, PixelFormat.Format32bppArgb, Memory))
            using (var Copy = new Bitmap(View))
            {
                Copy.Save(Args[1], ImageFormat.Png);
            }
            Marshal.FreeHGlobal(Memory);
            Console.WriteLine("{0}: {1} {2} x {3} -> {4}: {5} x {6}", Args[0], Thumbnail.FileType, Thumbnail.Width, Thumbnail.Height, Args[1], Width, Height);
        }
        return 0;
    }
}
