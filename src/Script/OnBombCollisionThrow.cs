/*
 * Gives every bomb the hero starts an "OnCollisionThrow" behavior. StartInSlot builds one
 * BehaviorData from the item's params with a fixed repeat_delay of 200, copying max_bounce and
 * min_bounce_speed (stored as min_speed) when present. OnBombStart, hooked to the hero's bomb
 * event, attaches a script built from that data to each bomb, then calls Init and RegisterEvents
 * on it.
 */
using SyreVel.JnG;
using System;
namespace SyreVel.Script
{
	public class OnBombCollisionThrow : ItemBehaviorScript
	{
		private BehaviorData _behData;
		public override void StartInSlot()
		{
			this.MyHero.OnBombStart += new Hero.OnShotStartHandler(this.OnBombStart);
			this._behData = new BehaviorData();
			this._behData.SetTypeName("OnCollisionThrow");
			this._behData.AddParametersFromItemBehaviorData(this.BehaviorData, this.MyItem.Level);
			this._behData.SetParam("repeat_delay", new float[]
			{
				200f
			});
			float[] value;
			if ((value = this.ParamArray("max_bounce")) != null)
			{
				this._behData.SetParam("max_bounce", value);
			}
			if ((value = this.ParamArray("min_bounce_speed")) != null)
			{
				this._behData.SetParam("min_speed", value);
			}
		}
		private void OnBombStart(GameObject go)
		{
			float[] floats = this._behData.GetFloats("bomb_damage_percent");
			if (floats != null && floats.Length != 0)
			{
				// A bomb_damage_percent param derives the bounce damage from the bomb's own
				// damage: 400 at 25 percent gives 100. The shared data is rewritten only when its
				// single stored value differs.
				float damageFactor = floats[0] / 100f;
				float bounceDamage = go.Damage * damageFactor;
				floats = this._behData.GetFloats("damage");
				if (floats == null || floats.Length != 1 || floats[0] != bounceDamage)
				{
					this._behData.SetParam("damage", new float[]
					{
						bounceDamage
					});
				}
			}
			BehaviorScript behaviorScript = go.AddBehaviorScript(this._behData, true);
			behaviorScript.Init();
			behaviorScript.RegisterEvents();
		}
	}
}
