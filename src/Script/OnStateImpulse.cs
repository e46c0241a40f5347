/*
 * On registration applies one linear impulse with a random magnitude and angle. The impulse is
 * scaled by the object's scale and flipped along any axis where the scale is negative.
 */
using System;
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;


namespace SyreVel.Script
{
	public class OnStateImpulse : ExitStateBehavior
	{
		private FloatRange _impulseRange;
		private FloatRange _impulseRotationRange;
		private float _scaleFactor;


		// --------------------------------
		// Init
		// --------------------------------

		public override void Init()
		{
			base.Init();
			_impulseRange = ParamRange("impulse", 100);
			// The angle range is given in degrees and converted to radians by multiplying by
			// π/180.
			_impulseRotationRange = ParamRange("impulse_angle", 0) * (float)(Math.PI / 180);
			_scaleFactor = Param("scale_factor", 100) / 100f;
		}


		// --------------------------------
		// RegisterEvents
		// --------------------------------

		public override void RegisterEvents()
		{
			// Per axis the factor is 1 - (1 - |scale|) * scale_factor. For example, scale (-0.5,
			// 1) with factor 1 gives (0.5, 1), and the sign step below turns X into -0.5, so a
			// mirrored object pushes the other way.
			Vector2 scaleFactor = Vector2.One - ((Vector2.One - Utils.Abs(MyObject.Scale)) * _scaleFactor);
			if (MyObject.Scale.X < 0)
			{
				scaleFactor.X *= -1;
			}
			if (MyObject.Scale.Y < 0)
			{
				scaleFactor.Y *= -1;
			}

			MyObject.ApplyLinearImpulse(Utils.GetVelocityVector2(_impulseRange.GetRandom(), _impulseRotationRange.GetRandom()) * scaleFactor);
		}
	}
}
