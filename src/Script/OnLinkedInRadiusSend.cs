/*
 * Each update sends link_out with link_value directly to every linked object within radius of this
 * object. Each object reached is then removed from the linked list, so it is not sent to again.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class OnLinkedInRadiusSend : BehaviorScript
	{
		private float _radius;
		private int _value;
		private string _linkOut;

		public override void RegisterEvents()
		{
			MyObject.OnUpdate += OnUpdate;
		}

		public override void Init()
		{
			_linkOut = ParamString("link_out");
			_value = ParamInt("link_value");
			_radius = Param("radius");
		}

		private void OnUpdate(float elapsedTime)
		{
			if (MyObject.LinkedObjectList != null)
			{
				// Iterating backwards keeps the remaining indices valid while entries are removed.
				for (int i = MyObject.LinkedObjectList.Count - 1; i >= 0; i--)
				{
					GameObject go = MyObject.LinkedObjectList[i];

					if (Utils.GetDistance(go.WorldPosition, MyObject.WorldPosition) <= _radius)
					{
						go.DoOnLink(MyObject, _linkOut, _value);
						MyObject.LinkedObjectList.RemoveAt(i);
					}
				}
			}
		}
	}
}
