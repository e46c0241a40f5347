/*
 * On registration applies one angular impulse. Its size is a random pick from impulse in degrees,
 * converted to radians and scaled by the object's horizontal scale.
 */
using System;
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;


namespace SyreVel.Script
{
	public class OnStateAngularImpulse : ExitStateBehavior
	{
		private FloatRange _impulseRange;
		private float _scaleFactor;


		// ------------------------------------------------
		// Init
		// ------------------------------------------------

		public override void Init()
		{
			base.Init();

			_impulseRange = ParamRange("impulse", 100);
			_scaleFactor = Param("scale_factor", 100) / 100f;
		}


		// ------------------------------------------------
		// RegisterEvents
		// ------------------------------------------------

		public override void RegisterEvents()
		{
			// Gives 1 - (1 - |Scale.X|) * factor. With scale_factor 100 and Scale.X 0.5 the result
			// is 0.5. With scale_factor 0 it is always 1, so a smaller object gets a smaller
			// impulse only as far as the factor allows.
			float scaleFactor = 1 - ((1 - Math.Abs(MyObject.Scale.X)) * _scaleFactor);
			MyObject.ApplyAngularImpulse(Utils.DegToRad(_impulseRange.GetRandom() * scaleFactor));
		}
	}
}
