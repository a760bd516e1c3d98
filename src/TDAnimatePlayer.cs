/*
 * Plays an animated image through a decoder and a TDRenderTarget canvas. OpenSource opens a memory
 * block, a TDMemoryPointer or a file and reads the frame count: one frame is treated as a still
 * picture, while several get frame info and a canvas sized to the aspect-corrected Width x Height.
 * Play, Pause and Stop only switch MyState and set MyFrameTime, the tick time the next frame is
 * due. MakeFrame composes frames into the canvas, advancing one frame per call during play or
 * building up to FramePosition otherwise, and WaitForFrame sleeps until the due time. Play, Pause
 * and Stop return false until an OpenSource call has left a decoder open.
 */
namespace ZendeLor
{

using System;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;

public partial class TDAnimatePlayer : IDisposable
{
    /// <summary>
    /// Decoder owned by the player; Release releases and nulls it, and null means nothing is open.
    /// </summary>
    private unsafe IWICBitmapDecoder* pDecoder;
    private TDRenderTarget MyRenderTarget;
    private bool MyRepeat;
    /// <summary>
    /// Index of the next frame MakeFrame composes, so MyFrameIndex - 1 is the frame on the canvas;
    /// 0 means nothing has been built since the last rewind.
    /// </summary>
    private int MyFrameIndex;
    private int MyFrameCount;
    /// <summary>
    /// Frame to show: during play MakeFrame sets it to the frame it just composed, otherwise it
    /// builds the canvas up to it.
    /// </summary>
    private long MyFramePosition;
    /// <summary>
    /// Delay in ticks of the last composed frame, which MakeFrame adds to MyFrameTime.
    /// </summary>
    private long MyFrameDelay;
    /// <summary>
    /// DateTime ticks at which the next frame is due; WaitForFrame sleeps until then.
    /// </summary>
    private long MyFrameTime;
    private int MyLoopCount;
    private int MyWidth;
    private int MyHeight;
    /// <summary>
    /// The logical screen, which the frames' rectangles are on before they are scaled to
    /// MyWidth x MyHeight.
    /// </summary>
    private Size MyScreenSize;
    private float MyPixelAspectRatio;
    private TDFileType MyFileType;
    /// <summary>
    /// Disposal of the last composed frame, applied before the next frame is drawn.
    /// </summary>
    private TDAnimateDisposal MyDisposal;
    private TDPlayerState MyState;
    /// <summary>
    /// Last frame's rectangle in canvas coordinates, the area a Background disposal clears.
    /// </summary>
    private RectangleF MyFrameRect;
    private uint MyBackColor;
    /// <summary>
    /// Handed to every DrawImageQuality call, as in TDGifPlayer.
    /// </summary>
    private TDVideoPosition MyVideoPosition = new TDVideoPosition(2560);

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
    public long FramePosition
    {
        get
        {
            return MyFramePosition;
        }
        set
        {
            // Only the upper end is clamped: with 10 frames, 12 becomes 9; no lower bound is
            // applied.
            int count = MyFrameCount;
            if (value >= count)
            {
                value = count - 1;
            }
            MyFramePosition = value;
        }
    }
    public int LoopCount
    {
        get
        {
            return MyLoopCount;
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
    public TDFileType FileType
    {
        get
        {
            return MyFileType;
        }
    }
    public TDPlayerState State
    {
        get
        {
            return MyState;
        }
    }

    public TDAnimatePlayer()
    {
        MyRenderTarget = new TDRenderTarget();
    }

    ~TDAnimatePlayer()
    {
        Release();
    }

    /// <summary>
    /// Turns the GIF aspect byte into a ratio, (value + 15) / 64, and corrects one dimension; 0
    /// leaves the size alone. With 17 the ratio is 0.5, and since 17 &gt; 1 a height of 100 becomes
    /// 200; with 1 the ratio is 0.25 and a width of 100 becomes 25.
    /// </summary>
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
    unsafe public bool OpenSource(IntPtr Memory, long MemorySize)
    {
        // Releasing first means no state from an earlier source survives, even when this open
        // fails.
        Release();
        if (Memory.ToPointer() == null) return false;
        if (MemorySize <= 0) return false;
        TDMemoryPointer pointer = new TDMemoryPointer(Memory, MemorySize);
        if (!OpenDecoderFromStream(pointer))
        {
            Release();
            return false;
        }
        if (!GetFrameCount())
        {
            Release();
            return false;
        }
        // A still picture reads only its size; the canvas is not resized or cleared.
        if (MyFrameCount == 1)
        { // single frame is a still picture
            if (GetFrameSize())
            {
                MyFileType = TDFileType.Picture;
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
        // The canvas takes the aspect-corrected size and starts on the back color, which MakeFrame
        // draws over.
        MyRenderTarget.Resize(MyWidth, MyHeight);
        MyRenderTarget.Clear(MyBackColor);
        MyFileType = TDFileType.Animate;
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe public bool OpenSource(TDMemoryPointer Memory)
    {
        Release();
        if (Memory.pMem == null) return false;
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
        { // single frame is a still picture
            if (GetFrameSize())
            {
                MyFileType = TDFileType.Picture;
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
        MyRenderTarget.Resize(MyWidth, MyHeight);
        MyRenderTarget.Clear(MyBackColor);
        MyFileType = TDFileType.Animate;
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe public bool OpenSource(string FilePath)
    {
        Release();
        // StringToHGlobalUni makes a null-terminated UTF-16 copy, freed on both paths once the
        // decoder has been opened or has failed.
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
        { // single frame is a still picture
            if (GetFrameSize())
            {
                MyFileType = TDFileType.Picture;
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
        MyRenderTarget.Resize(MyWidth, MyHeight);
        MyRenderTarget.Clear(MyBackColor);
        MyFileType = TDFileType.Animate;
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe public bool Play()
    {
        DateTime startTime;
        if (pDecoder == null) return false;
        // Coming from Stop or Pause, the due time becomes now, so the first MakeFrame of play
        // composes its frame at once and a paused animation goes on from its current frame index.
        switch( MyState )
        {
        case TDPlayerState.Stop:
            startTime = DateTime.Now;
            MyFrameTime = startTime.Ticks;
            MyState = TDPlayerState.Play;
            return true;
        case TDPlayerState.Play:
            return true;
        case TDPlayerState.Pause:
            DateTime resumeTime = DateTime.Now;
            MyFrameTime = resumeTime.Ticks;
            MyState = TDPlayerState.Play;
            return true;
        }
        // Any state other than these three gives false.
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe public bool Pause()
    {
        if (pDecoder == null)return false;
        if (MyState == TDPlayerState.Pause)return false;
        MyState = TDPlayerState.Pause;
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe public bool Stop()
    {
        if (pDecoder == null)return false;
        if (MyState == TDPlayerState.Stop)return false;
        // Rewinds without clearing the canvas: the next MakeFrame outside play sees index 0 and
        // position 0 and builds frame 0 again.
        MyFrameIndex = 0;
        MyFramePosition = 0;
        DateTime now = DateTime.Now;
        MyFrameTime = now.Ticks;
        MyState = TDPlayerState.Stop;
        return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool WaitForFrame(int TimeOut)
    {
        int waitTime; long frameTime;
        Int64 now; DateTime current = DateTime.Now;
        now = current.Ticks;
        frameTime = MyFrameTime;
        if (now >= frameTime)
        { // no wait
            return true;
        }
        // Ticks to milliseconds: a frame due in 250,000 ticks gives 25 ms.
        waitTime = (int)((frameTime - now) / TimeSpan.TicksPerMillisecond); // in ms
        // With 25 ms to wait, a timeout of 30 sleeps 25 and returns true, while a timeout of 10
        // sleeps 10 and returns false so the caller can check again.
        if (TimeOut >= waitTime)
        {
            Thread.Sleep(waitTime);
            return true;
        }
        Thread.Sleep(TimeOut);
        return false;
    }

    public TDFrameState MakeFrame()
    {
        if (MyState != TDPlayerState.Play)
        {
            // 150000 ticks are 15 ms.
            MyFrameTime = MyFrameTime + 150000L; // move frame time so no wait happens outside play
            int index = MyFrameIndex;
            // Index 4 with position 3 means frame 3 is already on the canvas.
            if ( index - 1 == MyFramePosition )
            { // current frame already built
                return TDFrameState.Nothing;
            }
            // Index 4 with position 1 wipes the canvas and rebuilds frames 0 and 1, because frames
            // compose on top of earlier ones.
            if ( index > MyFramePosition )
            { // position moved back
                MyFrameIndex = 0;
                MyRenderTarget.Remove();
            }
            // build up to the active frame index
            index = MyFrameIndex;
            // Every frame has been built; nothing further can be composed.
            if (index == MyFrameCount)
            {
                return TDFrameState.Nothing;
            }
            // Builds the missing frames in order: index 3 with position 5 composes 3, 4 and 5 and
            // leaves MyFrameIndex at 6.
            if (index <= MyFramePosition)
            {
                do
                {
                    if ( !GetCurrentFrame(MyFrameIndex) )
                    {
                        return TDFrameState.Error;
                    }
                    MyFrameIndex = MyFrameIndex + 1;
                } while ( MyFrameIndex <= MyFramePosition );
            }
            return TDFrameState.Video;
        }
        // Past the last frame the canvas is removed and play wraps to frame 0; without Repeat it
        // stops and reports Ended instead.
        if (MyFrameIndex >= MyFrameCount)
        {
            MyRenderTarget.Remove();
            MyFrameIndex = 0;
            if ( !MyRepeat )
            { // no repeat
                MyFramePosition = 0;
                MyState = TDPlayerState.Stop;
                return TDFrameState.Ended;
            }
        }
        // load and update active frame
        if ( !GetCurrentFrame(MyFrameIndex) )
        {
            return TDFrameState.Error;
        }
        int current = MyFrameIndex;
        MyFramePosition = current;
        // The next due time is this frame's due time plus its delay, not now plus the delay, so
        // lateness in calling MakeFrame does not push later frames back.
        MyFrameTime = MyFrameDelay + MyFrameTime;
        MyFrameIndex = current + 1;
        return TDFrameState.Video;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    unsafe private bool OpenDecoderFromStream(TDMemoryPointer Memory)
    {
        // A null decoder is the only failure signal.
        pDecoder = TDAnimateDecoder.Open(Memory);
        return pDecoder != null;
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
        // MyScreenSize is taken before SetPixelAspectRatio changes MyWidth or MyHeight, so it
        // keeps the logical screen while Size becomes the display size.
        MyScreenSize = Size;
        SetPixelAspectRatio(aspect);
        return result;
    }

    /// <summary>
    /// Composes frame Index into the render target: frame 0 onto the back color, a later one
    /// after the last frame's disposal. Restoring to previous builds the canvas again from frame
    /// 0, leaving out the frames that restore to previous.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    unsafe private bool GetCurrentFrame(int Index)
    {
        Rectangle rect;
        TDAnimateDisposal disposal;
        long delay;
        ID2D1RenderTarget* pTarget = MyRenderTarget.pRenderTarget;
        if (pTarget == null)
        {
            return false;
        }
        // When the last frame restores to previous, the canvas is rebuilt from frame 0, because
        // the render target keeps no saved copy of earlier pixels.
        int i = Index > 0 && MyDisposal == TDAnimateDisposal.Previous ? 0 : Index;
        for (; i <= Index; i++)
        {
            IWICBitmapFrameDecode* pFrame = TDAnimateDecoder.GetFrame(pDecoder, i, out rect, out disposal, out delay);
            if (pFrame == null)
            {
                return false;
            }
            // Maps the frame rectangle from the logical screen to the display size.
            RectangleF canvasRect = TDAnimateDecoder.Scale(rect, MyScreenSize, Size);
            if (i == 0)
            {
                MyRenderTarget.Clear(MyBackColor);
            }
            else if (MyDisposal == TDAnimateDisposal.Background)
            {
                // The clip limits the clear to the previous frame's rectangle.
                pTarget->PushAxisAlignedClip(MyFrameRect);
                pTarget->Clear(MyBackColor);
                pTarget->PopAxisAlignedClip();
            }
            // An earlier frame that restores to previous counts as success without DrawFrame, yet
            // still updates MyFrameRect, MyDisposal and MyFrameDelay below.
            bool result = (i < Index && disposal == TDAnimateDisposal.Previous) || MyRenderTarget.DrawFrame(pFrame, canvasRect);
            // The frame is released whether it was drawn or not.
            pFrame->Release();
            if (!result)
            {
                return false;
            }
            // On failure these keep the previous frame's values.
            MyFrameRect = canvasRect;
            MyDisposal = disposal;
            MyFrameDelay = delay;
        }
        return true;
    }

    /// <summary>
    /// Draws SourceRectF of the composed frame into DestRectF of a 32-bit buffer; false when no
    /// animation is open.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public bool MakeFrameImage(IntPtr Memory, int MemoryWidth, int MemoryHeight, RectangleF DestRectF, RectangleF SourceRectF)
    {
        return MyRenderTarget.MakeFrameImage(MyVideoPosition, Memory, MemoryWidth, MemoryHeight, DestRectF, SourceRectF);
    }

    /// <summary>
    /// Frees the decoder and the canvas and forgets what an open set.
    /// </summary>
    unsafe public void Release()
    {
        if (pDecoder != null)
        {
            pDecoder->Release();
            pDecoder = null;
        }
        // MyRepeat, MyBackColor and MyFrameTime are not reset and carry over to the next open.
        MyRenderTarget.Release();
        MyFrameIndex = 0;
        MyFrameCount = 0;
        MyFramePosition = 0;
        MyFrameDelay = 0;
        MyLoopCount = 0;
        MyWidth = 0;
        MyHeight = 0;
        MyScreenSize = Size.Empty;
        MyPixelAspectRatio = 0;
        MyFileType = TDFileType.Unknown;
        MyDisposal = TDAnimateDisposal.None;
        MyState = TDPlayerState.Stop;
        MyFrameRect = RectangleF.Empty;
    }

    /// <summary>
    /// Both forms release the same way; the finalizer calls Release directly.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
    {
        Release();
    }

    /// <summary>
    /// SuppressFinalize keeps the finalizer from calling Release a second time.
    /// </summary>
    public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
}

}
