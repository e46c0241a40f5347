/*
 * Describes one sound: its id, a default volume that scales every play, and a cap on how many
 * copies play at once. Loading is left to subclasses.
 */
using Microsoft.Xna.Framework.Content;

namespace SyreVel.Sound
{
	public class SoundData
	{
		public string Id;
		/// <summary>
		/// Multiplied into every volume set through Sound2DBass.SetVolume; 1 leaves the requested
		/// volume unchanged.
		/// </summary>
		public float DefaultVolume = 1;
		// Maximum allowed simultaneously playing instances of this sound
		public int MaxSimultaneous = 4;

		public SoundData(string id)
		{
			Id = id;
		}
		
		public virtual void LoadFromIniFile(IniFile iniFile, GameContent content)
		{
			
		}

		public virtual void LoadSample()
		{
		}

		public virtual void FreeSample()
		{
		}
	}
}
