using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// Writes small GIFs for the tests: a 4-colour global palette (black, red, green, blue) and a
/// NETSCAPE2.0 loop count.
/// </summary>
static class GifFile
{
    internal const uint R = 0xFFFF0000, G = 0xFF00FF00, B = 0xFF0000FF, Back = 0xFF808080;

    /// <summary>
    /// 3 x 1: frame 0 R G B (keep); frame 1 B and a transparent pixel at 0-1 (previous); frame 2
    /// R at 1 (background); frame 3 G at 2 (none). Delays 0.1, 0.2, 0.3 and 0.4 s; loop count 2.
    /// </summary>
    internal static readonly byte[] Disposals = Make(3, 1, 2,
        new[] { 0, 0, 3, 1, 10, 1, -1, 1, 2, 3 },
        new[] { 0, 0, 2, 1, 20, 3, 0, 3, 0 },
        new[] { 1, 0, 1, 1, 30, 2, -1, 1 },
        new[] { 2, 0, 1, 1, 40, 0, -1, 2 });

    /// <summary>
    /// What each frame of Disposals shows over the back color Back.
    /// </summary>
    internal static readonly uint[][] Shown = { new[] { R, G, B }, new[] { B, G, B }, new[] { R, R, B }, new[] { R, Back, G } };

    /// <summary>
    /// The 3 x 1 pixels a player's MakeFrameImage draws of a 3 x 1 animation.
    /// </summary>
    internal static uint[] Draw(Func<IntPtr, int, int, RectangleF, RectangleF, bool> MakeFrameImage)
    {
        var rect = new RectangleF(0, 0, 3, 1);
        return Draw(3, 1, m => MakeFrameImage(m, 3, 1, rect, rect));
    }

    /// <summary>
    /// The pixels a MakeFrameImage call draws into a Width x Height buffer.
    /// </summary>
    internal static uint[] Draw(int Width, int Height, Func<IntPtr, bool> MakeFrameImage)
    {
        uint[] pixels = new uint[Width * Height];
        GCHandle pin = GCHandle.Alloc(pixels, GCHandleType.Pinned);
        bool drawn = MakeFrameImage(pin.AddrOfPinnedObject());
        pin.Free();
        return drawn ? pixels : null;
    }

    /// <summary>
    /// Each frame: left, top, width, height, delay (1/100 s), disposal, transparent index (-1 for
    /// none), then its colour indices.
    /// </summary>
    internal static byte[] Make(int Width, int Height, int Loops, params int[][] Frames)
    {
        var o = new List<byte>(Encoding.ASCII.GetBytes("GIF89a"));
        o.AddRange(new byte[] { (byte)Width, 0, (byte)Height, 0, 0xF1, 0, 0, 0, 0, 0, 255, 0, 0, 0, 255, 0, 0, 0, 255 });
        o.AddRange(new byte[] { 0x21, 0xFF, 11 });
        o.AddRange(Encoding.ASCII.GetBytes("NETSCAPE2.0"));
        o.AddRange(new byte[] { 3, 1, (byte)Loops, 0, 0 });
        foreach (int[] f in Frames)
        {
            o.AddRange(new byte[] { 0x21, 0xF9, 4, (byte)(f[5] << 2 | (f[6] >= 0 ? 1 : 0)), (byte)f[4], 0, (byte)(f[6] & 3), 0,
                0x2C, (byte)f[0], 0, (byte)f[1], 0, (byte)f[2], 0, (byte)f[3], 0, 0, 2 });
            // LZW with a clear code before every index, so every code stays 3 bits.
            var data = new List<byte>();
            int bits = 0, count = 0;
            for (int i = 7; i <= f.Length; i++)
            {
                int pair = i < f.Length ? 4 | f[i] << 3 : 5;
                bits |= pair << count;
                for (count += i < f.Length ? 6 : 3; count >= 8; count -= 8, bits >>= 8) data.Add((byte)bits);
            }
            data.Add((byte)bits);
            o.Add((byte)data.Count);
            o.AddRange(data);
            o.Add(0);
        }
        o.Add(0x3B);
        return o.ToArray();
    }
}
