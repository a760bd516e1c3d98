/*
 * Plays an animated GIF by composing frames into a malloc'd 32-bit canvas of the logical screen
 * size. OpenSource opens a file, a TDMemoryPointer or the received part of a TDDownloadMemory. For
 * several frames it reads frame info, builds a table of frame end times with MakeDuration,
 * allocates the canvas and composes frame 0. MyFrameTime holds the tick time playback started, so
 * MakeFrame takes the position as now minus that and steps one frame once the current frame's end
 * time passes; the Position setter seeks by moving that start time and recomposing.
 * GetCurrentFrame and ComposeImage apply each frame's disposal through the pFrame buffer, and
 * MakeFrameImage scales the canvas into a caller's buffer.
 */
namespace ZendeLor
{

using System;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

public partial class TDGifPlayer : IDisposable
{
    private unsafe IWICBitmapDecoder* pDecoder;
    /// <summary>
    /// Full composed canvas, the logical screen's MyScreenSize in 32-bit pixels, that
    /// MakeFrameImage scales to MyWidth * MyHeight.
    /// </summary>
    private unsafe uint* pImage;
    /// <summary>
    /// Canvas size in bytes, width * height * 4.
    /// </summary>
    private int MyImageSize;
    /// <summary>
    /// Pixels of the current frame, in rows of MyFrameRect.Width; for a frame that restores to
    /// previous, ComposeImage swaps the covered canvas pixels into it.
    /// </summary>
    private unsafe uint* pFrame;
    /// <summary>
    /// Capacity of pFrame in bytes; it only grows.
    /// </summary>
    private int MyFrameSize;
    /// <summary>
    /// MyFrameCount frame end times from MakeDuration; it stays null for a still picture.
    /// </summary>
    private unsafe long* pPosition;
    private bool MyRepeat;
    /// <summary>
    /// Index of the frame currently on the canvas.
    /// </summary>
    private int MyFrameIndex;
    private int MyFrameCount;
    private long MyFrameDelay;
    /// <summary>
    /// Tick time that position 0 maps to; MakeFrame computes the position as now minus this.
    /// </summary>
    private long MyFrameTime;
    /// <summary>
    /// Ticks elapsed in the animation, updated by MakeFrame during play and by the Position setter.
    /// </summary>
    private long MyPosition;
    private long MyDuration;
    private int MyLoopCount;
    private int MyWidth;
    private int MyHeight;
    private Size MyScreenSize;
    private float MyPixelAspectRatio;
    /// <summary>
    /// Set when the canvas changed outside play; MakeFrame reports Update once and clears it.
    /// </summary>
    private bool MyUpdateImage;
    private TDAnimateDisposal MyDisposal;
    private TDPlayerState MyState;
    /// <summary>
    /// Last frame's rectangle on the logical screen, unscaled.
    /// </summary>
    private Rectangle MyFrameRect;
    private TDVideoPosition MyVideoPosition;
    /// <summary>
    /// Source kept after a download open; Release drops it.
    /// </summary>
    private TDDownloadMemory MyDownloadMemory;
    private uint MyBackColor;

    unsafe public bool HasHandle
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return pDecoder != null;
        }
    }
    public bool Repeat
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return MyRepeat;
        }
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            MyRepeat = value;
        }
    }
    public bool UpdateImage
    {
        [return: MarshalAs(UnmanagedType.U1)]
        get
        {
            return MyUpdateImage;
        }
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            MyUpdateImage = value;
        }
    }
    public int FrameCount
    {
        get
        {
            return MyFrameCount;
        }
    }
    public int FrameIndex
    {
        get
        {
            return MyFrameIndex;
        }
    }
    public int LoopCount
    {
        get
        {
            return MyLoopCount;
        }
    }
    unsafe public long Position
    {
        get
        {
            return MyPosition;
        }
        set
        {
            // A still picture has no frame table to seek in.
            if (pPosition == null)
            {
                return;
            }
            // Clamps to 0..Duration.
            if (value < 0)
            {
                value = 0;
            }
            long duration = MyDuration;
            if ( value > duration )
            {
                value = duration;
            }
            // The last frame stays the target when no end time is greater than the position.
            int count = MyFrameCount;
            int target = count - 1;
            int i = 0;
            if (i < count)
            { // find the frame index for the position
                // Finds the first frame whose end time is past the position. With delays of 100 ms
                // each, the table holds 1,000,000, 2,000,000 and 3,000,000 ticks: 1,500,000 gives
                // frame 1, and 3,000,000 gives frame 2 by default.
                long* pPos = pPosition;
                do
                {
                    if (*pPos > value)
                    {
                        target = i;
                        break;
                    }
                    i = i + 1;
                    pPos = pPos + 1;
                }
                while (i < MyFrameCount);
            }
            MyUpdateImage = true;
            MyPosition = value;
            DateTime now = DateTime.Now;
            // Moves the start time so that play computes this same position now.
            MyFrameTime = ((now.Ticks) - value);
            int current = this.MyFrameIndex;
            if (target != current)
            {
                // Seeking backwards restarts from a canvas filled with the back color, since
                // frames compose on top of earlier ones.
                if (target < current)
                { // move frame to back
                    this.MyFrameIndex = 0;
                    FillImage(MyBackColor);
                }
                // Composes frames in order from MyFrameIndex through the target; a failed frame
                // ends the loop early.
                int index = this.MyFrameIndex; // update frames
                if (index <= target)
                {
                    do
                    {
                        if (!GetCurrentFrame(index))
                            break;
                        index = index + 1;
                    }
                    while (index <= target);
                }
                // The index ends at the target even when the loop stopped early.
                this.MyFrameIndex = target;
            }
        }
    }
    public long Duration
    { // sum of frame delays
        get
        {
            return MyDuration;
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
    public float PixelAspectRatio
    {
        get
        {
            return MyPixelAspectRatio;
        }
    }
    public uint BackColor
    {
        get
        {
            return MyBackColor;
        }
        set
        {
            MyBackColor = value;
        }
    }
    public TDPlayerState State
    {
        get
        {
            return MyState;
        }
    }

    public TDGifPlayer()
    {
        // The player's TDVideoPosition, handed to every DrawImageQuality call.
        MyVideoPosition = new TDVideoPosition(2560);
    }

    ~TDGifPlayer()
    {
        Release();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe private bool CreateImage()
    {
        if (pImage != null)
        { // destroy old
            CRuntime.free(pImage);
        }
        // Four bytes per pixel: a 100 x 50 screen takes 20,000 bytes.
        int size = MyScreenSize.Height * MyScreenSize.Width * 4;
        MyImageSize = size;
        void* pMemory = CRuntime.malloc((uint)size);
        pImage = (uint*)pMemory;
        if (pMemory == null)
        {
            return false;
        }
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe private bool CreateFrameImage()
    {
        void* pMemory;
        // Multiplication binds tighter than the shift, so this is width * height * 4; a 10 x 20
        // frame needs 800 bytes, and a later 5 x 5 frame reuses that buffer.
        int size = MyFrameRect.Width * MyFrameRect.Height << 2; // check resize
        if (size <= MyFrameSize)
        {
            return true;
        }
        MyFrameSize = size;
        if (pFrame != null)
        { // destroy old
            CRuntime.free(pFrame);
        }
        pMemory = CRuntime.malloc((uint)size); // create new
        pFrame = (uint*)pMemory;
        if (pMemory == null)
        {
            // A zero capacity makes the next call allocate again.
            MyFrameSize = 0;
            return false;
        }
        return true;
    }

    private void SetPixelAspectRatio(int PixelAspectRatio)
    {
        if (PixelAspectRatio != 0)
        {
            float ratio;
            float aspect = PixelAspectRatio;
            ratio = (aspect + 15) * 0.015625f;
            MyPixelAspectRatio = ratio;
            if (aspect > 1f)
            {
                MyHeight = Convert.ToInt32(MyHeight / ratio);
            }
            else
            {
                MyWidth = Convert.ToInt32(MyWidth * ratio);
            }
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe public bool OpenSource(TDMemoryPointer Memory)
    {
        Release();
        if (Memory.pMem == null) return false;

        // load gif
        if (!OpenDecoderFromStream(Memory))
        {
            Release();
            return false;
        }

        if (!GetFrameCount())
        {
            Release();
            return false;
        }

        // A still picture needs only its size; no frame table or canvas is made, so Play returns
        // false and MakeFrameImage draws nothing.
        if (MyFrameCount == 1)
        {
            if (GetFrameSize())
            {
                return true;
            }
            Release();
            return false;
        }

        if (!GetFrameInfo())
        {
            Release();
            return false;
        }
        if (!MakeDuration())
        {
            Release();
            return false;
        }
        // The canvas is allocated after GetFrameInfo, which sets MyScreenSize.
        if ( !CreateImage() )
        {
            Release();
            return false;
        }
        // Fills the canvas with the back color and composes frame 0, so a successful open has a
        // picture ready to copy before play.
        FillImage(MyBackColor);
        if (!GetCurrentFrame(0))
        {
            Release();
            return false;
        }
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe public bool OpenSource(TDDownloadMemory Memory)
    {
        Release();
        if (Memory.pDownload == null) return false;

        // load gif
        if (!OpenDecoderFromStream(Memory))
        {
            Release();
            return false;
        }

        if (!GetFrameCount())
        {
            Release();
            return false;
        }

        if (MyFrameCount == 1)
        {
            if (GetFrameSize())
            {
                return true;
            }
            Release();
            return false;
        }

        if (!GetFrameInfo())
        {
            Release();
            return false;
        }
        if (!MakeDuration())
        {
            Release();
            return false;
        }
        if ( !CreateImage() )
        {
            Release();
            return false;
        }
        FillImage(MyBackColor);
        if (!GetCurrentFrame(0))
        {
            Release();
            return false;
        }
        // The reference is kept only once the open has succeeded.
        MyDownloadMemory = Memory;
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe public bool OpenSource(string FilePath)
    {
        Release();
        IntPtr path = Marshal.StringToHGlobalUni(FilePath);
        void* pPath = path.ToPointer();
        if (!OpenDecoderFromFilename((char*)pPath))
        {
            Marshal.FreeHGlobal(path);
            Release();
            return false;
        }
        Marshal.FreeHGlobal(path);
        if (!GetFrameCount())
        {
            Release();
            return false;
        }

        if (MyFrameCount == 1)
        {
            if (GetFrameSize())
            {
                return true;
            }
            Release();
            return false;
        }

        if (!GetFrameInfo())
        {
            Release();
            return false;
        }
        if (!MakeDuration())
        {
            Release();
            return false;
        }
        if ( !CreateImage() )
        {
            Release();
            return false;
        }
        FillImage(MyBackColor);
        if (!GetCurrentFrame(0))
        {
            Release();
            return false;
        }
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe public bool Play()
    {
        // A still picture has no frame table and cannot play.
        if ( pDecoder == null || pPosition == null )
            return false;
        DateTime startTime;
        DateTime resumeTime;
        switch(MyState)
        {
        case TDPlayerState.Stop:
            startTime = DateTime.Now;
            MyFrameTime = startTime.Ticks;
            MyState = TDPlayerState.Play;
            return true;
        case TDPlayerState.Play:
            return true;
        case TDPlayerState.Pause:
            resumeTime = DateTime.Now;
            // Sets the start time so the position carries on from where it paused, since MakeFrame
            // does not advance MyPosition outside play.
            MyFrameTime = resumeTime.Ticks - MyPosition;
            MyState = TDPlayerState.Play;
            return true;
        }
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe public bool Pause()
    {
        if (pDecoder == null)
            return false;
        if (MyState == TDPlayerState.Pause)
        {
            return false;
        }
        MyState = TDPlayerState.Pause;
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe public bool Stop()
    {
        if (pDecoder == null)
            return false;
        if (MyState == TDPlayerState.Stop)
            return false;
        // Position 0 rewinds the frames while the state is still Play or Pause; frame 0 is then
        // composed again onto the back color.
        Position = 0;
        FillImage(MyBackColor);
        MyState = TDPlayerState.Stop;
        bool updated = GetCurrentFrame(0);
        // The result becomes the update flag, so the next MakeFrame reports Update after a
        // successful stop.
        MyUpdateImage = updated;
        return updated;
    }

    unsafe public TDFrameState MakeFrame()
    {
        if (MyState != TDPlayerState.Play)
        {
            // Outside play a pending canvas change is reported once, then nothing.
            if (MyUpdateImage)
            {
                MyUpdateImage = false;
                return TDFrameState.Update;
            }
            return TDFrameState.Nothing; // no update
        }
        int index;
        Int64 now;
        DateTime current = DateTime.Now;
        now = current.Ticks;
        MyPosition = (now - MyFrameTime);
        index = MyFrameIndex;
        // The current frame is kept until its end time: frame 0 ending at 1,000,000 ticks stays up
        // at 900,000, and at 1,200,000 frame 1 is composed. Only one frame advances per call,
        // however much time has passed.
        if (MyPosition < pPosition[index])
        {
            if (MyUpdateImage)
            {
                MyUpdateImage = false;
                return TDFrameState.Update;
            }
            return TDFrameState.Nothing;
        }
        MyUpdateImage = false;
        int next = index + 1;
        MyFrameIndex = next;
        // Past the last frame the canvas goes back to the back color and frame 0.
        if (next >= MyFrameCount)
        {
            MyFrameIndex = 0;
            FillImage(MyBackColor);
            if (!MyRepeat)
            { // single play
                MyPosition = 0;
                MyState = TDPlayerState.Stop;
                // Without Repeat the player stops showing frame 0, and Ended is returned only if
                // that frame composed.
                if (GetCurrentFrame(0))
                {
                    return TDFrameState.Ended;
                }
                return TDFrameState.Error;
            }
            // update time for repeat
            MyFrameTime = now;
        }
        // With Repeat the start time has been set to now, so frame 0's end time counts from this
        // moment.
        if (GetCurrentFrame(MyFrameIndex))
            return TDFrameState.Video;
        return TDFrameState.Error;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe public bool MakeFrameImage(IntPtr Memory, int MemoryWidth, int MemoryHeight, RectangleF DestRectF, RectangleF SourceRectF)
    { // copy
        // The canvas is null for a still picture and after Release.
        void* pSource = pImage;
        if (pSource == null)
        {
            return false;
        }
        IntPtr source = new IntPtr(pSource);
        int width = MyScreenSize.Width;
        // The source rectangle comes in display Size coordinates and is scaled back to the logical
        // screen the canvas uses.
        ZendeLorGraphics.DrawImageQuality(MyVideoPosition, source, width, width, MyScreenSize.Height, TDAnimateDecoder.Scale(SourceRectF, Size, MyScreenSize), Memory, MemoryWidth, MemoryHeight, DestRectF);
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe private bool OpenDecoderFromStream(TDMemoryPointer Memory)
    {
        pDecoder = TDAnimateDecoder.Open(Memory);
        return pDecoder != null;
    }

    /// <summary>
    /// Opens the bytes received so far.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe private bool OpenDecoderFromStream(TDDownloadMemory Memory)
    {
        // Memory.Position is used as the length, so only the bytes downloaded so far are opened.
        return OpenDecoderFromStream(new TDMemoryPointer(Memory.InternalMemory, Memory.Position));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe private bool OpenDecoderFromFilename(char* Path)
    {
        pDecoder = TDAnimateDecoder.Open(Path);
        return pDecoder != null;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe private bool GetFrameCount()
    {
        return TDAnimateDecoder.GetFrameCount(pDecoder, out MyFrameCount);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe private bool GetFrameSize()
    {
        return TDAnimateDecoder.GetFrameSize(pDecoder, out MyWidth, out MyHeight);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe private bool GetFrameInfo()
    {
        int aspect;
        bool result = TDAnimateDecoder.GetFrameInfo(pDecoder, out MyWidth, out MyHeight, out MyLoopCount, out aspect);
        MyScreenSize = Size;
        SetPixelAspectRatio(aspect);
        return result;
    }

    /// <summary>
    /// Fills pPosition with each frame's end time in ticks, and MyDuration with the last.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe private bool MakeDuration()
    {
        Rectangle rect;
        TDAnimateDisposal disposal;
        long delay;
        // Eight bytes per long; 10 frames take 80 bytes.
        pPosition = (long*)CRuntime.malloc((uint)MyFrameCount * 8);
        if (pPosition == null)
        {
            return false;
        }
        long end = 0;
        for (int i = 0; i < MyFrameCount; i++)
        {
            IWICBitmapFrameDecode* pFrameDecode = TDAnimateDecoder.GetFrame(pDecoder, i, out rect, out disposal, out delay);
            if (pFrameDecode == null)
            {
                // The table stays allocated on failure; the caller's Release frees it.
                return false;
            }
            pFrameDecode->Release();
            // End times accumulate: delays of 100, 50 and 100 ms give 1,000,000, 1,500,000 and
            // 2,500,000 ticks.
            end = end + delay;
            pPosition[i] = end;
        }
        MyDuration = end;
        return true;
    }

    unsafe private void FillImage(uint Color)
    {
        if (pImage == null)
        {
            return;
        }
        // Counts pixels, not bytes.
        int count = MyScreenSize.Width * MyScreenSize.Height;
        for (int i = 0; i < count; i++)
        {
            pImage[i] = Color;
        }
    }

    /// <summary>
    /// Decodes frame Index, applies the last frame's disposal to the canvas (frame 0 starts on a
    /// canvas filled with the back color), then copies the frame through pFrame onto the canvas
    /// at its rectangle.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe private bool GetCurrentFrame(int Index)
    {
        Rectangle rect;
        TDAnimateDisposal disposal;
        long delay;
        IWICBitmapFrameDecode* pFrameDecode = TDAnimateDecoder.GetFrame(pDecoder, Index, out rect, out disposal, out delay);
        if (pFrameDecode == null)
        {
            return false;
        }
        if (Index == 0)
        {
            FillImage(MyBackColor);
        }
        else if (MyDisposal == TDAnimateDisposal.Background || MyDisposal == TDAnimateDisposal.Previous)
        {
            // Runs before MyFrameRect and pFrame are overwritten, because the disposal uses the
            // previous frame's rectangle and the pixels saved in pFrame.
            ComposeImage(false);
        }
        MyFrameRect = rect;
        // The stride is the frame width in bytes; a non-negative HRESULT from CopyPixels means
        // success.
        bool result = CreateFrameImage() && pFrameDecode->CopyPixels((uint)rect.Width * 4, (uint)MyFrameSize, (byte*)pFrame) >= 0;
        pFrameDecode->Release();
        if (!result)
        {
            return false;
        }
        // The new disposal is stored before drawing, so ComposeImage(true) saves the canvas into
        // pFrame for a frame that restores to previous.
        MyDisposal = disposal;
        MyFrameDelay = delay;
        ComposeImage(true);
        return true;
    }

    /// <summary>
    /// Within MyFrameRect, clipped to the canvas: with Draw, copies the frame's opaque pixels from
    /// pFrame, and for a frame that restores to previous swaps in what the canvas showed, so
    /// pFrame keeps it; without, applies the frame's disposal (back color, or pFrame's pixels).
    /// </summary>
    unsafe private void ComposeImage(bool Draw)
    {
        // Only the part of the frame on the canvas is touched.
        Rectangle clip = Rectangle.Intersect(MyFrameRect, new Rectangle(Point.Empty, MyScreenSize));
        for (int y = clip.Top; y < clip.Bottom; y++)
        {
            uint* pCanvas = pImage + y * MyScreenSize.Width;
            // Offsets pFrame so canvas column x reads frame column x - MyFrameRect.X: with the
            // frame at (10,5) and width 20, canvas pixel (12,7) reads pFrame[(7 - 5) * 20 + 2],
            // element 42.
            uint* pPixel = pFrame + (y - MyFrameRect.Y) * MyFrameRect.Width - MyFrameRect.X;
            for (int x = clip.Left; x < clip.Right; x++)
            {
                uint pixel = pPixel[x];
                if (!Draw)
                {
                    pCanvas[x] = MyDisposal == TDAnimateDisposal.Previous ? pixel : MyBackColor;
                    continue;
                }
                if (MyDisposal == TDAnimateDisposal.Previous)
                {
                    // The frame pixel was read above, so this swap keeps it while saving the
                    // canvas pixel.
                    pPixel[x] = pCanvas[x];
                }
                // Pixels whose top byte is 0 leave the canvas unchanged.
                if ((pixel >> 24) != 0)
                {
                    pCanvas[x] = pixel;
                }
            }
        }
    }

    /// <summary>
    /// Frees the decoder and the buffers and forgets what an open set.
    /// </summary>
    unsafe public void Release()
    {
        if (pDecoder != null)
        {
            pDecoder->Release();
            pDecoder = null;
        }
        // MyRepeat, MyBackColor, MyFrameTime and MyVideoPosition are not reset and carry over to
        // the next open.
        CRuntime.free(pImage);
        pImage = null;
        MyImageSize = 0;
        CRuntime.free(pFrame);
        pFrame = null;
        MyFrameSize = 0;
        CRuntime.free(pPosition);
        pPosition = null;
        MyFrameIndex = 0;
        MyFrameCount = 0;
        MyFrameDelay = 0;
        MyPosition = 0;
        MyDuration = 0;
        MyLoopCount = 0;
        MyWidth = 0;
        MyHeight = 0;
        MyScreenSize = Size.Empty;
        MyPixelAspectRatio = 0;
        MyUpdateImage = false;
        MyDisposal = TDAnimateDisposal.None;
        MyState = TDPlayerState.Stop;
        MyFrameRect = Rectangle.Empty;
        MyDownloadMemory = null;
    }

    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
    {
        Release();
    }

    /// <summary>
    /// SuppressFinalize keeps the finalizer from releasing a second time.
    /// </summary>
    public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
}

}
