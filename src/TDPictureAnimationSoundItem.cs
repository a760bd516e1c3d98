/*
 * Ties a TDPictureAnimationSound to a per-item TDAnimateSoundMemory and an optional TDSoundPlayer.
 * Release works in a fixed order: the player first, then the pPosition buffer. It then drops the
 * Sound reference without releasing that sound.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace ZendeLor
{
	internal class TDPictureAnimationSoundItem : IDisposable
	{
		public TDPictureAnimationSound Sound;

		public TDAnimateSoundMemory Memory;

		public TDSoundPlayer Player;

		public TDPictureAnimationSoundItem(TDPictureAnimationSound Sound, TDAnimateSoundMemory Memory)
		{
			this.Sound = Sound;
			this.Memory = Memory;
		}

		public void Release()
		{
			TDSoundPlayer player = Player;
			if (player != null)
			{
				// The constructor does not set Player, so this step runs only if Player was
				// assigned from outside.
				player.Release();
				Player = null;
			}
			unsafe
			{
				TDAnimateSoundMemory memory = Memory;
				if (memory != null)
				{
					if (memory.pPosition != null)
					{
						CRuntime.free(memory.pPosition);
						memory.pPosition = null;
						// Both frame counters are zeroed only when pPosition was freed.
						memory.MyFrames = 0;
						memory.MyFrameCount = 0;
					}
				}
				Memory = null;
			}
			Sound = null;
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			Release();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
