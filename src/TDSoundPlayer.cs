/*
 * Part of a sound player that drives Media Foundation player objects through raw pointers. The
 * constructor starts Media Foundation and Dispose shuts it down at most once. The error, ended and
 * repeat flags live in a callback structure reached by pointer, so reading them gives false and
 * setting them does nothing until a callback exists. The memory overload of OpenSource checks the
 * pointer and size before wrapping them and passing them on.
 */
using System;
using System.Drawing.Drawing2D;

namespace ZendeLor
{
    public partial class TDSoundPlayer : IDisposable
    {
        private unsafe Player.IMFPMediaPlayer *pPlayer;
        private unsafe Player.IMFPMediaItem* pItem;
        private unsafe Player.IMFMediaSource* pSource;
        private unsafe TDSoundCallback* pCallback;
        private bool MyRepeat;
        private bool MyDisposed;
        private long MyDuration;
        private string MyFilePath;
        private TDMemoryPointer MyMemory;
        private TDPlayerState MyState;
        private TDDownloadMemory MyDownloadMemory;

        public unsafe bool HasHandle { get { if (pPlayer == null) return false; return true; } }
        /// <summary>
        /// The callback pointer is copied to a local before it is checked and dereferenced.
        /// </summary>
        public unsafe bool HasError { get { TDSoundCallback* CallbackPointer = pCallback; if (CallbackPointer == null) return false; return (*CallbackPointer).HasError; } set { TDSoundCallback* CallbackPointer = pCallback; if (CallbackPointer != null) (*CallbackPointer).HasError = value; } }
        public unsafe bool Ended { get { TDSoundCallback* CallbackPointer = pCallback; if (CallbackPointer == null) return false; return (*CallbackPointer).HasEnded; } set { TDSoundCallback* CallbackPointer = pCallback; if (CallbackPointer != null) (*CallbackPointer).HasEnded = value; } }
        /// <summary>
        /// Kept in MyRepeat as well, so the value survives while no callback exists; it is also
        /// pushed into the current callback when one exists.
        /// </summary>
        public unsafe bool Repeat { get { return MyRepeat; } set { MyRepeat = value; TDSoundCallback* CallbackPointer = pCallback; if (CallbackPointer != null) (*CallbackPointer).Repeat = value; } }
        public long Duration { get { return MyDuration; } }
        
        /// <summary>
        /// Write-only: setting it seeks the audio.
        /// </summary>
        public long Position { set { SetAudioPosition(value); } }

        public TDPlayerState State { get { return MyState; } }
        public TDMemoryPointer MemoryPointer { get { return MyMemory; } }
        public TDDownloadMemory DownloadMemory { get { return MyDownloadMemory; } }

        public TDSoundPlayer() : base()
        {
            // Paired with the MFShutdown calls in Dispose and the teardown methods.
            Player.MFStartup(131184, 0);

            // Playback repeats by default.
            MyRepeat = true;
        } // Create

        void Destroy()
        {
            Release();
            Player.MFShutdown();
        } // Destroy

        void FinalDestroy()
        {
            Release();
            Player.MFShutdown();
        } // FinalDestroy

        public bool OpenSource(IntPtr Memory, long MemorySize)
        {
            // Any earlier source is released even when the checks below reject the new one.
            Release();

            unsafe
            {
                if (Memory.ToPointer() == null) return false;
                if (MemorySize <= 0) return false;
            }

            TDMemoryPointer Pointer = new TDMemoryPointer(Memory, MemorySize);
            return OpenSource(Pointer);
        } // OpenSource

        public TDAudioFormatType GetAudioFormatType()
        {
            TDAudioFormatType a = default(TDAudioFormatType);
            // A failed GetAudioFormat reports None instead of a partly filled value.
            return (!GetAudioFormat(ref a)) ? TDAudioFormatType.None : a;
        } // GetAudioFormatType

        protected virtual void Dispose(bool Disposing)
        {
            // Media Foundation is shut down once, however often Dispose runs.
            if (MyDisposed) return;
            MyDisposed = true;
            // An explicit Dispose releases and shuts down directly; the other path does the same
            // through FinalDestroy.
            if (Disposing)
            {
                Release();
                Player.MFShutdown();
            }
            else FinalDestroy();
        } // Dispose

        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        } // Dispose
        #endregion
    } // class TDSoundPlayer
} // namespace ZendeLor
