/*
 * Holds one save slot's summary values with the heroes and game object built to show it. Destroy
 * releases the object and each hero's small ship and rigid body.
 */
namespace SyreVel.JnG
{
	public class SaveGameInfo
	{
		public int Number;
		public int Score;
		public bool Mia;
		public int Difficulty;
		public Hero Hero;
		public Hero Hero2;
		public GameObject MyObject;
		public GameModeEnum GameMode = GameModeEnum.Standard;
		public void Destroy()
		{
			GameObject myObject = this.MyObject;
			if (myObject != null)
			{
				myObject.Destroy();
			}
			Hero hero = this.Hero;
			if (hero != null)
			{
				hero.DestroySmallShip();
			}
			Hero hero2 = this.Hero;
			if (hero2 != null)
			{
				hero2.DestroyRigidBody();
			}
			Hero hero3 = this.Hero2;
			if (hero3 != null)
			{
				hero3.DestroySmallShip();
			}
			Hero hero4 = this.Hero2;
			if (hero4 == null)
			{
				return;
			}
			hero4.DestroyRigidBody();
		}
		/// <summary>
		/// Resets the summary values and drops the hero references without destroying them.
		/// MyObject and GameMode are kept.
		/// </summary>
		public void Clear()
		{
			this.Hero = null;
			this.Hero2 = null;
			this.Score = 0;
			this.Mia = false;
			this.Difficulty = 0;
		}
	}
}
