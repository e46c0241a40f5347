/*
 * Creates the configured objects once during Init, then marks the behavior done.
 */
using Microsoft.Xna.Framework;

namespace SyreVel.Script
{
	public class OnInitCreate : CreateObjectBehavior
	{
		public override void RegisterEvents()
		{
		}

		public override void Init()
		{
			base.Init();
			CreateObjectList();
			IsDone = true;
		}
	}
}
