/*
 * Builds pictures, documents, icon, cursor, animated-cursor and executable files in memory, then
 * checks that the thumbnail and icon readers open each one from a file path, from a raw pointer
 * with a size, and from a memory object, and draw it into a 40 x 30 unmanaged 32-bit buffer. Draws
 * start from a buffer filled with another colour, so a pixel near the expected colour shows that
 * drawing reached it. The builders write the binary layouts field by field with BinaryWriter, so
 * the order and width of each write is the file format itself. Buffers from Buffer and files from
 * Temp belong to the caller, which frees and deletes them.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;
using ZendeLor;

public class PictureTests
{
    // A 32-bit caller buffer of W x H, filled with Fill, and the pixel at (x, y).
    const int W = 40, H = 30;
    /// <summary>
    /// Allocates W * H * 4 bytes with AllocHGlobal and writes Fill into each 32-bit slot. Rows are
    /// packed with no padding, so pixel (x, y) sits at byte (y * W + x) * 4; for (20, 15) that is
    /// 2480. The caller must release the buffer with FreeHGlobal.
    /// </summary>
    static IntPtr Buffer(uint Fill)
    {
        IntPtr p = Marshal.AllocHGlobal(W * H * 4);
        for (int i = 0; i < W * H; i++) Marshal.WriteInt32(p, i * 4, (int)Fill);
        return p;
    }
    static uint Pixel(IntPtr p, int x, int y) => (uint)Marshal.ReadInt32(p, (y * W + x) * 4);
    // Each channel of the pixel at (x, y) lies within 32 of Want's.
    static void Near(uint Want, IntPtr p, int x, int y)
    {
        uint Got = Pixel(p, x, y);
        // The loop covers the alpha byte as well as the colour bytes, so a pixel left transparent
        // fails even when its colour matches; the message shows both values in hex.
        for (int i = 0; i < 32; i += 8) Assert.True(Math.Abs((int)(Want >> i & 0xFF) - (int)(Got >> i & 0xFF)) < 32, $"{Got:X8} not near {Want:X8}");
    }

    /// <summary>
    /// Saves through the GDI+ encoder into a MemoryStream, so the bytes form a complete file of
    /// format f.
    /// </summary>
    static byte[] Encode(Bitmap b, ImageFormat f) { var m = new MemoryStream(); b.Save(m, f); return m.ToArray(); }

    static byte[] Png(Color c, bool Alpha)
    {
        var b = new Bitmap(20, 10);
        // Clear paints all 20 x 10 pixels; with Alpha the top-left pixel is made transparent so
        // the PNG carries an alpha channel, which HasAlpha is then expected to report.
        using (var g = Graphics.FromImage(b)) { g.Clear(c); if (Alpha) b.SetPixel(0, 0, Color.Transparent); }
        return Encode(b, ImageFormat.Png);
    }

    // An icon image: BITMAPINFOHEADER, 32-bit pixels of one colour, an empty AND mask.
    static byte[] Dib(int w, uint argb)
    {
        var m = new MemoryStream(); var b = new BinaryWriter(m);
        // Height is 2 * w because an icon DIB counts the colour image and the AND mask together;
        // the 24 zero bytes finish the 40-byte header (compression, image size, resolution and
        // colour counts).
        b.Write(40); b.Write(w); b.Write(w * 2); b.Write((short)1); b.Write((short)32); b.Write(new byte[24]);
        for (int i = 0; i < w * w; i++) b.Write(argb);
        // The AND mask has one bit per pixel with rows padded to 4 bytes, (w + 31) / 32 * 4 bytes
        // a row: for w = 24 that is 4 bytes, 96 in all. It is all zero, so no pixel is masked out.
        b.Write(new byte[(w + 31) / 32 * 4 * w]);
        return m.ToArray();
    }

    // An .ico (Type 1) or .cur (Type 2) file holding the images.
    static byte[] IconFile(short Type, params byte[][] Images)
    {
        var m = new MemoryStream(); var b = new BinaryWriter(m);
        // ICONDIR: reserved zero, Type, image count. The 16-byte directory entries follow, then
        // the images, so the first image starts at 6 + 16 * count, which is 70 for four images.
        b.Write((short)0); b.Write(Type); b.Write((short)Images.Length);
        int At = 6 + 16 * Images.Length;
        foreach (var i in Images)
        {
            // Width and height bytes both come from the width field at offset 4 of the image's
            // BITMAPINFOHEADER; the int and short that follow zero the entry's next six bytes.
            b.Write((byte)BitConverter.ToInt32(i, 4)); b.Write((byte)BitConverter.ToInt32(i, 4)); b.Write(0); b.Write((short)0);
            // Size and file offset of the image; At advances so the images lie back to back in the
            // order given.
            b.Write(i.Length); b.Write(At); At += i.Length;
        }
        foreach (var i in Images) b.Write(i);
        return m.ToArray();
    }

    // A PE file whose .rsrc section holds the images as RT_ICON and one RT_GROUP_ICON, named or
    // numbered.
    static byte[] Exe(bool Named, params byte[][] Icons)
    {
        // Offsets inside the .rsrc section: the root directory (32 bytes), the RT_ICON directory
        // at 32 with one 8-byte entry per icon, the group directory at Group, n + 1 language
        // directories of 24 bytes at Lang, n + 1 data entries of 16 bytes at Data, and the raw
        // data at At. For four icons: Group 80, Lang 104, Data 224, At 304.
        int n = Icons.Length, Group = 48 + 8 * n, Lang = Group + 24, Data = Lang + 24 * (n + 1), At = Data + 16 * (n + 1);
        // High bit of an entry's offset, marking a subdirectory rather than a data entry.
        const int Sub = unchecked((int)0x80000000);
        var m = new MemoryStream(); var b = new BinaryWriter(m);
        // Writes a 16-byte directory header with the named-entry count left zero and each pair of
        // e counted as an ID entry, then each (name or ID, offset) pair.
        void Dir(params int[] e) { b.Write(new byte[12]); b.Write((short)0); b.Write((short)(e.Length / 2)); foreach (int v in e) b.Write(v); }
        // Root: type 3 (RT_ICON) leads to the directory at 32, type 14 (RT_GROUP_ICON) to the one
        // at Group.
        Dir(3, Sub | 32, 14, Sub | Group);
        // Icon i gets ID i + 1 and its own language directory.
        Dir(Enumerable.Range(0, n).SelectMany(i => new[] { i + 1, Sub | (Lang + 24 * i) }).ToArray());
        // The group entry is ID 1, or, with Named, a name field with the high bit set, which in
        // the resource format marks a name offset rather than an ID; its language directory is the
        // last one, index n.
        Dir(Named ? Sub : 1, Sub | (Lang + 24 * n));
        // Each language directory holds one entry, 0x409, pointing without the high bit straight
        // at data entry i.
        for (int i = 0; i <= n; i++) Dir(0x409, Data + 16 * i);
        // The group resource comes last: a header with type 1 and count n, then n 14-byte entries
        // left zero.
        var Parts = Icons.Append(new byte[] { 0, 0, 1, 0, (byte)n, 0 }.Concat(new byte[14 * n]).ToArray()).ToArray();
        // Each data entry holds the resource address as 0x1000 plus its offset in the section, to
        // match the section's virtual address set below, then its size and 8 zero bytes.
        foreach (var p in Parts) { b.Write(0x1000 + At); b.Write(p.Length); b.Write(0L); At += p.Length; }
        foreach (var p in Parts) b.Write(p);
        // The first 512 bytes are headers; the section's raw data starts there.
        byte[] f = new byte[512 + m.Length];
        void Put(int Offset, int Value) => BitConverter.GetBytes(Value).CopyTo(f, Offset);
        // The value at 60 points to the PE header at 64. From it come the section count of 1 and a
        // 224-byte optional header starting at 88, so the section table begins at 88 + 224 = 312.
        Put(0, 0x5A4D); Put(60, 64); Put(64, 0x4550); Put(70, 1); Put(84, 224); Put(88, 0x10B);
        // The .rsrc section header gives virtual address 0x1000, the raw size and raw data at file
        // offset 512, so an address 0x1000 + k maps to file offset 512 + k.
        Encoding.ASCII.GetBytes(".rsrc").CopyTo(f, 312); Put(324, 0x1000); Put(328, (int)m.Length); Put(332, 512);
        m.ToArray().CopyTo(f, 512);
        return f;
    }

    static TDFileMemory Memory(byte[] Data) => TDFileMemory.FromByteArray(Data);

    /// <summary>
    /// GetTempFileName creates the file, and each test deletes it when done.
    /// </summary>
    static string Temp(byte[] Data) { string p = Path.GetTempFileName(); File.WriteAllBytes(p, Data); return p; }

    [Fact]
    public void ImageThumbnailOpensPicturesFromPathAndMemoryAndDraws()
    {
        var Solid = new Bitmap(20, 10);
        using (var g = Graphics.FromImage(Solid)) g.Clear(Color.Red);
        // Each row gives the expected FileType, HasAlpha and Width: the GIF counts as Animate, and
        // the icon holds one 16-pixel DIB, so its width is 16 rather than the others' 20.
        var Files = new (byte[] Data, TDFileType Type, bool Alpha, int Width)[]
        {
            (Png(Color.Red, true), TDFileType.Picture, true, 20), (Encode(Solid, ImageFormat.Jpeg), TDFileType.Picture, false, 20),
            (Encode(Solid, ImageFormat.Gif), TDFileType.Animate, false, 20), (IconFile(1, Dib(16, 0xFFFF0000)), TDFileType.Icon, true, 16),
        };
        foreach (var f in Files)
            using (var t = new TDImageThumbnail())
            using (var m = Memory(f.Data))
            {
                string Path = Temp(f.Data);
                // The same reader is reopened by each of the three openers, so each open must
                // replace what the previous one set.
                Func<bool>[] Opens = { () => t.OpenSource(Path), () => t.OpenSource(m.InternalMemory, m.ByteSize), () => t.OpenSource(m.Memory) };
                foreach (var Open in Opens)
                {
                    // The message names the type and the opener's index in Opens, so a failure
                    // shows which way of opening broke.
                    Assert.True(Open(), f.Type + " " + Array.IndexOf(Opens, Open));
                    Assert.Equal((f.Type, f.Alpha, f.Width), (t.FileType, t.HasAlpha, t.Width));
                }
                var Rect = new Rectangle(10, 10, 20, 10);
                var Source = new RectangleF(0, 0, t.Width, t.Height);
                Func<IntPtr, bool>[] Draws =
                {
                    p => t.MakeImage(p, W, H, Rect, Source), p => t.MakeImage(p, W, H, Rect),
                    p => t.MakeImageFast(p, W, H, Rect, Source), p => t.MakeImageFast(p, W, H, Rect),
                    p => t.MakeImageQuality(p, W, H, Rect, Source), p => t.MakeImageQuality(1.0, 4, p, W, H, Rect),
                    p => t.MakeImageQuality(1.0, 4, p, W, H),
                };
                // Every overload, with or without Rect or a source rectangle, must turn the
                // blue-filled pixel (20, 15) red; Rect spans x 10 to 29 and y 10 to 19, so that
                // pixel lies inside it.
                foreach (var Draw in Draws)
                {
                    IntPtr p = Buffer(0xFF0000FF);
                    Assert.True(Draw(p));
                    Near(0xFFFF0000, p, 20, 15);
                    Marshal.FreeHGlobal(p);
                }
                // CopyImage stretches a 2 x 1 buffer (red, green) over the whole of another.
                IntPtr s = Marshal.AllocHGlobal(8), d = Buffer(0);
                // Written little-endian as one 64-bit value, the low half 0xFFFF0000 becomes the
                // first pixel and 0xFF00FF00 the second.
                Marshal.WriteInt64(s, unchecked((long)0xFF00FF00FFFF0000));
                Assert.True(t.CopyImage(d, W, H, s, 2, 1));
                // x = 10 falls in the left half of the 40-pixel width and x = 30 in the right
                // half, so each pixel samples a different source pixel.
                Near(0xFFFF0000, d, 10, 15); Near(0xFF00FF00, d, 30, 15);
                Marshal.FreeHGlobal(s); Marshal.FreeHGlobal(d);
                File.Delete(Path);
            }
        // MakeImageFast draws the part of the picture that the source rectangle names.
        var Quarter = new Bitmap(20, 10);
        // A 20 x 10 blue picture whose bottom-right 10 x 5 quarter is red.
        using (var g = Graphics.FromImage(Quarter)) { g.Clear(Color.Blue); g.FillRectangle(Brushes.Red, 10, 5, 10, 5); }
        using (var t = new TDImageThumbnail())
        using (var m = Memory(Encode(Quarter, ImageFormat.Png)))
        {
            IntPtr p = Buffer(0);
            // The source rectangle (10, 5, 10, 5) is that red quarter, stretched over the whole 40
            // x 30 buffer.
            Assert.True(t.OpenSource(m.Memory) && t.MakeImageFast(p, W, H, new RectangleF(0, 0, W, H), new RectangleF(10, 5, 10, 5)));
            Near(0xFFFF0000, p, 20, 15);
            Marshal.FreeHGlobal(p);
        }
        using (var t = new TDImageThumbnail())
        using (var m = Memory(Encoding.ASCII.GetBytes("just some text, no picture")))
        {
            // The text matches no picture format, so opening fails and FileType reads Unknown,
            // first from memory and then from a path.
            Assert.True(t.OpenSource(m.Memory) == false && t.FileType == TDFileType.Unknown);
            string Path = Temp(Encoding.ASCII.GetBytes("text"));
            Assert.True(t.OpenSource(Path) == false && t.FileType == TDFileType.Unknown);
            File.Delete(Path);
        }
    }

    // A document of the given signature with a PNG preview; Flag false clears the preview flag,
    // SizeDelta puts a wrong size in the size field.
    static byte[] Document(string Signature, byte[] Preview, bool Flag = true, long SizeDelta = 0)
    {
        var m = new MemoryStream(); var b = new BinaryWriter(m);
        b.Write(Encoding.ASCII.GetBytes(Signature));
        // The 64-bit size field sits right after the signature at offset 4, except for the 'H'
        // kinds, where an int comes first and moves it to 8; TDTW has none, marked -1.
        long SizeAt = Signature == "TDTW" ? -1 : m.Position + (Signature[2] == 'H' ? 4 : 0);
        if (Signature[2] == 'H')
        {
            // Only the 'H' and TDTW headers carry the preview flag, so Flag changes nothing for
            // TDPP and TDPC.
            b.Write(7); b.Write(0L); b.Write(-1L); b.Write((byte)0); b.Write((short)(Flag ? 1 : 0)); b.Write((byte)1); b.Write(0L);
            if (Signature == "TDHW") b.Write(0);
        }
        else if (Signature == "TDTW") { b.Write((byte)0); b.Write((byte)3); b.Write((byte)(Flag ? 8 : 0)); }
        else
        {
            b.Write(0L); b.Write((byte)1);
            if (Signature == "TDPC")
            {
                b.Write(1); b.Write((byte)0);
                // Each string is a 32-bit character count then UTF-16 text: 4 and then 8 bytes for
                // "Page", 5 and then 10 bytes for "Notes".
                foreach (var Text in new[] { "Page", "Notes" }) { b.Write(Text.Length); b.Write(Encoding.Unicode.GetBytes(Text)); }
                b.Write(new byte[17]);
            }
        }
        // The preview is stored as its byte length then the PNG bytes, at the very end, so cutting
        // the final byte leaves it one short.
        b.Write(Preview.Length); b.Write(Preview);
        // Once everything is written, the size slot is overwritten with the whole length plus
        // SizeDelta; for TDHR with a 100-byte preview that is 36 + 4 + 100 = 140.
        if (SizeAt >= 0) { m.Position = SizeAt; b.Write(m.Length + SizeDelta); }
        return m.ToArray();
    }

    [Fact]
    public void DocumentThumbnailReadsEachPreviewFromPathAndMemory()
    {
        byte[] Preview = Png(Color.Red, false);
        // Each signature with the HasAlpha it should report: all but TDTW report alpha, even
        // though the PNG preview has no transparent pixel.
        foreach (var (Signature, Alpha) in new[] { ("TDHR", true), ("TDHW", true), ("TDTW", false), ("TDPP", true), ("TDPC", true) })
            using (var t = new TDDocumentThumbnail())
            using (var m = Memory(Document(Signature, Preview)))
            {
                // The temp file is copied from the memory object, so all three openers see the
                // same bytes.
                string Path = Temp(m.ToByteArray());
                Func<bool>[] Opens = { () => t.OpenSource(Path), () => t.OpenSource(m.InternalMemory, m.ByteSize), () => t.OpenSource(m.Memory) };
                foreach (var Open in Opens)
                {
                    Assert.True(Open(), Signature);
                    Assert.Equal((TDFileType.Document, true, Alpha, 20, 10), (t.FileType, t.HasImage, t.HasAlpha, t.Width, t.Height));
                }
                var Rect = new Rectangle(10, 10, 20, 10);
                Func<IntPtr, bool>[] Draws =
                {
                    p => t.MakeImage(p, W, H, Rect, new RectangleF(0, 0, 20, 10)), p => t.MakeImage(p, W, H, Rect),
                    p => t.MakeImageQuality(p, W, H, Rect, new RectangleF(0, 0, 20, 10)), p => t.MakeImageQuality(p, W, H, Rect),
                    p => t.MakeImageQuality(1.0, 4, p, W, H, Rect), p => t.MakeImageQuality(1.0, 4, p, W, H),
                };
                // Each overload puts the 20 x 10 red preview into the blue-filled buffer, so (20,
                // 15) must turn red.
                foreach (var Draw in Draws)
                {
                    IntPtr p = Buffer(0xFF0000FF);
                    Assert.True(Draw(p));
                    Near(0xFFFF0000, p, 20, 15);
                    Marshal.FreeHGlobal(p);
                }
                File.Delete(Path);
                // A clear preview flag opens with no image. A wrong size field fails; TDTW has
                // none, so there a preview cut short fails.
                if (Signature[2] != 'P')
                    using (var n = Memory(Document(Signature, Preview, false)))
                        Assert.True(t.OpenSource(n.Memory) && !t.HasImage);
                // 'P' kinds skip the flag case above because their builder writes no flag. Here
                // TDTW loses its last byte, so its stored preview length runs one past the end;
                // the others get a size field one byte larger than the file.
                byte[] Bad = Signature == "TDTW" ? m.ToByteArray().Take((int)m.ByteSize - 1).ToArray() : Document(Signature, Preview, true, 1);
                // The same reader, still open on the good document, must fail and fall back to
                // Unknown.
                using (var n = Memory(Bad))
                    Assert.False(t.OpenSource(n.Memory) || t.FileType != TDFileType.Unknown);
            }
    }

    [Fact]
    public void FileIconPicksAnImageFromIconCursorAnimationAndExecutable()
    {
        const uint Red = 0xFFFF0000, Green = 0xFF00FF00, Blue = 0xFF0000FF, Gray = 0xFF808080;
        // The PNG image has no BITMAPINFOHEADER and is passed over.
        byte[][] Images = { Dib(16, Red), Dib(32, Green), Dib(24, Blue), Png(Color.Gray, false) };
        byte[] Ico = IconFile(1, Images), Ani;
        {
            var m = new MemoryStream(); var b = new BinaryWriter(m);
            // Animated cursor: a RIFF header whose size is patched below, form type ACON, a
            // 36-byte zero anih chunk, then a LIST fram holding one icon chunk that is the whole
            // .ico.
            b.Write(Encoding.ASCII.GetBytes("RIFF")); b.Write(0); b.Write(Encoding.ASCII.GetBytes("ACONanih")); b.Write(36); b.Write(new byte[36]);
            // The LIST size counts 'fram' (4) plus the icon chunk's 8-byte header and data, hence
            // 12 + Ico.Length.
            b.Write(Encoding.ASCII.GetBytes("LIST")); b.Write(12 + Ico.Length); b.Write(Encoding.ASCII.GetBytes("framicon")); b.Write(Ico.Length); b.Write(Ico);
            // The RIFF size excludes the 8-byte id and size at the start.
            m.Position = 4; b.Write((int)m.Length - 8);
            Ani = m.ToArray();
        }
        // Exact size, else the next larger, else the largest.
        var Cases = new (int Size, uint Colour)[] { (16, Red), (20, Blue), (30, Green), (64, Green) };
        // The DIB widths are 16 red, 32 green and 24 blue: 16 matches exactly, 20 and 30 take the
        // next larger (24 blue, 32 green), and 64, beyond all of them, takes the largest, 32
        // green.
        foreach (var (Kind, Data) in new[] { ("ico", Ico), ("cur", IconFile(2, Images)), ("ani", Ani), ("exe", Exe(false, Images)) })
            foreach (var c in Cases)
                using (var Icon = new TDFileIcon())
                using (var m = Memory(Data))
                {
                    Icon.Size = new Size(c.Size, c.Size);
                    // Each kind has its own opener; .ico and .cur share OpenIconSource.
                    bool Opened = Kind == "ani" ? Icon.OpenAniSource(m.Memory) : Kind == "exe" ? Icon.OpenExeSource(m.Memory) : Icon.OpenIconSource(m.Memory);
                    Assert.True(Opened && Icon.HasImage, Kind + c.Size);
                    IntPtr p = Buffer(Gray);
                    Assert.True(Icon.MakeImage(p, W, H));
                    // A square icon fills the middle H x H of the buffer.
                    Near(c.Colour, p, W / 2, H / 2); Near(Gray, p, 2, H / 2);
                    Marshal.FreeHGlobal(p);
                }
        // Twenty icons fill the icon table, and a group may have a name: both still give an icon.
        foreach (var Data in new[] { Exe(false, Enumerable.Repeat(Dib(16, Red), 20).ToArray()), Exe(true, Images) })
            using (var Icon = new TDFileIcon())
            using (var m = Memory(Data))
                Assert.True(Icon.OpenExeSource(m.Memory) && Icon.HasImage);
    }
}
