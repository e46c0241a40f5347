/*
 * Base for behaviors that react to incoming links. It subscribes to the object's link event
 * outside the editor, or in the editor when _doInEditor is set. It forwards each event whose name
 * matches a link_in entry to the subclass's DoAction.
 */
using System;

namespace SyreVel.Script
{
	public abstract class OnLinkBehavior : BehaviorScript
	{
		protected string[] _eventNameArray;

		public override void Init()
		{
			base.Init();

			_eventNameArray = ParamStringArray("link_in");
		}

		public override void RegisterEvents()
		{
			if (!GameCore.IsEditorEnabled || _doInEditor)
			{
				MyObject.OnLink += OnLink;
			}
		}

		private bool IsMyEvent(string eventName)
		{
			if (_eventNameArray != null)
			{
				foreach (string str in _eventNameArray)
				{
					if (Utils.Equals(str, eventName))
					{
						return true;
					}
				}
			}
			else
			{
				// Without link_in, every incoming event counts as a match.
				return true;
			}

			return false;
		}

		public void OnLink(GameObject senderObject, string linkInEvent, int value)
		{
			if (IsMyEvent(linkInEvent))
			{
				DoAction(senderObject, linkInEvent, value);
			}
		}

		protected abstract void DoAction(GameObject senderObject, string linkIn, int linkValue);
	}
}
