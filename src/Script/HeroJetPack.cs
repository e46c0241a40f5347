/*
 * Controls the hero's ejected jet pack through three states. Eject lets the vertical part of the
 * launch velocity decay to zero. ControledByPlayer steers from input and keeps the pack inside the
 * camera view. LandingOnShip flies it back to the hero ship and destroys it on arrival. OnUpdate
 * drives everything each frame and calls ParseInput and CheckOutOfGameView outside the landing
 * state. While the hero is destroyed, a device key press either spawns a truck part or plays a
 * denied sound. Landing starts once the hero is alive again or a "land_on_ship" link arrives.
 */
using Microsoft.Xna.Framework;
using SyreVel.JnG;
using System;
namespace SyreVel.Script
{
	public class HeroJetPack : BehaviorScript
	{
		private enum StateEnum
		{
			Eject,
			ControledByPlayer,
			LandingOnShip
		}
		private HeroJetPack.StateEnum _state;
		/// <summary>
		/// Counts consecutive frames spent pushed against the left edge of the view; it resets once
		/// the jet pack is back inside.
		/// </summary>
		private int _stuckOnViewEdge;
		/// <summary>
		/// Set once a truck is spawned, so further key presses spawn nothing until the landing ends
		/// or is cancelled.
		/// </summary>
		private bool _isWaitingToShip;
		private PartData _truckData;
		private PartData _shellData;
		private PartData _callShipData;
		private GameObject _shellOutPart;
		/// <summary>
		/// Counts down only on frames with nonzero input, so the player must steer for 0.1 s before
		/// input alone ends the Eject state.
		/// </summary>
		private float _controlTimer;
		/// <summary>
		/// Cooldown that limits enemy contact to one self-hit and one effect every 0.2 s.
		/// </summary>
		private float _hitTimer;
		private PartData _coliEffectData;
		public override void Init()
		{
			base.Init();
			this._state = HeroJetPack.StateEnum.Eject;
			this._truckData = GameCore.GetPartData("hero_jet_pack_truck", true);
			this._shellData = GameCore.GetPartData("shot_shell", true);
			this._coliEffectData = GameCore.GetPartData("hero_jet_pack_coli_effect", true);
			this._callShipData = GameCore.GetPartData("hero_jet_pack_call_ship", true);
			this._shellOutPart = this.MyObject.GetChildByIdDeep("shell_out");
		}
		public override void RegisterEvents()
		{
			this.MyObject.OnUpdate += new GameObject.OnUpdateHandler(this.OnUpdate);
			this.MyObject.OnLink += new GameObject.OnLinkHandler(this.OnLink);
			this.MyObject.OnCollision += new GameObject.OnCollisionHandler(this.OnCollision);
			this.MyObject.OnHitBegin += new GameObject.OnHitBeginHandler(this.DoOnHitBegin);
			if (this.MyObject.MyHero == null)
			{
				// A jet pack created without a hero is tied to the first hero in the list.
				this.MyObject.MyHero = GameJnG.HeroList[0];
			}
			this._controlTimer = 0.1f;
			this._hitTimer = 0f;
		}
		private void OnCollision(GameObject myObject, GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
		{
			// Targets of class Man are hit for 1 and the method returns, so they never push the
			// jet pack back.
			if (collisionObject.TargetClass == TargetClass.Man)
			{
				collisionObject.Hit(1f, DamageTypeEnum.Collision, this.MyObject);
				return;
			}
			if (this._state == HeroJetPack.StateEnum.ControledByPlayer && (collisionObject.TargetClass & TargetClass.AllEnemy) != TargetClass.None)
			{
				// Enemies push the jet pack away along the contact normal at 400 on every contact,
				// while the damage below waits for _hitTimer.
				this.MyObject.SetVelocity(normal * 400f);
				if (this._hitTimer <= 0f)
				{
					this.MyLayer.CreateObjectByPartData(this._coliEffectData, contactPoint, this.MyObject.Scale, 0f, 1, false);
					this.MyObject.Hit(1f, DamageTypeEnum.Collision, collisionObject);
					this._hitTimer = 0.2f;
				}
			}
		}
		private void DoOnHitBegin(ref float damage, DamageTypeEnum damageType, GameObject hittingObject)
		{
			// The cheat flag and the shop menu zero the damage, and zero or negative damage ends
			// here without a text particle.
			if (JnG.Cheat.NoDamage || GameCore.IsShopMenuEnabled)
			{
				damage = 0f;
			}
			if (damage <= 0f)
			{
				return;
			}
			// With the panzer flag, every hit costs exactly 1; otherwise the global damage factor
			// scales it.
			if (this.MyObject.MyHero.IsZeldorPanzerEnabled)
			{
				damage = 1f;
			}
			else
			{
				damage *= (float)JnG.FactorManager.DamageToHeroFactor;
			}
			this.AddHPTextParticle(-damage, this.MyObject.WorldPosition);
		}
		private void ParseInput(float elapsedTime)
		{
			Vector2 vector = this.MyObject.MyHero.GetTargetVelocityByInput();
			if (GameJnG.IsTimeCompressorEnabled)
			{
				vector /= GameCore.TimeFactor;
			}
			// The first two checks together amount to the state being Eject. Because of
			// short-circuiting, the control timer only counts down on frames with input.
			if (this._state != HeroJetPack.StateEnum.ControledByPlayer && this._state == HeroJetPack.StateEnum.Eject && vector.Length() > 0f && Utils.ChangeValueToTarget(ref this._controlTimer, 0f, elapsedTime))
			{
				this._state = HeroJetPack.StateEnum.ControledByPlayer;
			}
			if (this._state == HeroJetPack.StateEnum.ControledByPlayer)
			{
				// The target includes the scroll speed, so with no input the jet pack moves along
				// with the scrolling level.
				vector += this.MyLayer.ScrollSpeed;
				Vector2 value = this.MyObject.Velocity;
				float num = 10000f;
				if (GameJnG.IsTimeCompressorEnabled)
				{
					num /= GameCore.TimeFactor;
					// Under the compressor, the step of 10000 per second is divided by TimeFactor
					// twice: with a TimeFactor of 2 and a 0.016 s frame, the velocity changes by
					// at most 40 per frame instead of 160.
					Utils.ChangeValueToTarget(ref value, vector, num * elapsedTime / GameCore.TimeFactor);
				}
				else
				{
					Utils.ChangeValueToTarget(ref value, vector, num * elapsedTime);
				}
				this.MyObject.SetVelocity(value);
			}
			if (this.MyObject.MyHero.IsDestroyed && !this._isWaitingToShip && (GameInput.KeyPressed(GameInput.KeyTypeEnum.PrimaryDevice, 0) || GameInput.KeyPressed(GameInput.KeyTypeEnum.SecondaryDevice, 0)))
			{
				// Ship recovery must have reached the ship's max HP. The truck is spawned on the
				// last main layer at z-order 999 and bound to the same hero. The call-ship child
				// is created with either outcome.
				if (this.MyObject.MyHero.ShipRecoveryValue >= this.MyObject.MyHero.GetShipMaxHP())
				{
					GameObject gameObject = this.MyLevel.LastMainLayer.CreateObjectByPartData(this._truckData, this.MyObject.WorldPosition, Vector2.One, 0f, 999, false);
					gameObject.MyHero = this.MyObject.MyHero;
					this._isWaitingToShip = true;
				}
				else
				{
					GameCore.PlaySound("menu_denied", 100f, 0f, false);
				}
				this.MyObject.CreateChildByPartData(this._callShipData, false);
			}
		}
		protected Particle AddHPTextParticle(float value, Vector2 position)
		{
			Color color;
			if (value >= 0f)
			{
				color = new Color(255, 220, 80);
			}
			else
			{
				color = new Color(255, 0, 0);
			}
			// Shows only the integer part of the magnitude: -3.7 becomes "H.I. -3" in red.
			return this.MyObject.MyLevel.AddTextParticle(string.Format("H.I. {0}{1}", (value > 0f) ? "+" : "-", (int)Math.Abs(value)), color, position);
		}
		protected void CheckOutOfGameView()
		{
			Vector2 position = GameCore.CurrentLevel.Camera.Position;
			// The view is 1920 by 1080 units from the camera position, and the X comparisons use
			// the camera X truncated to an int.
			if (this.MyObject.Position.X + (float)this.MyObject.VisibilityRect.Left < (float)((int)position.X))
			{
				// Because of the post-increment, the teleport path can first run on the twelfth
				// consecutive frame at the edge (counter 11 > 10), and only if the jet pack is
				// more than 20 units behind; until then it is just pushed onto the edge.
				if (this._stuckOnViewEdge++ > 10 && this.MyObject.Position.X + (float)this.MyObject.VisibilityRect.Left < (float)((int)position.X - 20))
				{
					Vector2 nearestSafePosition = this.MyObject.MyLevel.GetNearestSafePosition(this.MyObject.WorldPosition.X);
					// Shifts the camera's Y so the safe position's visibility rectangle fits in
					// the view. The camera position is then re-read before the jet pack is placed
					// at the left edge at the safe Y.
					if (nearestSafePosition.Y + (float)this.MyObject.VisibilityRect.Bottom >= this.MyObject.MyCamera.Position.Y + 1080f)
					{
						this.MyObject.MyCamera.Position.Y = nearestSafePosition.Y + (float)this.MyObject.VisibilityRect.Bottom - 1080f;
					}
					else if (nearestSafePosition.Y + (float)this.MyObject.VisibilityRect.Top <= this.MyObject.MyCamera.Position.Y)
					{
						this.MyObject.MyCamera.Position.Y = nearestSafePosition.Y + (float)this.MyObject.VisibilityRect.Top;
					}
					position = GameCore.CurrentLevel.Camera.Position;
					this.MyObject.SetPosition(new Vector2((float)((int)position.X - this.MyObject.VisibilityRect.Left), nearestSafePosition.Y));
				}
				else
				{
					this.MyObject.SetPosition(new Vector2((float)((int)position.X - this.MyObject.VisibilityRect.Left), this.MyObject.Position.Y));
				}
				// While pinned to the edge, the jet pack is never allowed to move slower than the
				// scroll.
				if (this.MyObject.VelocityX < GameCore.CurrentLevel.ScrollSpeed.X)
				{
					this.MyObject.VelocityX = GameCore.CurrentLevel.ScrollSpeed.X;
				}
			}
			else
			{
				this._stuckOnViewEdge = 0;
				if (this.MyObject.Position.X + (float)this.MyObject.VisibilityRect.Right > position.X + 1920f)
				{
					this.MyObject.SetPosition(new Vector2((float)((int)position.X + 1920 - this.MyObject.VisibilityRect.Right), this.MyObject.Position.Y));
					this.MyObject.VelocityX = GameCore.CurrentLevel.ScrollSpeed.X;
				}
			}
			// The top and bottom clamps also reset vertical velocity to the scroll speed. The
			// return after the top clamp skips the bottom check for that frame.
			if (this.MyObject.Position.Y + (float)this.MyObject.VisibilityRect.Top < position.Y)
			{
				this.MyObject.SetPosition(new Vector2(this.MyObject.Position.X, GameCore.CurrentLevel.Camera.Position.Y - (float)this.MyObject.VisibilityRect.Top));
				this.MyObject.VelocityY = GameCore.CurrentLevel.ScrollSpeed.Y;
				return;
			}
			if (this.MyObject.Position.Y + (float)this.MyObject.VisibilityRect.Bottom > position.Y + 1080f)
			{
				this.MyObject.SetPosition(new Vector2(this.MyObject.Position.X, position.Y + 1080f - (float)this.MyObject.VisibilityRect.Bottom));
				this.MyObject.VelocityY = GameCore.CurrentLevel.ScrollSpeed.Y;
			}
		}
		private void OnUpdate(float elapsedTime)
		{
			if (this.MyObject.MyHero.IsZeldorPanzerEnabled)
			{
				// MaxHP is reapplied every frame: with the panzer flag it is a tenth of the part's
				// value (50 becomes 5), otherwise the full value.
				this.MyObject.ChangeMaxHP(this.MyObject.PartData.MaxHP / 10L);
			}
			else
			{
				this.MyObject.ChangeMaxHP(this.MyObject.PartData.MaxHP);
			}
			// A ship that has come back while a truck is pending starts the landing and sets the
			// physics class to None.
			if (this._isWaitingToShip && !this.MyObject.MyHero.IsDestroyed)
			{
				this._state = HeroJetPack.StateEnum.LandingOnShip;
				this.MyObject.PhysClass = PhysClass.None;
			}
			if (this._state == HeroJetPack.StateEnum.Eject)
			{
				float num = this.MyObject.Velocity.Y;
				if (GameJnG.IsTimeCompressorEnabled)
				{
					// Under the compressor, the decay of 1500 per second is divided by TimeFactor
					// twice, as in ParseInput. Once the vertical speed reaches 0, control passes
					// to the player.
					Utils.ChangeValueToTarget(ref num, 0f, 1500f / GameCore.TimeFactor * elapsedTime / GameCore.TimeFactor);
				}
				else
				{
					Utils.ChangeValueToTarget(ref num, 0f, 1500f * elapsedTime);
				}
				this.MyObject.SetVelocity(this.MyObject.Velocity.X, num);
				if (num >= 0f)
				{
					this._state = HeroJetPack.StateEnum.ControledByPlayer;
				}
			}
			Utils.ChangeValueToTarget(ref this._hitTimer, 0f, elapsedTime);
			if (this._state != HeroJetPack.StateEnum.LandingOnShip)
			{
				this.ParseInput(elapsedTime);
				this.CheckOutOfGameView();
			}
			else if (this.MyObject.MyHero.IsDestroyed)
			{
				// If the hero is destroyed again before arrival, the landing is cancelled back to
				// player control and the JetPack physics class is restored.
				this._state = HeroJetPack.StateEnum.ControledByPlayer;
				this.MyObject.PhysClass = PhysClass.JetPack;
				this._isWaitingToShip = false;
			}
			else
			{
				float distance = Utils.GetDistance(this.MyObject.WorldPosition, this.MyObject.MyHero.MyObject.WorldPosition);
				// Within 20 units, the jet pack clears the hero's reference to it and destroys
				// itself.
				if (distance < 20f)
				{
					this.MyObject.MyHero.SetJetPackObject(null);
					this.MyObject.Destroy();
				}
				else
				{
					// Approach speed is 900, or five times the distance beyond 180 units: 300
					// units away gives 1500 and 100 gives 900. The hero's own velocity is added so
					// the gap still closes while the ship moves.
					Vector2 vector = Utils.GetVelocityVector2(Math.Max(900f, distance * 5f), this.MyObject.GetRotationToHero(this.MyObject.MyHero));
					if (GameJnG.IsTimeCompressorEnabled)
					{
						vector /= GameCore.TimeFactor;
					}
					vector += this.MyObject.MyHero.MyObject.Velocity;
					this.MyObject.SetVelocity(vector);
				}
			}
			// When the hero raises IsJetPackShellReady, one shell is thrown from the shell_out
			// child with a random velocity rotated by that child's rotation, plus scroll speed and
			// a random spin. Clearing the flag limits this to one shell per request.
			if (this.MyObject.MyHero.IsJetPackShellReady)
			{
				GameObject gameObject = this._shellOutPart.MyLayer.CreateObjectByPartData(this._shellData, this._shellOutPart.WorldPosition, this._shellOutPart.Scale, this._shellOutPart.WorldRotation, 1, true);
				gameObject.SetVelocity(this._shellOutPart.MyLevel.ScrollSpeed + Utils.RotateVector2(new Vector2((float)Utils.GetRandom(-80, -50, false), (float)Utils.GetRandom(-200, -280, false)), this._shellOutPart.WorldRotation));
				gameObject.SetRotationSpeedInDeg((float)Utils.GetRandom(-280, -400, false));
				this.MyObject.MyHero.IsJetPackShellReady = false;
			}
		}
		private void OnLink(GameObject senderobject, string linkName, int linkValue)
		{
			// The link is ignored while the jet pack is already landing.
			if (this._state != HeroJetPack.StateEnum.LandingOnShip && Utils.Equals(linkName, "land_on_ship"))
			{
				this._state = HeroJetPack.StateEnum.LandingOnShip;
				this.MyObject.PhysClass = PhysClass.None;
			}
		}
	}
}
