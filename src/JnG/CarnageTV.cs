/*
 * Turns chains of kills into a HUD "carnage" display that pays out bonus score. The level's
 * OnObjectKill event reports each kill, and kills of main objects whose TargetClass is Man raise a
 * counter and restart a 1.5-second window. Reaching fixed kill counts raises the carnage level,
 * shows a localized sign and plays a sound. Update runs the window down; when it expires, it pays
 * out score for any level reached and resets the chain. Draw handlers paint the sign and counter
 * texts, and they are attached from each part's OnReRegisterEvents callback.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SyreVel;

namespace SyreVel.JnG
{
    //-----------------------------------------------------------------------------
    // CarnageTV
    //-----------------------------------------------------------------------------
    public class CarnageTV
    {
        // Constants ----------------
        private const int MAX_CARNAGE_LEVEL = 7;

        // Private data -------------
        private GameObject _hudObject;
        /// <summary>
        /// Child parts are looked up by id under _hudObject, and the constructor dereferences the
        /// sign and counter parts straight away, so the part data has to contain them.
        /// </summary>
        private GameObject _signPart;
        private GameObject _counterPart;
        private GameObject _shakePart;
        private GameObject _carnagePart;
        private HUD _hud;

        /// <summary>
        /// Chain state: kills since the chain began, the carnage level reached so far (0 to
        /// MAX_CARNAGE_LEVEL), and seconds left before payout. Update sets all three back to zero
        /// when the window expires.
        /// </summary>
        private int _killCounter;
        private int _carnageLevel;
        private float _killTimer;
        /// <summary>
        /// Texts painted by OnDrawSign and OnDrawCounter; null means nothing is drawn.
        /// </summary>
        private string _signText;
        private string _counterText;

        // Constructor/destructor ---
        public CarnageTV(HUD hud)
        {
            // Store game core reference
            this._hud = hud;

            // Make HUD obj
            Vector2 pos;
            // With more than one player the display is placed at y 120 instead of the top edge.
            if (GameJnG.PlayerCount > 1)
            {
                pos = new Vector2(1920, 120);
            }
            else
            {
                pos = new Vector2(1920, 0);
            }
            this._hudObject = this._hud.HUDLevel.MainLayer.
                CreateObjectByPartData("carnage_tv", pos, Vector2.One, 0.0f, 0, false);

            // Get target
            this._signPart = this._hudObject.GetChildByIdDeep("sign");
            this._counterPart = this._hudObject.GetChildByIdDeep("count");
            this._shakePart = this._hudObject.GetChildByIdDeep("count_shake");
            this._carnagePart = this._hudObject.GetChildByIdDeep("carnage");

            // Set events
            this._signPart.OnReRegisterEvents += OnReRegisterEventsSign;
            // The draw handlers are hooked from these re-register callbacks, not attached directly
            // here.
            this._counterPart.OnReRegisterEvents += OnReRegisterEventsCounter;
            // The event comes from the level holding the hero's object, and kills in that level
            // drive the whole chain.
            this._hud.MyHero.MyObject.MyLevel.OnObjectKill += this.OnKill;
        }

        // Event handlers -----------
        private void OnKill(GameObject killedObject)
        {
            // Consider kill?
            if (killedObject.TargetClass == TargetClass.Man &&
                killedObject.IsMainPart)
            {
                // Increment counter
                if (++this._killCounter >= 5)
                {
                    // The counter text is only set from the fifth kill on, e.g. "x 5", then "x 6".
                    // A shorter chain leaves whatever text was there before.
                    this._counterText = string.Format("x {0}", this._killCounter);
                    this._shakePart.ChangePartState("shake");
                }

                // Start new countdown
                this._killTimer = 1.5f;

                // Next level
                bool sound = false;
                // A level is set only on an exact match. The counter rises by one per kill, so
                // each threshold is hit once per chain, and after 500 the level stays at 7.
                switch (this._killCounter)
                {
                    case 5: this._carnageLevel = 1; sound = true; break;
                    case 10: this._carnageLevel = 2; sound = true; break;
                    case 25: this._carnageLevel = 3; sound = true; break;
                    case 50: this._carnageLevel = 4; sound = true; break;
                    case 100: this._carnageLevel = 5; sound = true; break;
                    case 250: this._carnageLevel = 6; sound = true; break;
                    case 500:
                        this._carnageLevel = 7;
                        sound = true;
                        GameJnG.UnlockAchievement(GameAchievementEnum.ACH_CARNAGE_TV_MAX);
                        break;
                }
                if (sound)
                {
                    // The sign shows the level number followed by a localized name, e.g. level 3
                    // gives "3 - " plus the carnage_tv_level_3 text.
                    this._signText = string.Format("{0} - ", this._carnageLevel) +
                        TextBundle.GetText(string.Format("carnage_tv_level_{0}", this._carnageLevel));

                    GameCore.PlaySound("carnage_tv_next_level", 100f, 0f, false);
                    this._hudObject.ChangePartState("sign_in");

                    // Critical play
                    if (this._carnageLevel >= MAX_CARNAGE_LEVEL)
                    {
                        // MAX_CARNAGE_LEVEL is 7, so this extra state is only triggered at the
                        // 500th kill.
                        this._carnagePart.ChangePartState("carnage");
                    }
                }
            }
        }

        private void OnReRegisterEventsSign(GameObject go)
        {
            this._signPart.OnDraw += new GameObject.OnDrawHandler(this.OnDrawSign);
        }

        private void OnReRegisterEventsCounter(GameObject go)
        {
            
            this._counterPart.OnDraw += new GameObject.OnDrawHandler(this.OnDrawCounter);
        }

        private void OnDrawSign(SpriteBatch spriteBatch)
        {
            // Draw comunique
            if (this._signText != null)
            {
                // Shadow pass, drawn 3 units right of and 3 units below the main text. It is black
                // at 200/255 of the part's own alpha, so it fades together with the part.
                GameCore.FontNoBorder.Write(spriteBatch, this._signText,
                    this._signPart.WorldPosition.X + 3, this._signPart.WorldPosition.Y - 6, new Vector2(0.6f),
                    new Color(0, 0, 0, (int)(200f * this._signPart.Color.A / 255f)), TextAlign.Center,
                    0, 1.0f, -1, this._signPart.PartData.BlendMode);

                GameCore.FontNoBorder.Write(spriteBatch, this._signText,
                    this._signPart.WorldPosition.X, this._signPart.WorldPosition.Y - 9, new Vector2(0.6f),
                    this._signPart.Color, TextAlign.Center,
                    0, 1.0f, -1, this._signPart.PartData.BlendMode);
            }
        }

        /// <summary>
        /// Uses the same two-pass drawing as the sign, but the text size is multiplied by the
        /// counter part's WorldScale, so scale animations on the part, such as the shake, carry
        /// over to the text.
        /// </summary>
        private void OnDrawCounter(SpriteBatch spriteBatch)
        {
            // Draw counter text
            if (this._counterText != null)
            {
                GameCore.FontNoBorder.Write(spriteBatch, this._counterText,
                    this._counterPart.WorldPosition.X + 3, this._counterPart.WorldPosition.Y - 6, 
                    new Vector2(0.6f) * this._counterPart.WorldScale,
                    new Color(0, 0, 0, (int)(200f * this._counterPart.Color.A / 255f)), TextAlign.Center,
                    0, 1.0f, -1, this._signPart.PartData.BlendMode);
                GameCore.FontNoBorder.Write(spriteBatch, this._counterText,
                    this._counterPart.WorldPosition.X, this._counterPart.WorldPosition.Y - 9, 
                    new Vector2(0.6f) * this._counterPart.WorldScale,
                    this._counterPart.Color, TextAlign.Center,
                    0, 1.0f, -1, this._signPart.PartData.BlendMode);
            }
        }

        // Methods ------------------
        public void SetTexts()
        {
        }

        public void Update(float elapsedTime)
        {
            if (this._killTimer > 0)
            {
                // Counts the window down by elapsedTime. The payout block runs on the frame the
                // call returns true for reaching 0.
                if (Utils.ChangeValueToTarget(ref this._killTimer, 0, elapsedTime))
                {
                    // Add score
                    if (this._carnageLevel > 0)
                    {
                        // Only chains that reached level 1 or higher (5 or more kills) pay out.
                        // Shorter chains skip to the else branch, which clears both texts.
                        GameCore.PlaySound("carnage_tv_score", 100f, 0f, false);

                        // Score is 5 per kill plus a level bonus, then scaled by ScoreFactor. For
                        // example, 12 kills at level 2 gives 60 + 120 = 180 before scaling.
                        int score = this._killCounter * 5;
                        switch (this._carnageLevel)
                        {
                            case 1: score += 50; break;
                            case 2: score += 120; break;
                            case 3: score += 450; break;
                            case 4: score += 1000; break;
                            case 5: score += 2500; break;
                            case 6: score += 7000; break;
                            case 7: score += 15000; break;
                        }
                        score = (int)(score * FactorManager.ScoreFactor);
                        GameJnG.LevelScore += score;

                        // The counter now shows the payout instead of the kill count, the sign
                        // animates out and the carnage part goes back to idle.
                        this._counterText = string.Format("+{0} ✐", score);
                        this._hudObject.ChangePartState("sign_out");
                        this._carnagePart.ChangePartState("idle");
                    }
                    else
                    {
                        this._counterText = null;
                        this._signText = null;
                    }
                    // Resetting here means the next kill starts a fresh chain from one.
                    this._killCounter = 0;
                    this._killTimer = 0.0f;
                    this._carnageLevel = 0;
                }
            }

        }
    }
}
