/*
 * Starts the state exit on an incoming link whose name is in link_in, or on any link when link_in
 * is unset. It matches like OnLinkBehavior but subscribes with no editor check.
 */
using Microsoft.Xna.Framework;
using System;

namespace SyreVel.Script
{
	public class OnLinkExit : ExitStateBehavior
	{
		private string[] _eventNameArray;

		public override void Init()
		{
			base.Init();

			_eventNameArray = ParamStringArray("link_in");
		}

		public override void RegisterEvents()
		{
			MyObject.OnLink += OnLink;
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
				return true;
			}

			return false;
		}

		private void OnLink(GameObject senderObject, string linkInEvent, int value)
		{
			if (IsMyEvent(linkInEvent))
			{
				StartExit();
			}
		}
	}
}
