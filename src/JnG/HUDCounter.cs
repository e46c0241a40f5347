/*
 * Shows a HUD counter, either "Value / Maximum" or a plain number, optionally with a HUD game
 * object placed at Position plus Offset. RaiseValue steps the value and latches MaximumReached the
 * first time the maximum is met. Update repositions the object and fades it when a hero's
 * controlled object comes near the top-left of the screen. Update has to run before Draw, because
 * Draw reads the position Update computes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SyreVel;

namespace SyreVel.JnG
{
    //-----------------------------------------------------------------------------
    // HUDCounter
    //-----------------------------------------------------------------------------
    public class HUDCounter
    {
        // Private data -------------
        private HUD _hud;

        // Members ------------------
        public string Id;
        public int Value;
        public int Maximum;
        public GameObject GameObject;
        public Vector2 Position;
        public Vector2 Offset;
        public Color ValueColor;
        public Vector2 ValueScale;
        public Vector2 ValueOffset;
        public bool MaximumReached;

        private Vector2 _hudPosition;
        private Font.BMFont.BMFont _font;

        /// <summary>
        /// Fade factor that Update moves toward 0.3 or 1. It starts at 0, so a new counter fades in
        /// over its first updates.
        /// </summary>
        private float _hideAlphaFactor;

        // Constructor/destructor ---
        public HUDCounter(HUD hud, string id)
        {
            this._hud = hud;
            this.Id = id;
            this.ValueScale = Vector2.One;
            this.ValueColor = Color.White;
            this._font = GameCore.GetBMFont("shop_font");
        }

        // Methods ------------------
        public GameObject CreateObject(string partDataId)
        {
            // Create game object
            if (this.GameObject != null)
            {
                // A previous object is destroyed first, so each counter holds at most one HUD
                // object.
                this.GameObject.Destroy();
            }
            this.GameObject = this._hud.HUDLevel.MainLayer.
                CreateObjectByPartData(partDataId, Vector2.Zero, Vector2.One, 0.0f, 0, false);

            // Activate object
            if (this.GameObject != null)
            {
                this.GameObject.Init();
                this.GameObject.Activate();
            }

            return this.GameObject;
        }

        public HUDCounter Clone()
        {
            HUDCounter hudCounter = new HUDCounter(this._hud, this.Id);
            hudCounter.Value = this.Value;
            hudCounter.Maximum = this.Maximum;
            // The clone shares the same GameObject reference, so CreateObject on either one
            // destroys the object both point at.
            hudCounter.GameObject = this.GameObject;
            hudCounter.Position = this.Position;
            hudCounter.Offset = this.Offset;
            hudCounter.ValueColor = this.ValueColor;
            hudCounter.ValueScale = this.ValueScale;
            hudCounter.ValueOffset = this.ValueOffset;
            hudCounter.MaximumReached = this.MaximumReached;
            return hudCounter;
        }

        /// <summary>
        /// Returns true only on the first raise that brings Value to Maximum or above; later raises
        /// return false while MaximumReached stays set. With Maximum left at 0, the first raise
        /// already returns true.
        /// </summary>
        public bool RaiseValue(int delta)
        {
            // Change value
            this.Value++;

            // Yellow button flash on
            if (this.GameObject != null)
            {
                this.GameObject.ChangePartState("raise");
            }

            // Reached maximum value?
            if (!this.MaximumReached && this.Value >= this.Maximum)
            {
                this.MaximumReached = true;
                return true;
            }
            return false;
        }

        public void Update(float elapsedTime)
        {
            // Calc position
            this._hudPosition = this.Position + this.Offset;
            if (this.GameObject != null)
            {
                this.GameObject.SetPosition(this._hudPosition);
            }

            // Calc hide alpha
            foreach (Hero hero in GameJnG.HeroList)
            {
                Vector2 heroScPos = hero.GetControlledObject().VirtualScreenPosition;
                // A hero inside the left 350 units and higher than 60 units below the counter
                // pulls the factor toward 0.3; otherwise it pulls toward 1, stepping at 3 times
                // elapsedTime. Each hero moves the factor in turn, so with two heroes the steps
                // can offset each other.
                if (heroScPos.X < 350 && heroScPos.Y < this.Position.Y + 60)
                {
                    Utils.ChangeValueToTarget(ref this._hideAlphaFactor, 0.3f, 3f * elapsedTime);
                }
                else
                {
                    Utils.ChangeValueToTarget(ref this._hideAlphaFactor, 1, 3f * elapsedTime);
                }
            }

            if (this.GameObject != null)
            {
                // The factor drives both the object's alpha (0.3 gives 76) and the text alpha that
                // Draw passes to the font.
                this.GameObject.Alpha = (byte)(255f * this._hideAlphaFactor);
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // Draw value
            string val;
            // A positive Maximum shows e.g. "3 / 10"; zero or less shows just the value.
            if (this.Maximum > 0)
            {
                val = string.Format("{0} / {1}", this.Value, this.Maximum);
            }
            else
            {
                val = this.Value.ToString();
            }
            this._font.Write(spriteBatch, val,
                this._hudPosition.X + this.ValueOffset.X, this._hudPosition.Y + this.ValueOffset.Y,
                this.ValueScale, this.ValueColor,
                TextAlign.Left, 0, this._hideAlphaFactor);
        }
    }
}
