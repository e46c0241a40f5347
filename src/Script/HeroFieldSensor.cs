/*
 * Forwards the sensor's collision and separation events to the hero's field handlers on the main
 * part, which Init finds; Init must run before any collision arrives.
 */
using Microsoft.Xna.Framework.Graphics;
using SyreVel;
using Microsoft.Xna.Framework;
using SyreVel.JnG;

namespace SyreVel.Script
{
	public class HeroFieldSensor : BehaviorScript
	{
		protected GameObject _heroMainObject;

		public override void Init()
		{
			base.Init();
			_heroMainObject = MyObject.GetMainPart();
		}

		public override void RegisterEvents()
		{
			MyObject.OnCollision += new GameObject.OnCollisionHandler(OnCollision);
			MyObject.OnSeparation += new GameObject.OnGameObjectEventHandler(OnSeparation);
		}

		private void OnCollision(GameObject myObject, GameObject collisionObject, Vector2 contactPoint, Vector2 normal)
		{
			_heroMainObject.MyHero.DoOnFieldCollision(collisionObject, contactPoint, normal);
		}

		private void OnSeparation(GameObject go)
		{
			_heroMainObject.MyHero.DoOnFieldSeparation(go);
		}
	}
}
