/*
 * Scales the hero's jet with the hero's forward speed relative to the level scroll, measured in
 * the hero's own frame.
 */
using Microsoft.Xna.Framework.Graphics;
using SyreVel;
using Microsoft.Xna.Framework;
using SyreVel.JnG;

namespace SyreVel.Script
{
	public class HeroJetAnimator : BehaviorScript
	{
		private GameObject _heroMainObject;

		public override void RegisterEvents()
		{
			// _heroMainObject is assigned in Init, so Update is hooked only when Init ran before
			// this and the main part is a hero.
			if (_heroMainObject != null && _heroMainObject.IsHero) // _heroMainObject = null on editor
			{ 
				MyObject.OnUpdate += new GameObject.OnUpdateHandler(Update);
			}
		}

		public override void Init()
		{
			_heroMainObject = MyObject.GetMainPart();
		}

		public void Update(float elapsedTime)
		{
			Vector2 heroVelocity = Utils.RotateVector2(_heroMainObject.Velocity - _heroMainObject.MyLevel.ScrollSpeed, -_heroMainObject.Rotation);
			// Forward speed equal to MaxSpeed gives 1.2, standing still 0.9, and full reverse 0.6.
			// The clamp keeps the result within 0.2–1.2.
			float scale = Utils.Clamp(0.9f + 0.3f * heroVelocity.X / _heroMainObject.MyHero.MaxSpeed, 0.2f, 1.2f);
			MyObject.SetScale(MyObject.CurrentState.Scale.X * scale, MyObject.CurrentState.Scale.Y * scale);
		}
	}
}
