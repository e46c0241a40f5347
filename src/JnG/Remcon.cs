/*
 * Runs a hero's remote hacking. Activate starts a shockwave whose radius and enemy cap grow with
 * level. Targets inside the radius are connected on the first update and again when the wave
 * reaches full size, and each RemconConnection then hacks its target over time. Update drives the
 * wave state (0 idle, 1 first scan, 2 growing, 3 fading, 4 done), drops connections whose targets
 * are gone or unusable, and keeps a hero effect and a looping sound in step with the hacking. The
 * static Init must run before use, because it loads the shared assets and RemconConnection's lock
 * data.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SyreVel.Font.BMFont;

namespace SyreVel.JnG
{
	public class Remcon
	{
		private int _waveState;
		private float _waveAlpha;
		private float _currRadius;
		private int _maxRadius;
		private int _maxCount;
		/// <summary>
		/// Set to -1 by Clear and to the hack level by Activate. Targets whose RemconLevel is above
		/// it are skipped.
		/// </summary>
		private int _level;
		/// <summary>
		/// Number of connections whose target is of an enemy class. It is compared against
		/// _maxCount.
		/// </summary>
		private int _connectedCount;
		private SpriteBatch _spriteBatch;
		private GameObject _heroEffectObject;
		private static SpriteAtlas _atlasWave;
		private static PartData _remconableEffectData;
		private static PartData _heroEffectData;
		private static BMFont _font;
		private static Vector2 _fontScale;
		private static string _hackingText;
		public List<RemconConnection> ConnectionList;
		public Hero MyHero;
		private Sound.ISound2D _soundHacking;
		public static void Init()
		{
			_atlasWave = GameCore.GetSpriteAtlas("shockwave", false);
			_remconableEffectData = GameCore.GetPartData("remcon_remconable_effect", true);
			_heroEffectData = GameCore.GetPartData("remcon_hero_efect", true);
			_font = GameCore.GetBMFont("level_font", true);
			_fontScale = new Vector2(0.38f, 0.38f);
			_hackingText = TextBundle.GetText("remcon_hacking");
			RemconConnection.Init();
		}
		public Remcon(Hero hero)
		{
			MyHero = hero;
			ConnectionList = new List<RemconConnection>();
			_spriteBatch = new SpriteBatch(GameCore.GraphicsDeviceStatic);
		}
		/// <summary>
		/// Destroying each connection also cancels the effect on targets that were already hacked
		/// and are still remconable.
		/// </summary>
		public void Clear()
		{
			ConnectionList.ForEach(delegate(RemconConnection c)
			{
				c.Destroy();
			});
			ConnectionList.Clear();
			GameObject heroEffectObject = _heroEffectObject;
			if (heroEffectObject != null)
			{
				heroEffectObject.Destroy();
			}
			_heroEffectObject = null;
			_maxRadius = 0;
			_maxCount = 0;
			_currRadius = 0f;
			_waveAlpha = 0f;
			_waveState = 0;
			_level = -1;
			_connectedCount = 0;
		}
		public void Activate(int level)
		{
			Clear();
			// For example, level 2 gives a radius of 500 and a cap of 3 enemy connections.
			this._maxRadius = 300 + level * 100;
			this._maxCount = level + 1;
			this._currRadius = 0f;
			this._waveState = 1;
			this._waveAlpha = 1f;
			this._level = level;
			MyHero.MyObject.PlaySound("remcon_activate", 100, false);
		}
		private bool IsConnected(GameObject go)
		{
			foreach (RemconConnection connection in ConnectionList)
			{
				if (connection.TargetObject == go)
				{
					return true;
				}
			}
			return false;
		}
		private int GetConnectedEnemyCount()
		{
			int count = 0;
			foreach (RemconConnection connection in ConnectionList)
			{
				if (DataUtils.IsEnemyTargetClass(connection.TargetObject.TargetClass))
				{
					count++;
				}
			}
			return count;
		}
		private void CreateConnection()
		{
			// The radius is scaled by the hero's world X scale. The returned list is handed back
			// to the allocator below, so it must not be kept.
			List<GameObject> targets = this.MyHero.MyObject.FindAllTargets((TargetClass)8760, (float)this._maxRadius * this.MyHero.MyObject.WorldScale.X, null, false);
			if (!Utils.IsNullOrEmpty<GameObject>(targets))
			{
				// Goes backwards so RemoveAt does not skip entries. Every candidate that passes
				// the filter gets a marker effect, even if it is not picked below.
				for (int i = targets.Count - 1; i >= 0; i--)
				{
					GameObject target = targets[i];
					if (!target.IsRemconable || target.PartData.RemconLevel > this._level || this.IsConnected(target))
					{
						targets.RemoveAt(i);
					}
					else
					{
						target.MyLayer.CreateObjectByPartData(_remconableEffectData, target.PartData.TargetOffset, Vector2.One, 0f, target.ZOrder + 1, false).ParentTransformation = target;
					}
				}
				// Existing enemy connections count toward the cap, so the second scan only fills
				// the slots still free.
				this._connectedCount = this.GetConnectedEnemyCount();
				while (targets.Count > 0 && this._connectedCount < this._maxCount)
				{
					int index = Utils.GetRandom(targets.Count - 1);
					GameObject targetObject = targets[index];
					RemconConnection connection = new RemconConnection(this.MyHero, targetObject);
					// Each connection already in the list lowers the speed by 0.1. At level 2 with
					// one connection: 0.5 + 0.2 - 0.1 = 0.6.
					connection.HackSpeed = 0.5f + (float)this._level * 0.1f;
					connection.HackSpeed -= (float)this.ConnectionList.Count * 0.1f;
					this.ConnectionList.Add(connection);
					targets.RemoveAt(index);
					this._connectedCount++;
				}
			}
			GameCore.Allocator.DeleteAliasingGameObjectList(targets);
			// Every eligible missile is connected, with no cap. Only enemy-class missiles lower
			// the speed of later ones.
			targets = this.MyHero.MyObject.FindAllTargets(TargetClass.MissileEnemy, (float)this._maxRadius * this.MyHero.MyObject.WorldScale.X, null, false);
			if (!Utils.IsNullOrEmpty<GameObject>(targets))
			{
				int enemyCount = 0;
				for (int j = targets.Count - 1; j >= 0; j--)
				{
					GameObject missile = targets[j];
					if (!missile.IsRemconable || missile.PartData.RemconLevel > this._level || this.IsConnected(missile))
					{
						targets.RemoveAt(j);
					}
					else
					{
						RemconConnection missileConnection = new RemconConnection(this.MyHero, missile);
						missileConnection.HackSpeed = 0.5f + (float)this._level * 0.1f;
						if (DataUtils.IsEnemyTargetClass(missileConnection.TargetObject.TargetClass))
						{
							missileConnection.HackSpeed -= (float)enemyCount * 0.1f;
							enemyCount++;
						}
						this.ConnectionList.Add(missileConnection);
					}
				}
			}
			GameCore.Allocator.DeleteAliasingGameObjectList(targets);
		}
		public void Update(float elapsedTime)
		{
			int waveState = this._waveState;
			switch (waveState)
			{
				// State 1 scans at once. State 2 grows the radius at 3000 per second, so 500 takes
				// about 0.17 s, then scans again at full size. State 3 fades the wave alpha at 5
				// per second.
				case 1:
					this.CreateConnection();
					this._waveState = 2;
					break;
				case 2:
					if (Utils.ChangeValueToTarget(ref this._currRadius, (float)this._maxRadius * this.MyHero.MyObject.WorldScale.X, elapsedTime * 3000f))
					{
						this.CreateConnection();
						this._waveState = 3;
					}
					break;
				case 3:
					if (Utils.ChangeValueToTarget(ref this._waveAlpha, 0f, elapsedTime * 5f))
					{
						this._waveState = 4;
					}
					break;
			}
			bool isHacking = false;
			bool isHackDone = false;
			for (int i = this.ConnectionList.Count - 1; i >= 0; i--)
			{
				RemconConnection connection = ConnectionList[i];
				// Connections are dropped when the target is destroyed, killed, inactive, hidden
				// or disabled, or when a finished hack's target is no longer remconable.
				if (connection.TargetObject.IsDestroyed || connection.TargetObject.IsKilled || !connection.TargetObject.IsActivated || !connection.TargetObject.IsVisible || !connection.TargetObject.IsEnabled || (connection.State == RemconStateEnum.HackDone && !connection.TargetObject.IsRemconable))
				{
					connection.Destroy();
					this.ConnectionList.RemoveAt(i);
				}
				else
				{
					if (connection.State == RemconStateEnum.Hacking)
					{
						isHacking = true;
					}
					else if (connection.State == RemconStateEnum.HackDone)
					{
						isHackDone = true;
					}
					connection.Update(elapsedTime);
				}
			}
			// The hero effect is full size while any hack runs and 0.6 when hacks are only
			// finished. The looping sound plays only while something is hacking.
			if (isHacking || isHackDone)
			{
				if (this._heroEffectObject == null || this._heroEffectObject.IsDestroyed)
				{
					this._heroEffectObject = this.MyHero.MyObject.MyLayer.CreateObjectByPartData(Remcon._heroEffectData, this.MyHero.MyObject.WorldPosition, Vector2.One, 0f, this.MyHero.MyObject.ZOrder + 1, false);
				}
				else
				{
					this._heroEffectObject.IsEnabled = true;
					this._heroEffectObject.SetPosition(this.MyHero.MyObject.WorldPosition);
				}
				if (isHacking)
				{
					this._heroEffectObject.SetScale(1f, 1f);
				}
				else
				{
					this._heroEffectObject.SetScale(0.6f, 0.6f);
				}
				if (isHacking && this._soundHacking == null)
				{
					this._soundHacking = this.MyHero.MyObject.PlaySound("remcon_hacking", 100, true);
				}
			}
			else if (this._heroEffectObject != null)
			{
				this._heroEffectObject.IsEnabled = false;
			}
			if (!isHacking && this._soundHacking != null)
			{
				this._soundHacking.Stop();
				this._soundHacking = null;
			}
		}
		public void Draw()
		{
			this._spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, new Matrix?(this.MyHero.MyObject.MyCamera.WorldMatrixMainLayer));
			if (this._currRadius > 0f && this._waveAlpha > 0f)
			{
				Transformation transformation = Transformation.CreateByPosition(this.MyHero.MyObject.WorldPosition);
				// Scales the frame so its width spans the wave's diameter. The green channel
				// follows the wave alpha.
				transformation.Scale = new Vector2(this._currRadius / (float)Remcon._atlasWave.GetFrameRectangle(0).Width * 2f);
				Remcon._atlasWave.DrawFrame(this._spriteBatch, 0, new Color(0, (int)(255f * this._waveAlpha), 0, 180), transformation, BlendModeEnum.Additive);
			}
			foreach (RemconConnection connection in ConnectionList)
			{
				if (connection.LockObject != null && !connection.LockObject.IsDestroyed && connection.State == RemconStateEnum.Hacking)
				{
					// Progress text is drawn 48 units above the lock object, as a whole
					// percentage.
					Remcon._font.Write(this._spriteBatch, string.Format("{0} {1} %", Remcon._hackingText, (int)(connection.HackPercent * 100f)), connection.LockObject.Position.X, connection.LockObject.Position.Y - 48f, Remcon._fontScale, Color.FromNonPremultiplied(0, 255, 0, 200), TextAlign.Center, 0, 1f, -1f, BlendModeEnum.Normal);
				}
				else if (connection.LockObject != null && !connection.LockObject.IsDestroyed && connection.State == RemconStateEnum.HackDone)
				{
					Remcon._font.Write(this._spriteBatch, (connection.TargetObject.RemconText != null) ? TextBundle.GetText(connection.TargetObject.RemconText) : "#E0987-HACKED", connection.LockObject.Position.X, connection.LockObject.Position.Y - 48f, Remcon._fontScale, Color.FromNonPremultiplied(0, 255, 0, 255), TextAlign.Center, 0, 1f, -1f, BlendModeEnum.Normal);
				}
			}
			this._spriteBatch.End();
		}
	}
}
