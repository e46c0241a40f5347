/*
 * Shows a splash sprite on a water surface line for each hero. Init creates one wave object per
 * hero in the list. Each update enables, places and scales a hero's wave by how close the hero is
 * to the surface, and hides it otherwise.
 */
using Microsoft.Xna.Framework.Graphics;
using SyreVel;
using Microsoft.Xna.Framework;
using SyreVel.JnG;

namespace SyreVel.Script
{
	public class HeroWaterSurfaceWave : BehaviorScript
	{
		private float _surfaceY;
		private GameObject[] _waveArray; // object for every hero

		public override void Init()
		{
			base.Init();
			_surfaceY = Param("surface_y", 1000f);

			// Sized at Init, so Update's indexing relies on the hero list not growing afterwards.
			_waveArray = new GameObject[GameJnG.HeroList.Count];
			for (int i = 0; i < _waveArray.Length; i++)
			{
				_waveArray[i] = MyLayer.CreateObjectByPartData("hero_water_surface_wave", MyObject.Position, Vector2.One, 0f);
			}
		}

		public override void RegisterEvents()
		{
			MyObject.OnUpdate += new GameObject.OnUpdateHandler(Update);
		}

		public void Update(float elapsedTime)
		{
			for (int i = 0; i < GameJnG.HeroList.Count; i++) 
			{
				Hero hero = GameJnG.HeroList[i];
				if (hero != null && hero.MyObject != null)
				{
					GameObject heroWave = _waveArray[i];

					// At scale 1, a hero 60 units above the surface gives 1.3 − 0.5 = 0.8 and
					// shows a wave. 132 above gives 0.2 and hides it, and 120 below gives 2.3,
					// which also hides it.
					float wavePercent = hero.MyObject.Scale.X * 1.3f - ((_surfaceY - hero.MyObject.WorldPosition.Y) / 120);
					if (!hero.MyObject.IsAlive || wavePercent <= hero.MyObject.Scale.X * 0.2f || wavePercent > hero.MyObject.Scale.X * 1.35f)
					{
						heroWave.IsEnabled = false;
					} 
					else
					{
						heroWave.IsEnabled = true;
						// With scale 1 and 0.8, the wave sits 18 units left of the hero and 20
						// units above the surface line.
						heroWave.SetPosition(new Vector2(hero.MyObject.WorldPosition.X - 130 * hero.MyObject.Scale.X + 140 * wavePercent, _surfaceY - 20));
						heroWave.SetScale(wavePercent);
					}
				}
			}
		}
	}
}
