using System;
using System.Threading;
using static ZendeLor.ZendeLorMediaFoundation;

namespace ZendeLor
{
    public partial class TDInternetStreamThread
    {
        /// <summary>
        /// The read block asks for Size bytes from offset Position of the download. Waits until
        /// the download holds them (or all it will hold) or either block is cancelled, copies them
        /// into the read block's data, moves its Position past them and sets its Size to the bytes
        /// copied; then completes the result, E_ABORT when cancelled first.
        /// </summary>
        private unsafe void ThreadWork()
        {
            long Offset = pRead->Position;
            long End = Math.Min(Offset + pRead->Size, pDownload->Size);
            while (pDownload->Position < End && !pDownload->Cancel && !pRead->Cancel)
                Thread.Sleep(1);
            long Count = Math.Max(End - Offset, 0);
            int hr = S_OK;
            if (pDownload->Position < End)
            {
                Count = 0;
                hr = E_ABORT;
            }
            Buffer.MemoryCopy(pDownload->pData + Offset, pRead->pData, Count, Count);
            pRead->Position = Offset + Count;
            pRead->Size = Count;
            pResult->SetStatus(hr);
            MFInvokeCallback(pResult);
        }
    }
}
