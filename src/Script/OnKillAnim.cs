/*
 * On kill, switches the object to a wreck Spine animation, optionally resetting first and locking
 * afterwards.
 */
namespace SyreVel.Script
{
	public class OnKillAnim : BehaviorScript
	{
		public override void RegisterEvents()
		{
			MyObject.OnKill += OnKill;
		}	

		public void OnKill()
		{
			int track = ParamInt("track");
			// A track of 0, which is also the default, means the part's own Spine track.
			if (track == 0)
			{
				track = MyObject.PartData.SpineTrack;
			}
			if (ParamInt("reset") != 0)
			{
				MyObject.ResetSpineAnim();
			}
			string name = ParamRandomString("name", "");
			// Without a name, main parts use "root/wreck" and other parts use their id plus
			// "/wreck", so id turret gives "turret/wreck".
			if (string.IsNullOrEmpty(name))
			{
				if (MyObject.IsMainPart)
				{
					name = "root/wreck";
				}
				else
				{
					name = MyObject.Id + "/wreck";
				}
			}

			MyObject.ResetSpineTrackOnDestroy = false;
			MyObject.SetSpineAnimation(track, name, true);
			if (ParamInt("lock") != 0)
			{
				MyObject.LockSpineAnim(true);
			}
		}
	}
}
