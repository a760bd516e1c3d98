/*
 * Tests two animation stores. TDAnimateMemory frame records are encoded into a memory block,
 * decoded into a second instance and read back field by field. TDAnimateSoundMemory keeps one
 * value per frame; the tests set play and stop triggers, change the sound's length and copy the
 * state through bit and position memory.
 */
using System;
using Xunit;
using ZendeLor;

public class AnimateMemoryTests
{
    [Fact]
    public void FrameRecordsEncodeAndDecode()
    {
        using (var frames = new TDAnimateMemory(4))
        using (var copy = new TDAnimateMemory(4))
        {
            // Arguments are item, type, then values: type 1 takes a position, type 2 a position
            // and size, type 5 an index and position, and type 6 an index, position and size.
            frames.SetItemValues(0, 1, 10, 20);
            frames.SetItemValues(1, 2, 1, 2, 30, 40);
            frames.SetItemValues(2, 5, 7, 3, 4);
            frames.SetItemValues(3, 6, 9, 5, 6, 50, 60);
            long size = frames.GetFileMemorySize();
            using (ZendeLorMemory encoded = frames.GetFileMemory(ref size))
            {
                // Each record costs one byte plus two per value: 1+2*2=5, 1+4*2=9, 1+3*2=7 and
                // 1+5*2=11.
                Assert.Equal(5 + 9 + 7 + 11, size);
                Assert.True(copy.SetMemory(encoded.Memory, size));
            }
            TDAnimateMemoryValue v = copy.GetValue(3);
            Assert.Equal(new short[] { 6, 5, 6, 50, 60, 9 }, new short[] { v.Type, v.PosX, v.PosY, v.Width, v.Height, v.Index });
            v = copy.GetValue(2);
            Assert.Equal(new short[] { 5, 3, 4, 7 }, new short[] { v.Type, v.PosX, v.PosY, v.Index });
            Assert.Equal(10, copy.GetValue(0).PosX);
            Assert.Equal(40, copy.GetValue(1).Height);
        }
    }

    static int[] Table(TDAnimateSoundMemory sound)
    {
        // In the expected tables, -1 marks a frame without sound and other values count frames
        // since the trigger.
        var table = new int[sound.Frames];
        for (int i = 0; i < table.Length; i++) table[i] = sound.GetValue(i);
        return table;
    }

    [Fact]
    public void SoundTriggersPlayStopAndRoundTrip()
    {
        // Eight frames, and each sound lasts three of them.
        using (var sound = new TDAnimateSoundMemory(8, 3))
        using (var copy = new TDAnimateSoundMemory(8, 3))
        {
            sound.SetPlay(1);
            sound.SetPlay(5);
            Assert.Equal(new[] { -1, 0, 1, 2, -1, 0, 1, 2 }, Table(sound));
            // Frame 5 is cleared as well, so the stop removes the whole trigger whose sound covers
            // frame 6.
            sound.SetStop(6);
            Assert.Equal(new[] { -1, 0, 1, 2, -1, -1, -1, -1 }, Table(sound));
            sound.SetPlay(4);
            sound.SetFrameCount(2);
            Assert.Equal(new[] { -1, 0, 1, -1, 0, 1, -1, -1 }, Table(sound));
            Assert.Equal(new[] { 1, 4 }, sound.GetPositionArray());
            // This trigger must not survive the copy from bit memory.
            copy.SetPlay(7); // cleared by the bit memory
            Assert.True(copy.SetBitMemory(sound.GetBitMemory()));
            Assert.Equal(new[] { 1, 4 }, copy.GetPositionArray());
            Assert.True(copy.SetPositionMemory(sound.GetPositionMemory(), 2));
            Assert.Equal(new[] { 1, 4 }, copy.GetPositionArray());
        }
    }

    [Fact]
    public void StopKeepsTheSoundThatALaterTriggerCutShort()
    {
        using (var sound = new TDAnimateSoundMemory(8, 4))
        {
            sound.SetPositionArray(new[] { 1, 3 });
            // The trigger at 3 restarts the count, which cuts the first sound down to frames 1 and
            // 2.
            Assert.Equal(new[] { -1, 0, 1, 0, 1, 2, 3, -1 }, Table(sound));
            sound.SetStop(4);
            // The trimmed sound at 1 stays, but the trigger at 3, which covers frame 4, is dropped
            // entirely.
            Assert.Equal(new[] { -1, 0, 1, -1, -1, -1, -1, -1 }, Table(sound));
            sound.SetPositionArray(new[] { 1, 3 });
            sound.SetStop(3);
            Assert.Equal(new[] { -1, 0, 1, -1, -1, -1, -1, -1 }, Table(sound));
        }
    }
}
