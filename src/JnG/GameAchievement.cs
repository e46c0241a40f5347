/*
 * Holds one achievement's name, description and achieved flag. Its enum id is fixed at
 * construction and can also be read as the enum member's name through IdStr.
 */
namespace SyreVel.JnG
{
    //-----------------------------------------------------------------------------
    // GameAchievement
    //-----------------------------------------------------------------------------
    public class GameAchievement
    {
        // Members
        public string Name;
        public string Description;
        public GameAchievementEnum Id { get; private set; }
        public string IdStr
        {
            get
            {
                return this.Id.ToString();
            }
            private set { this.IdStr = value; }
        }
        public bool IsAchieved;

        // Constructor
        public GameAchievement(GameAchievementEnum id)
        {
            this.Id = id;
        }
    }
}
