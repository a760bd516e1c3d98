/*
 * Starts a new thread that runs ThreadWork on a fresh TDInternetStreamThread holding the two
 * DOWNLOADMEMORY pointers and the IMFAsyncResult pointer.
 */
using System.Runtime.InteropServices;
using System.Threading;
using static ZendeLor.ZendeLorMediaFoundation;

namespace ZendeLor
{
    public partial class TDInternetStreamThread
    {
        [return: MarshalAs(UnmanagedType.U1)]
        internal unsafe static bool Run(DOWNLOADMEMORY* pRead, DOWNLOADMEMORY* pDownload, IMFAsyncResult* pResult)
        {
            if (pRead != null && pDownload != null && pResult != null)
            {
                // The thread is not joined, so Run returns true as soon as it starts; any null
                // pointer gives false with no thread.
                new Thread(new ThreadStart(new TDInternetStreamThread
                {
                    pRead = pRead,
                    pDownload = pDownload,
                    pResult = pResult
                }.ThreadWork)).Start();
                return true;
            }
            return false;
        }

        public TDInternetStreamThread()
        {
        }

        private unsafe DOWNLOADMEMORY* pRead;

        private unsafe DOWNLOADMEMORY* pDownload;

        private unsafe IMFAsyncResult* pResult;
    }
}
