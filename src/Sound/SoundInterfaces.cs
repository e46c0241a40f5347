/*
 * Declares the audio contracts. ISoundSystem holds the global, sound and music volumes with their
 * factors, loads and plays music by file name, and starts sound effects from SoundData. It hands
 * back an ISound2D for each effect and can pause, resume or stop sounds, music or both. The
 * graphics import serves DrawDebugInfo only.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework.Graphics; // spriteBatch

namespace SyreVel.Sound
{
	public interface ISound2D
	{
		#region Variables
		float StartVolume { get; set; }
		float PlaybackSpeed { get; set; }
		bool IsLooped { get; set; }
		bool IsFinished { get; }
		#endregion

		#region Temporary
		void Stop();
		void SetVolume(float vol);
		void SetPan(float pan);
		#endregion
	}

	public interface ISoundSystem
	{
		#region Variables
		float GlobalVolume { get; set; }

		float SoundVolume { get; set; }
		float SoundVolumeFactor { get; set; }

		float MusicVolume { get; set; }
		float MusicVolumeFactor { get; set; }

		bool IsMusicPlaying { get; }

		string MusicFileName { get; }
		#endregion

		#region Methods
		void Init(System.IntPtr windowHandle);
		void Clear();

		bool LoadMusic(string fileName);
		void PlayMusic(bool isLooped);
		void StopMusic();

		/// <summary>
		/// Volume defaults to 1, pan to 0 and looping to off. The returned ISound2D lets the caller
		/// stop the sound or change its volume and pan later.
		/// </summary>
		ISound2D PlaySound(SoundData soundData, float volume = 1f, float pan = 0f, bool isLooped = false);
		int GetPlayingSoudsCount();

		void Pause();
		void Resume();

		void PauseAllSounds();
		void ResumeAllSounds();
		void StopAllSounds();

		void PauseMusic();
		void ResumeMusic();
		void StopAll();

		void SetAllSoundData(List<SoundData> list);

		void DrawDebugInfo(SpriteBatch spriteBatch, BitmapFont font);

		void Update(float elapsedTime);

		float GetMusicPositionInSec();
		void SetMusicPositionInSec(float sec);
		void PlayMusicFromPositionInSec(bool isLooped, float sec);
		#endregion

		void Destroy();
	}
}
