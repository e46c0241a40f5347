/*
 * Outside the editor, starts the exit if any hero has Zeldor panzer enabled; otherwise destroys
 * this object at registration.
 */
using SyreVel.JnG;

namespace SyreVel.Script 
{
	public class OnZeldorExit : ExitStateBehavior
	{
		#region Init
		public override void RegisterEvents()
		{
			if (!GameCore.IsEditorEnabled)
			{
				foreach (var hero in GameJnG.HeroList)
				{
					if (hero.IsZeldorPanzerEnabled)
					{
						StartExit();
						return;
					}
				}
				MyObject.Destroy();
			}
		}
		#endregion

	}
}
