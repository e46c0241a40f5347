/*
 * Beam variant whose ray collides with heroes, harmful enemies, vehicles of both sides and
 * jetpacks.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script 
{
	public class BeamEnemy : BehaviorBeamBase
	{
		#region Init

		public override void Init()
		{
			base.Init();
			_hitTo = PhysClass.Hero | PhysClass.HarmEnemy | PhysClass.VehicleFriend | PhysClass.VehicleEnemy | PhysClass.JetPack;
		}

		#endregion
	}
}
