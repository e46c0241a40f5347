/*
 * Drops bombs from a magazine whose size is batch_size and whose current count is kept on the
 * hero. While the item's button is down and a bomb remains, Update drops once per drop_delay. Once
 * reload_begin_delay has passed since the last drop, it adds one bomb per reload_delay until the
 * magazine is full. Each drop spawns one bomb, or two with the bomb duplicator, and hands every
 * bomb to the hero's DoOnBombStart. GetDropRate and TryGetParamSummary turn the same params into
 * summary figures.
 */
using Microsoft.Xna.Framework;
using SyreVel.JnG;
using System;
namespace SyreVel.Script
{
	public class ItemBomb : ItemBehaviorScript
	{
		private float _damage;
		private int _batchSize;
		private Vector2Range _startOffsetRange;
		private Vector2Range _startVelocityRange;
		private float _dropTimer;
		private float _dropDelay;
		private float _reloadTimer;
		private float _reloadDelay;
		private float _reloadBeginTimer;
		private float _reloadBeginDelay;
		private FloatRange _startRotationRange;
		private bool _hideBombDamage;
		protected PartData _bombData;
		public override void RecalculateParams()
		{
			// Delays are given in milliseconds and stored in seconds, so the default of 500
			// becomes 0.5.
			this._dropDelay = this.Param("drop_delay", 500f) / 1000f;
			this._reloadDelay = this.Param("reload_delay", 250f) / 1000f;
			this._reloadBeginDelay = this.Param("reload_begin_delay", 0f) / 1000f;
			// Angles are converted from degrees to radians; the default range is exactly 90
			// degrees.
			this._startRotationRange = this.ParamRange("start_angle", 90f, 90f) * 0.017453292f;
			this._damage = this.Param("damage", 0f);
			this._startOffsetRange = this.ParamVector2Range("start_offset");
			this._startVelocityRange = this.ParamVector2Range("start_speed", 0f, 100f);
			this._hideBombDamage = this.ParamBool("hide_bomb_damage", false);
			// Recalculating the params also restarts the drop and reload timers.
			this._dropTimer = 0f;
			this._reloadTimer = this._reloadDelay;
			this._reloadBeginTimer = this._reloadBeginDelay;
			this._batchSize = (int)this.Param("batch_size", 1f);
		}
		public override void RegisterEvents()
		{
			base.RegisterEvents();
			this.MyHero.OnApplyLoadout += new Hero.OnApplyLoadouthandler(this.OnApplyLoadout);
		}
		public override void StartInSlot()
		{
			base.StartInSlot();
			this._bombData = GameCore.GetPartData(this.ParamString("object_id", null), true);
			// The magazine size is pushed to the hero, and the magazine starts full.
			this.MyHero.MaxBombCount = this._batchSize;
			this.MyHero.CurrentBombCount = this.MyHero.MaxBombCount;
		}
		private void OnApplyLoadout()
		{
			this._dropTimer = 0f;
			this._reloadTimer = this._reloadDelay;
			// Applying a loadout empties the magazine, so bombs come back one per reload delay.
			this.MyHero.CurrentBombCount = 0f;
		}
		public override void Update(float elapsedTime)
		{
			if (this._dropTimer > 0f)
			{
				this._dropTimer -= elapsedTime;
			}
			if (this.MyItem.IsButtonDownAndReady && this._dropTimer <= 0f && this.MyHero.CurrentBombCount > 0f)
			{
				this._dropTimer = this._dropDelay;
				// Every drop restarts both reload timers, so refilling only begins after
				// reload_begin_delay plus reload_delay without a drop.
				this._reloadTimer = this._reloadDelay;
				this._reloadBeginTimer = this._reloadBeginDelay;
				for (int i = 0; i < (this.MyHero.IsBombDuplicatorEnabled ? 2 : 1); i++)
				{
					Vector2 vector = this.MyObject.WorldPosition + this._startOffsetRange.GetRandom() * this.MyHero.MyObject.WorldScale;
					if (this.MyHero.IsBombDuplicatorEnabled)
					{
						// With the duplicator, bomb 0 is shifted 10 to 50 units left and bomb 1 is
						// shifted 10 to 50 units right. Both also move up to 10 units vertically,
						// and their X speeds differ by 20.
						vector.X += Utils.GetRandom((-0.5f + (float)i) * 20f, (-0.5f + (float)i) * 100f);
						vector.Y += (float)Utils.GetRandom(-10, 10, false);
					}
					// Bombs are placed one z-order below the hero.
					GameObject gameObject = this.MyObject.MyLayer.CreateObjectByPartData(this._bombData, vector, this.MyObject.WorldScale, this.MyObject.WorldRotation + this._startRotationRange.GetRandom(), this.MyHero.MyObject.ZOrder - 1, true);
					// Damage scales with the hero's X scale and is truncated to a whole number.
					gameObject.Damage = (long)(this._damage * this.MyHero.MyObject.Scale.X);
					Vector2 randomVect = this._startVelocityRange.GetRandom() + this.MyLayer.MyLevel.ScrollSpeed;
					if (this.MyHero.IsBombDuplicatorEnabled)
					{
						randomVect.X += (-0.5f + (float)i) * 20f;
					}
					gameObject.SetVelocity(randomVect);
					gameObject.Init();
					gameObject.LevelInit();
					// Each bomb is fully initialized before DoOnBombStart, where item scripts such
					// as OnBombCollisionThrow attach behavior to it.
					this.MyHero.DoOnBombStart(gameObject);
				}
				// Only one bomb leaves the magazine per drop, even when the duplicator spawns two.
				this.MyHero.CurrentBombCount -= 1f;
			}
			if (this._reloadBeginTimer > 0f)
			{
				this._reloadBeginTimer -= elapsedTime;
			}
			if (this._reloadBeginTimer <= 0f)
			{
				if (this._reloadTimer > 0f)
				{
					this._reloadTimer -= elapsedTime;
				}
				// Adds one bomb per reload_delay while below the max. Outside the shop, each
				// refill plays a sound, and a different sound plays when the magazine becomes
				// full.
				if (this._reloadTimer <= 0f && this.MyHero.CurrentBombCount < this.MyHero.MaxBombCount)
				{
					this._reloadTimer = this._reloadDelay;
					this.MyHero.CurrentBombCount += 1f;
					if (!GameCore.IsShopMenuEnabled)
					{
						if (!GameCore.IsShopMenuEnabled && this.MyHero.CurrentBombCount == this.MyHero.MaxBombCount)
						{
							GameCore.PlaySound("hud_bomb_ready", 100f, 0f, false);
							return;
						}
						GameCore.PlaySound("hud_bomb_counter", 100f, 0f, false);
					}
				}
			}
		}
		public float GetDropRate()
		{
			int num = this._batchSize;
			// Bombs per second across a full cycle of n drops: (n-1) drop delays, the begin delay
			// and n reload delays. With n 3, drop 0.5, begin 0 and reload 0.25, this gives 3 /
			// 1.75 ≈ 1.71.
			return 1f / ((float)(num - 1) * this._dropDelay + this._reloadBeginDelay + this._reloadDelay * (float)num) * (float)num;
		}
		public override bool TryGetParamSummary(string name, out float value, out float finalValue)
		{
			if (this._hideBombDamage)
			{
				// With hide_bomb_damage set, bomb_damage still fills its outputs but returns
				// false, and dps reports the raw damage instead of a rate.
				if (Utils.Equals(name, "bomb_damage"))
				{
					value = this._damage;
					finalValue = value;
					return false;
				}
				if (Utils.Equals(name, "dps"))
				{
					value = this._damage;
					if (this.MyHero != null)
					{
						// The duplicator doubles finalValue, since each drop spawns two bombs.
						finalValue = value * (float)(this.MyHero.IsBombDuplicatorEnabled ? 2 : 1);
					}
					else
					{
						finalValue = value;
					}
					return true;
				}
			}
			else
			{
				if (Utils.Equals(name, "bomb_damage"))
				{
					value = this._damage;
					finalValue = value;
					return true;
				}
				if (Utils.Equals(name, "dps"))
				{
					value = this.GetDropRate() * this._damage;
					if (this.MyHero != null)
					{
						finalValue = value * (float)(this.MyHero.IsBombDuplicatorEnabled ? 2 : 1);
					}
					else
					{
						finalValue = value;
					}
					return true;
				}
			}
			if (Utils.Equals(name, "reload_delay"))
			{
				// The reported reload time is the begin delay plus one reload delay.
				value = this._reloadDelay + this._reloadBeginDelay;
				finalValue = value;
			}
			else if (Utils.Equals(name, "batch_size"))
			{
				value = (float)this._batchSize;
				finalValue = value;
			}
			else
			{
				return base.TryGetParamSummary(name, out value, out finalValue);
			}
			return true;
		}
	}
}
