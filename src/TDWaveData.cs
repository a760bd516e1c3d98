/*
 * Holds a whole RIFF WAVE file in one unmanaged buffer and exposes its format and sample data.
 * OpenSource loads a file, and the seven-argument Install writes a 44-byte header plus zeroed
 * data. Both end in Install(), which checks the RIFF and WAVE header and lets GetRiffHeader point
 * pHeader and pData inside the buffer. The format properties read those fields and return 0
 * without a header. ConvertToPCM builds a second wave in the wanted format and fills it through
 * ConvertSamples, which handles every width via GetSample and SetSample.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace ZendeLor
{
    public partial class TDWaveData : IDisposable
    {
        public unsafe bool HasData
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.pData != null;
            }
        }

        public unsafe bool HasMemory
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.pMem != null;
            }
        }

        /// <summary>
        /// Spans the whole buffer, header included, at MyByteSize bytes; its address stops being
        /// valid after Release.
        /// </summary>
        public unsafe TDMemoryPointer Memory
        {
            get
            {
                return new TDMemoryPointer(new IntPtr(this.pMem), (long)this.MyByteSize);
            }
        }

        public int ByteSize
        {
            get
            {
                return this.MyByteSize;
            }
        }

        public unsafe IntPtr Header
        {
            get
            {
                return new IntPtr(this.pHeader);
            }
        }

        /// <summary>
        /// Address of the first sample inside pMem; IntPtr.Zero until Install has found a data
        /// chunk.
        /// </summary>
        public unsafe IntPtr Data
        {
            get
            {
                return new IntPtr(this.pData);
            }
        }

        public int DataSize
        {
            get
            {
                return this.MyDataSize;
            }
        }

        public unsafe int AudioFormat
        {
            get
            {
                WAVEHEADER* header = this.pHeader;
                if (header == null)
                {
                    return 0;
                }
                return header->wFormatTag;
            }
        }

        public unsafe int NumChannels
        {
            get
            {
                WAVEHEADER* header = this.pHeader;
                if (header == null)
                {
                    return 0;
                }
                return header->wChannels;
            }
        }

        public unsafe int SampleRate
        {
            get
            {
                WAVEHEADER* header = this.pHeader;
                if (header == null)
                {
                    return 0;
                }
                return (int)header->dwSamplesPerSec;
            }
        }

        /// <summary>
        /// Counts whole sample frames in the data chunk: 176400 bytes of 16-bit stereo with
        /// BlockAlign 4 give 44100. A partial last frame is dropped, and a zero BlockAlign gives 0
        /// instead of dividing by zero.
        /// </summary>
        public unsafe int SampleCount
        {
            get
            {
                WAVEHEADER* header = this.pHeader;
                if (header != null)
                {
                    uint blockAlign = header->wBlockAlign;
                    if (blockAlign != 0)
                    {
                        return MyDataSize / (int)blockAlign;
                    }
                }
                return 0;
            }
        }

        public unsafe int ByteRate
        {
            get
            {
                WAVEHEADER* header = this.pHeader;
                if (header == null)
                {
                    return 0;
                }
                return (int)header->dwAvgBytesPerSec;
            }
        }

        public unsafe int BlockAlign
        {
            get
            {
                WAVEHEADER* header = this.pHeader;
                if (header == null)
                {
                    return 0;
                }
                return (int)header->wBlockAlign;
            }
        }

        public unsafe int BitsPerSample
        {
            get
            {
                WAVEHEADER* header = this.pHeader;
                if (header == null)
                {
                    return 0;
                }
                return (int)header->wBitsPerSample;
            }
        }

        /// <summary>
        /// Rounds bits up to whole bytes, so 12 bits give 2 and 24 give 3. GetSample, SetSample and
        /// ConvertToPCM pick the sample width from this value.
        /// </summary>
        public unsafe int BytePerSample
        {
            get
            {
                WAVEHEADER* header = this.pHeader;
                if (header == null)
                {
                    return 0;
                }
                return ((int)header->wBitsPerSample + 7) / 8;
            }
        }

        /// <summary>
        /// Gives the length in 100-nanosecond ticks, computed in long so the product with
        /// TicksPerSecond does not overflow. For example, 176400 bytes at 176400 bytes per second
        /// give 10,000,000 ticks, one second. Returns 0 without a header or with a zero ByteRate.
        /// </summary>
        public unsafe long Duration
        {
            get
            {
                WAVEHEADER* header = this.pHeader;
                if (header == null || header->dwAvgBytesPerSec == 0)
                {
                    return 0L;
                }
                return (long)MyDataSize * TimeSpan.TicksPerSecond / (long)header->dwAvgBytesPerSec;
            }
        }

        /// <summary>
        /// Same value as Duration, wrapped in a TimeSpan.
        /// </summary>
        public unsafe TimeSpan TimeSpan
        {
            get
            {
                WAVEHEADER* header = this.pHeader;
                if (header == null || header->dwAvgBytesPerSec == 0)
                {
                    return default(TimeSpan);
                }
                return new TimeSpan((long)MyDataSize * TimeSpan.TicksPerSecond / (long)header->dwAvgBytesPerSec);
            }
        }

        /// <summary>
        /// Drops the result of OpenSource, so check HasData to learn whether the file was
        /// installed.
        /// </summary>
        public TDWaveData(string FilePath)
        {
            this.OpenSource(FilePath);
        }

        public TDWaveData()
        {
        }

        private void ReleaseOnDispose()
        {
            this.Release();
        }

        private void ReleaseOnFinalize()
        {
            this.Release();
        }

        /// <summary>
        /// Walks the chunks after the 12-byte RIFF and WAVE header, pointing pHeader at the fmt
        /// chunk body and pData at the data chunk body, both inside pMem. Unknown chunks are
        /// skipped, and a later chunk with the same id replaces an earlier one.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool GetRiffHeader()
        {
            uint offset = 12u;
            byte* memory = this.pMem;
            uint byteSize = (uint)this.MyByteSize;
            // A buffer of 20 bytes or fewer holds no chunk, so this returns true with no pointers
            // set.
            if (byteSize <= 20u)
            {
                return true;
            }
            do
            {
                uint* chunk = (uint*)(memory + offset);
                uint chunkSize = chunk[1];
                // Each chunk starts with an id and a size, 8 bytes, before its body. A zero size
                // or a body reaching past the buffer ends parsing with false.
                offset += 8u;
                if (chunkSize == 0u || offset > byteSize || chunkSize > byteSize - offset)
                {
                    return false;
                }
                switch (*(int*)chunk)
                {
                    case 544501094:
                        // fmt
                        if (chunkSize < 16u)
                        {
                            return false;
                        }
                        pHeader = (WAVEHEADER*)(memory + offset);
                        break;
                    case 1414744396:
                        // LIST
                        break;
                    case 1635017060:
                        // data
                        pData = memory + offset;
                        this.MyDataSize = (int)chunkSize;
                        break;
                }
                // Bodies are padded to an even length: offset 20 plus a 15-byte chunk gives (20 +
                // 15 + 1) >> 1 << 1 = 36. The loop goes on while another 8-byte chunk header fits.
                offset = (offset + chunkSize + 1u) >> 1 << 1;
            }
            while (byteSize > offset + 8u);
            return true;
        }

        /// <summary>
        /// This conversion and the fifteen below all forward to ConvertSamples, which handles every
        /// width pairing itself; ConvertToPCM only uses them to select by source and target width.
        /// </summary>
        private void ConvertFrom1ByteTo1Byte(TDWaveData Data)
        {
            this.ConvertSamples(Data);
        }

        private void ConvertFrom1ByteTo2Byte(TDWaveData Data)
        {
            this.ConvertSamples(Data);
        }

        private void ConvertFrom1ByteTo3Byte(TDWaveData Data)
        {
            this.ConvertSamples(Data);
        }

        private void ConvertFrom1ByteTo4Byte(TDWaveData Data)
        {
            this.ConvertSamples(Data);
        }

        private void ConvertFrom2ByteTo1Byte(TDWaveData Data)
        {
            this.ConvertSamples(Data);
        }

        private void ConvertFrom2ByteTo2Byte(TDWaveData Data)
        {
            this.ConvertSamples(Data);
        }

        private void ConvertFrom2ByteTo3Byte(TDWaveData Data)
        {
            this.ConvertSamples(Data);
        }

        private void ConvertFrom2ByteTo4Byte(TDWaveData Data)
        {
            this.ConvertSamples(Data);
        }

        private void ConvertFrom3ByteTo1Byte(TDWaveData Data)
        {
            this.ConvertSamples(Data);
        }

        private void ConvertFrom3ByteTo2Byte(TDWaveData Data)
        {
            this.ConvertSamples(Data);
        }

        private void ConvertFrom3ByteTo3Byte(TDWaveData Data)
        {
            this.ConvertSamples(Data);
        }

        private void ConvertFrom3ByteTo4Byte(TDWaveData Data)
        {
            this.ConvertSamples(Data);
        }

        private void ConvertFrom4ByteTo1Byte(TDWaveData Data)
        {
            this.ConvertSamples(Data);
        }

        private void ConvertFrom4ByteTo2Byte(TDWaveData Data)
        {
            this.ConvertSamples(Data);
        }

        private void ConvertFrom4ByteTo3Byte(TDWaveData Data)
        {
            this.ConvertSamples(Data);
        }

        private void ConvertFrom4ByteTo4Byte(TDWaveData Data)
        {
            this.ConvertSamples(Data);
        }

        /// <summary>
        /// Converts this wave's samples into Data's format: sample width (8-bit unsigned, wider
        /// signed), channel count (extra channels averaged, missing ones repeated) and sample rate
        /// (nearest sample).
        /// </summary>
        private unsafe void ConvertSamples(TDWaveData Data)
        {
            int srcChannels = this.NumChannels, srcCount = this.SampleCount, srcRate = this.SampleRate;
            int dstChannels = Data.NumChannels, dstCount = Data.SampleCount, dstRate = Data.SampleRate;
            // A source with no channels or no samples leaves Data's zeroed data as it is.
            if (srcChannels == 0 || srcCount == 0) return;
            for (int i = 0; i < dstCount; i++)
            {
                // Picks the nearest source sample for output sample i, rounded by adding half the
                // target rate. From 44100 Hz to 22050 Hz, i = 3 gives (132300 + 11025) / 22050 =
                // 6; from 22050 Hz to 44100 Hz, i = 3 gives 88200 / 44100 = 2. The clamp keeps the
                // last outputs inside the source.
                int sample = (int)Math.Min(((long)i * srcRate + dstRate / 2) / dstRate, srcCount - 1);
                for (int channel = 0; channel < dstChannels; channel++)
                {
                    long sum = 0;
                    int count = 0;
                    // Output channel c averages source channel c % srcChannels and every
                    // dstChannels-th one after it. Stereo to mono averages 0 and 1, mono to stereo
                    // feeds channel 0 to both outputs, and six to two averages 0, 2, 4 and 1, 3,
                    // 5. The start is always below srcChannels, so count is at least 1.
                    for (int k = channel % srcChannels; k < srcChannels; k += dstChannels, count++)
                    {
                        sum += this.GetSample(k, sample);
                    }
                    // The sum is a long because adding several 32-bit scaled samples would
                    // overflow an int.
                    Data.SetSample(channel, i, (int)(sum / count));
                }
            }
        }

        /// <summary>
        /// A sample scaled to 32 bits.
        /// </summary>
        private unsafe int GetSample(int Channel, int Sample)
        {
            // 8-bit data is unsigned around 128, so 128 is subtracted before shifting and 255
            // becomes 127 << 24. The 2- and 3-byte formats are signed and shift into the top bits,
            // and any other width is read as a 4-byte int.
            switch (this.BytePerSample)
            {
                case 1: return (this.GetDataByte(Channel, Sample) - 128) << 24;
                case 2: return this.GetDataInt16(Channel, Sample) << 16;
                case 3: return this.GetDataInt24(Channel, Sample) << 8;
                default: return *(int*)(this.pData + this.BlockAlign * Sample + Channel * 4);
            }
        }

        /// <summary>
        /// Reverses GetSample: it keeps the top bytes of the 32-bit value and writes them low byte
        /// first.
        /// </summary>
        private unsafe void SetSample(int Channel, int Sample, int Value)
        {
            int bytes = this.BytePerSample;
            byte* p = this.pData + this.BlockAlign * Sample + Channel * bytes;
            // For 8 bits the top byte is moved back to unsigned by adding 128.
            if (bytes == 1)
            {
                *p = (byte)((Value >> 24) + 128);
                return;
            }
            for (int b = 0; b < bytes; b++)
            {
                // Byte b takes the bits from 32 - 8 * (bytes - b) upward, so with 3 bytes
                // 0x12345678 is stored as 0x56, 0x34, 0x12 and the low byte 0x78 is dropped.
                p[b] = (byte)(Value >> (32 - 8 * (bytes - b)));
            }
        }

        /// <summary>
        /// Reads a WAVE file into memory and installs it.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool OpenSource(string FilePath)
        {
            // Releasing first drops the previous wave even when the new load fails.
            this.Release();
            long byteSize = 0;
            this.pMem = TDFileMemory.LoadFile(FilePath, ref byteSize);
            // If Install then fails, the loaded bytes stay in pMem with no header or data pointer.
            this.MyByteSize = (int)byteSize;
            return this.Install();
        }

        /// <summary>
        /// Makes a new wave of DataSize bytes of silence in the given format: a 44-byte header
        /// (RIFF, WAVE, fmt, data) and the data, then installs it.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Install(TDSoundFormatTag FormatTag, int Channels, int SampleRate, int ByteRate, int BlockAlign, int BitsPerSample, int DataSize)
        {
            this.Release();
            // At least one data byte is required, which also keeps the buffer above the 44 bytes
            // Install() demands.
            if (DataSize < 1) return false;
            uint* words = (uint*)CRuntime.malloc((uint)DataSize + 44u);
            if (words == null) return false;
            words[0] = 1179011410u; // RIFF
            // The RIFF size counts everything after its first 8 bytes, so DataSize + 36 equals
            // total - 8, the value Install() checks.
            words[1] = (uint)DataSize + 36u;
            words[2] = 1163280727u; // WAVE
            words[3] = 544501094u; // fmt
            words[4] = 16u;
            // The 16-byte format body sits at byte 20, in words 5 to 8, right after the fmt id and
            // size.
            WAVEHEADER* header = (WAVEHEADER*)(words + 5);
            header->wFormatTag = (ushort)FormatTag;
            header->wChannels = (ushort)Channels;
            header->dwSamplesPerSec = (uint)SampleRate;
            header->dwAvgBytesPerSec = (uint)ByteRate;
            header->wBlockAlign = (ushort)BlockAlign;
            header->wBitsPerSample = (ushort)BitsPerSample;
            words[9] = 1635017060u; // data
            words[10] = (uint)DataSize;
            this.pMem = (byte*)words;
            this.MyByteSize = DataSize + 44;
            for (int i = 44; i < this.MyByteSize; i++) this.pMem[i] = 0;
            return this.Install();
        }

        /// <summary>
        /// Only pMem is freed; pHeader and pData point inside it, so they are just cleared. A
        /// second call finds null and only clears the fields again.
        /// </summary>
        public unsafe void Release()
        {
            byte* memory = this.pMem;
            if (memory != null)
            {
                CRuntime.free(memory);
                this.pMem = null;
            }
            this.pHeader = null;
            this.pData = null;
            this.MyDataSize = 0;
            this.MyByteSize = 0;
        }

        /// <summary>
        /// Revalidates whatever is in pMem and MyByteSize, clearing the pointers first so any
        /// failure leaves HasData false. It succeeds only when the RIFF and WAVE ids match, the
        /// RIFF size equals MyByteSize - 8, and both a fmt and a data chunk are found.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Install()
        {
            this.pHeader = null;
            this.pData = null;
            this.MyDataSize = 0;
            byte* memory = this.pMem;
            int myByteSize;
            if (memory != null && (myByteSize = this.MyByteSize) > 44)
            {
                uint* words = (uint*)memory;
                if (*words != 1179011410u)
                {
                    return false;
                }
                if (words[1] != myByteSize - 8)
                {
                    return false;
                }
                if (words[2] != 1163280727u)
                {
                    return false;
                }
                return this.GetRiffHeader() && !(this.pHeader == null) && !(this.pData == null);
            }
            return false;
        }

        /// <summary>
        /// Mixes 16-bit stereo samples from Memory into the data at byte Offset by averaging each
        /// pair: an existing 1000 and an incoming -3000 become -1000. Only 16-bit, 2-channel data
        /// with BlockAlign 4 is accepted.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool AddData(int Offset, IntPtr Memory, int Size)
        {
            if (this.pData == null)
            {
                return false;
            }
            if (Offset >= this.MyDataSize)
            {
                return false;
            }
            if (Memory.ToPointer() == null)
            {
                return false;
            }
            int blockAlign;
            WAVEHEADER* header = this.pHeader;
            if (header == null)
            {
                blockAlign = 0;
            }
            else
            {
                blockAlign = (int)header->wBlockAlign;
            }
            if (Size < blockAlign)
            {
                return false;
            }
            if (BitsPerSample != 16 || NumChannels != 2)
            {
                return false;
            }
            if (BlockAlign != 4)
            {
                return false;
            }
            // Offset must fall on a 4-byte sample frame, so 8 passes and 6 fails.
            if ((Offset / 4 << 2) != Offset)
            {
                return false;
            }
            int myDataSize = this.MyDataSize;
            // Size is clipped to the end of the data and must then be whole frames: Offset 8 and
            // Size 100 on 40 data bytes give Size 32.
            if (Offset + Size > myDataSize)
            {
                Size = myDataSize - Offset;
            }
            if ((Size / 4 << 2) != Size)
            {
                return false;
            }
            short* target = (short*)(this.pData + Offset);
            short* source = (short*)Memory.ToPointer();
            int count = Size / 2;
            if (0 < count)
            {
                short* write = target;
                // sourceOffset is the distance from target to source counted in shorts, so write +
                // sourceOffset moves through the source in step with write.
                long sourceOffset = source - write;
                int remaining = count;
                // The sum is done in int, so two shorts never overflow before halving, and the
                // division rounds toward zero.
                do
                {
                    *write = (short)((*(write + sourceOffset) + *write) / 2);
                    write++;
                    remaining--;
                }
                while (remaining > 0);
            }
            return true;
        }

        /// <summary>
        /// Reads the byte at blockAlign * Sample + Channel; an offset outside the data gives 0.
        /// </summary>
        public unsafe byte GetDataByte(int Channel, int Sample)
        {
            WAVEHEADER* header = this.pHeader;
            int blockAlign;
            if (header == null)
            {
                blockAlign = 0;
            }
            else
            {
                blockAlign = (int)header->wBlockAlign;
            }

            int offset = blockAlign * Sample + Channel;
            if (offset >= 0 && offset + 1 <= MyDataSize)
            {
                return this.pData[offset];
            }
            return 0;
        }

        /// <summary>
        /// Uses the same offset and bounds as GetDataByte, but reads the byte as signed.
        /// </summary>
        public unsafe sbyte GetDataInt8(int Channel, int Sample)
        {
            WAVEHEADER* header = this.pHeader;
            int blockAlign;
            if (header == null)
            {
                blockAlign = 0;
            }
            else
            {
                blockAlign = (int)header->wBlockAlign;
            }
            int offset = blockAlign * Sample + Channel;
            if (offset >= 0 && offset + 1 <= MyDataSize)
            {
                return ((sbyte*)this.pData)[offset];
            }
            return 0;
        }

        /// <summary>
        /// Channel * 2 picks the 16-bit slot within a frame; an offset outside the data gives 0.
        /// </summary>
        public unsafe short GetDataInt16(int Channel, int Sample)
        {
            int blockAlign;
            WAVEHEADER* header = this.pHeader;
            if (header == null)
            {
                blockAlign = 0;
            }
            else
            {
                blockAlign = (int)header->wBlockAlign;
            }
            int offset = Channel * 2 + blockAlign * Sample;
            if (offset >= 0 && offset + 2 <= MyDataSize)
            {
                return *(short*)(this.pData + offset);
            }
            return 0;
        }

        /// <summary>
        /// Assembles three little-endian bytes and sign-extends from bit 23; an offset outside the
        /// data gives 0.
        /// </summary>
        public unsafe int GetDataInt24(int Channel, int Sample)
        {
            int blockAlign;
            WAVEHEADER* header = this.pHeader;
            if (header == null)
            {
                blockAlign = 0;
            }
            else
            {
                blockAlign = (int)header->wBlockAlign;
            }
            int offset = blockAlign * Sample + Channel * 3;
            if (offset >= 0 && offset + 3 <= MyDataSize)
            {
                byte* sample = this.pData + offset;
                int value = (sample[2] * 256 + sample[1]) * 256 + (int)(*sample);
                // Bit 23 is the sign: bytes FF FF FF give 16777215, which becomes 8388607 -
                // 8388608 = -1.
                if ((value & 8388608) != 0)
                {
                    value = (value & 8388607) - 8388608;
                }
                return value;
            }
            return 0;
        }

        /// <summary>
        /// Returns a new PCM wave with the wanted channels, rate and bits. Returns null when this
        /// wave has no data or header, a parameter is out of range, Install fails, or either sample
        /// width is outside 1 to 4 bytes.
        /// </summary>
        public unsafe TDWaveData ConvertToPCM(TDSoundNumChannels Channels, TDSoundSampleRate Rate, TDSoundBitsPerSample Bits)
        {
            if (this.pData == null)
            {
                return null;
            }
            if (this.pHeader == null || this.SampleRate == 0)
            {
                return null;
            }
            if ((int)Channels < 1 || (int)Rate < 1 || (int)Bits < 2)
            {
                return null;
            }
            // Bits round up to bytes, so 12 bits are stored in 2-byte slots while the header still
            // says 12.
            int bytesPerSample = ((int)Bits + 7) / 8;
            int blockAlign = bytesPerSample * (int)Channels;
            // The output size keeps the duration: 44100 samples at 44100 Hz converted to 22050 Hz
            // stereo 16-bit gives 44100 * 22050 / 44100 = 22050 samples * 4 = 88200 bytes. A
            // result of 0 makes Install fail, so very short sources give null.
            long dataSize = (long)this.SampleCount * (long)((int)Rate) / (long)this.SampleRate * blockAlign;
            TDWaveData wave = new TDWaveData();
            if (!wave.Install(TDSoundFormatTag.PCM, (int)Channels, (int)Rate, blockAlign * (int)Rate, blockAlign, (int)Bits, (int)dataSize))
            {
                return null;
            }
            // Dispatches on source width (BytePerSample) and target width; every pair from 1 to 4
            // bytes ends in ConvertSamples.
            switch (BytePerSample - 1)
            {
                case 0:
                    switch (bytesPerSample - 1)
                    {
                        case 0:
                            this.ConvertFrom1ByteTo1Byte(wave);
                            return wave;
                        case 1:
                            this.ConvertFrom1ByteTo2Byte(wave);
                            return wave;
                        case 2:
                            this.ConvertFrom1ByteTo3Byte(wave);
                            return wave;
                        case 3:
                            this.ConvertFrom1ByteTo4Byte(wave);
                            return wave;
                        default:
                            break;
                    }
                    break;
                case 1:
                    switch (bytesPerSample - 1)
                    {
                        case 0:
                            this.ConvertFrom2ByteTo1Byte(wave);
                            return wave;
                        case 1:
                            this.ConvertFrom2ByteTo2Byte(wave);
                            return wave;
                        case 2:
                            this.ConvertFrom2ByteTo3Byte(wave);
                            return wave;
                        case 3:
                            this.ConvertFrom2ByteTo4Byte(wave);
                            return wave;
                        default:
                            break;
                    }
                    break;
                case 2:
                    switch (bytesPerSample - 1)
                    {
                        case 0:
                            this.ConvertFrom3ByteTo1Byte(wave);
                            return wave;
                        case 1:
                            this.ConvertFrom3ByteTo2Byte(wave);
                            return wave;
                        case 2:
                            this.ConvertFrom3ByteTo3Byte(wave);
                            return wave;
                        case 3:
                            this.ConvertFrom3ByteTo4Byte(wave);
                            return wave;
                        default:
                            break;
                    }
                    break;
                case 3:
                    switch (bytesPerSample - 1)
                    {
                        case 0:
                            this.ConvertFrom4ByteTo1Byte(wave);
                            return wave;
                        case 1:
                            this.ConvertFrom4ByteTo2Byte(wave);
                            return wave;
                        case 2:
                            this.ConvertFrom4ByteTo3Byte(wave);
                            return wave;
                        case 3:
                            this.ConvertFrom4ByteTo4Byte(wave);
                            return wave;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// Both branches call Release, so disposing and finalizing free the buffer the same way.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.Release();
                return;
            }
            this.Release();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Holds the whole RIFF file, owned by this object; Release frees it with CRuntime.free.
        /// </summary>
        private unsafe byte* pMem;

        /// <summary>
        /// Points inside pMem at the data chunk body and is never freed on its own.
        /// </summary>
        private unsafe byte* pData;

        /// <summary>
        /// Points inside pMem at the fmt chunk body.
        /// </summary>
        private unsafe WAVEHEADER* pHeader;

        /// <summary>
        /// Total size of pMem, header included.
        /// </summary>
        private int MyByteSize;

        /// <summary>
        /// Length in bytes of the data chunk body, as given by its chunk header.
        /// </summary>
        private int MyDataSize;
    }
}
