/*
 * Starts the effect-area creation on registration, but only if the object is visible at that
 * moment.
 */
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;


namespace SyreVel.Script
{
	public class OnStateCreateFxArea : CreateFxAreaBehavior
	{
		public override void RegisterEvents()
		{
			if (MyObject.IsVisible)
			{
				StartCreate();
			}
		}
	}
}
