using System;
using System.Drawing.Imaging;

namespace ZendeLor
{
    public partial class TDAnimateThumbnail : IDisposable
    {
        private unsafe IWICBitmapDecoder* pDecoder;
        private TDRenderTarget MyRenderTarget;

        private int MyFrameCount, MyWidth, MyHeight;
        private Single MyPixelAspectRatio;
        private uint MyBackColor;
        private TDFileType MyFileType;

        public Int32 FrameCount { get { return MyFrameCount; } }
        public Int32 Width { get { return MyWidth; } }
        public Int32 Height { get { return MyHeight; } }
        public Single PixelAspectRatio { get { return MyPixelAspectRatio; } }

        public uint BackColor { get { return MyBackColor; } set { MyBackColor = value; } }
        public TDFileType FileType { get { return MyFileType; } }

        //===============================================================================

        public TDAnimateThumbnail()
        {
            MyRenderTarget = new TDRenderTarget();
        }
        /// <summary>
        /// Runs only when Dispose was not called, since Dispose suppresses finalization.
        /// </summary>
        ~TDAnimateThumbnail()
        {
            Release();
        }
        //===============================================================================
        private unsafe void SetPixelAspectRatio(int PixelAspectRatio)
        {
            if (PixelAspectRatio != 0)
            {
                float PARf, PARi;
                PARi = PixelAspectRatio;
                PARf = System.Convert.ToSingle((PARi + 15) * 0.015625f);
                MyPixelAspectRatio = PARf;

                // The branch tests the raw integer, so every value of 2 or more divides the
                // height, and only values of 1 or below multiply the width.
                if (PARi > 1.0f)
                    MyHeight = System.Convert.ToInt32(MyHeight / PARf);
                else
                    MyWidth = System.Convert.ToInt32(MyWidth * PARf);
            }
        }

        #region "IDisposable Support"

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptionsAttribute]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Release();
            }
            else
            {
                Release();
            }
        }

        /// <summary>
        /// Both Dispose paths call Release. Finalization is then suppressed so the finalizer does
        /// not run Release a second time.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
