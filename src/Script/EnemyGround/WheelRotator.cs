/*
 * Spins wheel parts and fades dust parts according to how fast the object moves, both in the game
 * and in the editor. Init collects dust children named by a parameter list and wheels named
 * wheel_id plus a running number. Update turns each frame's travel distance into an angle step for
 * every wheel's Spine bone, and into a 0..1 factor that scales each dust part's alpha.
 */
using System;
using System.Collections.Generic;
using SyreVel;
using Microsoft.Xna.Framework;
using Spine;

namespace SyreVel.Script.EnemyGround
{
	public class WheelRotator : BehaviorScript
	{
		private System.Collections.Generic.List<GameObject> _wheelList;
		private System.Collections.Generic.List<GameObject> _dustList;
		private float _speedFactor;

		public override void RegisterEvents()
		{
			this.MyObject.OnUpdate += this.Update;
			this.MyObject.OnEditorUpdate += this.Update;
		}

		public override void Init()
		{
			base.Init();
			this._speedFactor = this.Param("speed_factor", 100f) / 100f;
			string[] dustPartList = this.ParamStringArray("dust_part");
			// The dust list is only allocated when the param array has entries; Update checks for
			// that before using it.
			if (!Utils.IsNullOrEmpty(dustPartList))
			{
				this._dustList = GameCore.Allocator.GetGameObjectList();
				foreach (string dustPartId in dustPartList)
				{
					GameObject dustObject = this.MyObject.GetMainPart().GetChildByIdDeep(dustPartId);
					if (dustObject != null)
						this._dustList.Add(dustObject);
				}
			}
			this._wheelList = GameCore.Allocator.GetGameObjectList();
			string wheelId = this.ParamString("wheel_id", "wheel");
			// Wheels must be numbered without gaps from 1: the search stops at the first missing
			// number and never goes past 10.
			for (int i = 0; i < 10; i++)
			{
				GameObject object1 = this.MyObject.GetMainPart().GetChildByIdDeep(string.Format("{0}{1}", wheelId, (i + 1)));
				if (object1 == null)
					break;
				this._wheelList.Add(object1);
			}
			if (this._wheelList.Count == 0)
				this.LogErr("No wheel part found (wheel_id = '{0}')", new object[] { wheelId });
		}

		private void Update(float elapsedTime)
		{
			// Distance moved this frame times the speed factor, negated when moving right. For
			// example, a velocity of (200, 0) over 0.016 with a factor of 1 gives -3.2.
			float speed = this.MyObject.Velocity.Length() * elapsedTime * (this.MyObject.Velocity.X > 0f ? -this._speedFactor : this._speedFactor);
			if (!Utils.IsNullOrEmpty(this._dustList))
				foreach (GameObject dustObject in this._dustList)
				{
					// Scales the state's alpha by the speed magnitude capped at 1: a state alpha
					// of 255 at a speed of 0.5 gives 127, and any speed of 1 or more shows full
					// dust.
					dustObject.Alpha = (byte)((float)dustObject.CurrentState.Color.A * Utils.Clamp(Math.Abs(speed), 0f, 1f));
					if (dustObject.Alpha == 0)
						dustObject.IsEnabled = false;
					else
						dustObject.IsEnabled = true;
				}
			if (!Utils.IsNullOrEmpty(this._wheelList))
			{
				// Mirrored objects reverse the spin, so the wheels still turn the way the body
				// travels.
				if (this.MyObject.Scale.X < 0f)
					speed *= -1f;
				foreach (GameObject wheelObject in this._wheelList)
					if (wheelObject.SpineConnector != null)
						wheelObject.SpineConnector.SetAngle(wheelObject.SpineConnector.GetAngle() - speed, false);
			}
		}
	}
}
