/*
 * Wraps one already created BASS channel as a 2D sound. Volume combines the sound's DefaultVolume
 * with a 0–100 per-call volume. Pan, looping, finished state and stopping all go straight to the
 * channel handle.
 */
using ManagedBass;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;

namespace SyreVel.Sound
{
	public class Sound2DBass : ISound2D
	{
		SoundData _soundData;
		int _bassChannel;
		float _startVolume;
		GameObject _myObject;

		public Sound2DBass(int bassChannel, SoundData data, float volume)
		{
			_soundData = data;
			_bassChannel = bassChannel;

			StartVolume = volume;
			// The channel is given its volume as soon as the wrapper exists, so the sound never
			// plays at the channel's own default level.
			SetVolume(StartVolume);
		}

		public float StartVolume
		{
			get
			{
				return _startVolume;
			}
			set
			{
				_startVolume = value;
			}
		}

		public void SetVolume(float vol)
		{
			// Scales a 0–100 volume by the sound's default. For example, DefaultVolume 0.8 and vol
			// 50 give 0.8 * 50 / 100 = 0.4.
			Bass.ChannelSetAttribute(_bassChannel, ChannelAttribute.Volume, _soundData.DefaultVolume * vol / 100f);
		}

		public void SetPan(float pan)
		{
			Bass.ChannelSetAttribute(_bassChannel, ChannelAttribute.Pan, pan);
		}

		public bool IsFinished
		{
			get
			{
				// Only the Stopped state counts as finished; a paused or stalled channel still
				// reports false.
				if (Bass.ChannelIsActive(_bassChannel) == ManagedBass.PlaybackState.Stopped)
				{
					return true;
				}
				return false;
			}
		}

		public bool IsLooped
		{
			get
			{
				// A mask of Default changes no flags, so this call only reads the current flags to
				// test the Loop bit.
				if ((Bass.ChannelFlags(_bassChannel, BassFlags.Default, BassFlags.Default) & BassFlags.Loop) != 0)
					return true;
				return false;
			}
			set
			{
				if (value)
				{
					// Passing Loop as the mask touches only the loop bit. Flags Loop sets it, and
					// Default (zero) clears it.
					Bass.ChannelFlags(_bassChannel, BassFlags.Loop, BassFlags.Loop);
				}
				else
				{
					Bass.ChannelFlags(_bassChannel, BassFlags.Default, BassFlags.Loop);
				}
			}
		}

		public float PlaybackSpeed
		{
			get
			{
				return 1f;
			}
			set
			{
			}
		}

		public void Stop()
		{
			Bass.ChannelStop(_bassChannel);
		}
	}
}
