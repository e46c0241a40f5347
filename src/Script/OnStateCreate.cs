/*
 * Creates the configured object list on registration, but only when DoInEditor allows it.
 */
using Microsoft.Xna.Framework;
using SyreVel;
using SyreVel.JnG;


namespace SyreVel.Script
{
	public class OnStateCreate : CreateObjectBehavior
	{
		public override void RegisterEvents()
		{
			if (DoInEditor)
			{
				CreateObjectList();
			}
		}
	}
}
