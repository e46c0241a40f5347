/*
 * Rebuilds leaderboard rows from a packed integer details array and shows them as small hero
 * ships. LeaderboardEntry.ParseDetails reads the header, builds one or two LeaderboardPlayer
 * heroes with ship skin, parts and wing offset, and decodes their names. Prepare then creates the
 * row object and attaches the ships, and Destroy tears it all down. Prepare expects ParseDetails
 * to have created Player1 first.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SyreVel.JnG
{
    //-----------------------------------------------------------------------------
    // LeaderboardPlayer
    //-----------------------------------------------------------------------------
    public class LeaderboardPlayer
    {
        // Members
        public Hero MyHero;

        // Methods
        void AddPartMapEntry(PartMap partMap, string choiceId, int numId, int idIndex)
        {
            // If the choice is not found, nothing is added; a variant index out of range falls
            // back to the first id in the choice's list.
            HeroPartChoiceItem choice = GameJnG.GetHeroPartChoiceByNumId(choiceId, numId);
            if (choice != null)
            {
                if (idIndex >= 0 && idIndex < choice.IdList.Count)
                {
                    partMap.AddItem(choiceId, choice.IdList[idIndex]);
                }
                else
                {
                    partMap.AddItem(choiceId, choice.IdList[0]);
                }
            }
        }

        /// <summary>
        /// Reads 15 consecutive ints from startIndex: face number, camouflage index, six
        /// numeric-id/variant pairs for the parts in the order below, and at startIndex + 14 the
        /// wing distance in percent (e.g. 35 becomes 0.35). Player 1 starts at 3 and player 2 at
        /// 18.
        /// </summary>
        public void ParsePlayerDetails(int[] details, int startIndex)
        {
            // Create hero
            this.MyHero = new Hero();
            this.MyHero.FaceNumber = details[startIndex]; // Face sprite animation
            HeroShip shipEntity = new HeroShip("ship");
            this.MyHero.SetShip(shipEntity);

            // Camouflage
            int camouflageIndex = details[startIndex + 1];
            // An out-of-range camouflage index falls back to the first camouflage id.
            if (camouflageIndex >= 0 && camouflageIndex < GameJnG.HeroCamouflageIdList.Count)
            {
                shipEntity.PartMap.SkinId = GameJnG.HeroCamouflageIdList[camouflageIndex];
            }
            else
            {
                shipEntity.PartMap.SkinId = GameJnG.HeroCamouflageIdList[0];
            }

            // Parts
            this.AddPartMapEntry(shipEntity.PartMap, "body", details[startIndex + 2], details[startIndex + 3]);
            this.AddPartMapEntry(shipEntity.PartMap, "body/nose", details[startIndex + 4], details[startIndex + 5]);
            this.AddPartMapEntry(shipEntity.PartMap, "body/side_front", details[startIndex + 6], details[startIndex + 7]);
            this.AddPartMapEntry(shipEntity.PartMap, "body/side_front/wing", details[startIndex + 8], details[startIndex + 9]);
            this.AddPartMapEntry(shipEntity.PartMap, "body/rudder", details[startIndex + 10], details[startIndex + 11]);
            this.AddPartMapEntry(shipEntity.PartMap, "body/jet", details[startIndex + 12], details[startIndex + 13]);
            // All others automatic

            // Wing/body distance
            shipEntity.PartMap.PartOffsetXPercentages["side_front"] = details[startIndex + 14] / 100f;
        }

        /// <summary>
        /// Once MyHero is null, calling this again does nothing.
        /// </summary>
        public void Destroy()
        {
            if (this.MyHero != null)
            {
                this.MyHero.DestroySmallShip();
                this.MyHero = null;
            }
        }
    }

    //-----------------------------------------------------------------------------
    // LeaderboardEntry
    //-----------------------------------------------------------------------------
    public class LeaderboardEntry
    {
        // Members
        public int PlayerCount;
        public int Difficulty;
        public int StageNumber;
        public string UserName;
        public int Rank;
        public int Score;
        /// <summary>
        /// Packed layout: [0] player count, [1] difficulty, [2] stage, [3..17] player 1, [18..32]
        /// player 2, [48..63] name characters.
        /// </summary>
        public int[] DetailsArray;

        public bool IsMyUser; // Is my entry?

        // Objects
        public GameObject MyObject;
        public LeaderboardPlayer Player1;
        public LeaderboardPlayer Player2;

        /// <summary>
        /// The players' ships are destroyed before the row object they were attached to. The fields
        /// are nulled, so a second call does nothing.
        /// </summary>
        public void Destroy()
        {
            if (this.Player1 != null)
            {
                this.Player1.Destroy();
                this.Player1 = null;
            }
            if (this.Player2 != null)
            {
                this.Player2.Destroy();
                this.Player2 = null;
            }

            if (this.MyObject != null)
            {
                this.MyObject.Destroy();
                this.MyObject = null;
            }
        }

        /// <summary>
        /// Each int in slots 48 to 63 carries two UTF-16 characters. Player number 0 reads the
        /// character at byte offset 0 and player 1 the one at byte offset 2, in the machine's byte
        /// order. Ints of zero or below are skipped, and null characters are dropped.
        /// </summary>
        void ParseHeroName(Hero hero, int[] detailsArray)
        {
            hero.PlayerName = "";
            for (int i = 48; i < detailsArray.Length && i < 64; i++)
            {
                if (detailsArray[i] > 0)
                {
                    byte[] bytes = System.BitConverter.GetBytes(detailsArray[i]);
                    char nameChar = System.BitConverter.ToChar(
                        bytes, hero.PlayerNumber == 0 ? 0 : 2);
                    if (nameChar != '\0')
                    {
                        hero.PlayerName += nameChar;
                    }
                }
            }
        }

        public void ParseDetails()
        {
            this.Player1 = null;
            this.Player2 = null;

            // Unless there is a details array longer than 8, the entry keeps one player and both
            // players stay null.
            this.PlayerCount = 1;
            if (this.DetailsArray != null && this.DetailsArray.Length > 8)
            {
                this.PlayerCount = this.DetailsArray[0];

                // Parse common things
                this.Difficulty = this.DetailsArray[1];
                this.StageNumber = this.DetailsArray[2];

                // Parse player 1
                this.Player1 = new LeaderboardPlayer();
                this.Player1.ParsePlayerDetails(this.DetailsArray, 3);
                // The player number must be set before ParseHeroName, which uses it to pick the
                // half of each name int to read.
                this.Player1.MyHero.PlayerNumber = 0;
                this.ParseHeroName(this.Player1.MyHero, this.DetailsArray);

                // Parse player 2
                if (this.PlayerCount > 1)
                {
                    this.Player2 = new LeaderboardPlayer();
                    this.Player2.ParsePlayerDetails(this.DetailsArray, 18);
                    this.Player2.MyHero.PlayerNumber = 1;
                    this.ParseHeroName(this.Player2.MyHero, this.DetailsArray);
                }
            }
        }

        public void Prepare(Layer layer)
        {
            // Object
            this.MyObject = GameObject.CreateByPartDataSimple(
                GameCore.GetPartData("leaderboard_entry"), false);
            // The row object is put on the layer first. The ships are then created on the same
            // layer at the origin, lose their rigid bodies and are parented to the row, so they
            // move with it.
            this.MyObject.SetLayer(layer);

            // Create heroes
            this.Player1.MyHero.CreateSmallShip(layer, Vector2.Zero);
            this.Player1.MyHero.DestroyRigidBody();
            this.MyObject.AddChild(this.Player1.MyHero.MyObject);

            if (this.Player2 != null)
            {
                this.Player2.MyHero.CreateSmallShip(layer, Vector2.Zero);
                this.Player2.MyHero.DestroyRigidBody();
                this.MyObject.AddChild(this.Player2.MyHero.MyObject, -1);

                // With two players, both ships are scaled to 0.75 and placed diagonally at (25,
                // 16) and (-25, -16) so they fit in one row.
                this.Player1.MyHero.MyObject.Position = new Vector2(25, 16);
                this.Player1.MyHero.MyObject.SetScale(0.75f);

                if (this.Player2.MyHero.MyObject != null)
                {
                    this.Player2.MyHero.MyObject.Position = new Vector2(-25, -16);
                    this.Player2.MyHero.MyObject.SetScale(0.75f);
                }
            }

            // Activate
            this.MyObject.Activate();
        }
    }
}
