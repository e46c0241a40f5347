/*
 * On registration looks up the bone named by the bone parameter in the main part's Spine data and
 * connects the object to it. If the bone is not found, it logs an error naming the bone and the
 * main part instead.
 */
using SyreVel;
using SyreVel.JnG;

namespace SyreVel.Script
{
	public class OnStateConnectToBone : BehaviorScript
	{
		private string _boneName;


		// --------------------------------
		// RegisterEvents
		// --------------------------------

		public override void RegisterEvents()
		{	
			global::Spine.BoneData boneData = PartData.FindBoneDataByName(_boneName, MyObject.GetMainPart().PartData);
			if (boneData != null)
			{
				MyObject.ConnectBySpineData(boneData);
			}
			else
			{
				LogErr("Spine bone '{0}' not found in main part '{1}'", _boneName, MyObject.GetMainPart().Id);
			}
		}


		// --------------------------------
		// Init
		// --------------------------------

		public override void Init()
		{
			base.Init();
			_boneName = ParamString("bone", "undefined");
		}
	}
}
