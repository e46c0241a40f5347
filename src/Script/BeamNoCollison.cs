/*
 * Beam variant that casts its ray with an empty collision mask.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script 
{
	public class BeamNoCollison : BehaviorBeamBase
	{
		#region Init

		public override void Init()
		{
			base.Init();
			_hitTo = PhysClass.None;
		}

		#endregion
	}
}
