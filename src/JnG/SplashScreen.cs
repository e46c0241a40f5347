/*
 * Shows an optional splash image loaded from splash_screen_1.png. It fades in, holds, then fades
 * out, and any key, mouse or gamepad press skips it. Init loads the texture, Show starts the
 * sequence, Update advances Mode each frame, and Draw stretches the image over the back buffer,
 * tinted by _fadeAlpha. When the file is missing, Show leaves the screen Hidden.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO;

namespace SyreVel.JnG
{
    //-----------------------------------------------------------------------------
    // SplashScreen
    //-----------------------------------------------------------------------------
    public class SplashScreen
    {
        // Enums
        public enum SplashScreenMode
        {
            Hidden,
            FadeIn,
            Visible,
            FadeOut
        } // SplashScreenMode

        // Public members
        public SplashScreenMode Mode;

        // Private members
        private Texture2D _texture;
        private SpriteBatch _spriteBatch;
        private GameCore _gameCore;
        private float _fadeAlpha;
        private float _waitTimer;

        // Constructors/destructors
        public SplashScreen(GameCore gameCore)
        {
            this.Mode = SplashScreenMode.Hidden;
            this._gameCore = gameCore;
        }

        // Methods
        public void Init()
        {
            string spFile = "splash_screen_1.png";
            // The path is relative, so it resolves against the process's current directory; a
            // missing file leaves _texture null.
            if (File.Exists(spFile))
            {
                using (Stream stream = File.OpenRead(spFile))
                {
                    this._texture = Texture2D.FromStream(GameCore.GraphicsDeviceStatic, stream);
                }
                this._spriteBatch = new SpriteBatch(GameCore.GraphicsDeviceStatic);
            }
            else
            {
                this._texture = null;
            }
        }

        public void Show()
        {
            this._fadeAlpha = 0;

            if (this._texture != null)
            {
                this.Mode = SplashScreenMode.FadeIn;
            }
            else
            {
                this.Mode = SplashScreenMode.Hidden;
            }
        }

        public void Update(float elapsedTime)
        {
            // Handle mode
            switch (this.Mode)
            {
                // Fade in
                case SplashScreenMode.FadeIn:
                    // Brightness rises at 2 per second, so the fade-in takes 0.5 s before a 1 s
                    // hold.
                    if (Utils.ChangeValueToTarget(ref this._fadeAlpha, 1.0f, 2.0f * elapsedTime))
                    {
                        this.Mode = SplashScreenMode.Visible;
                        this._waitTimer = 1.0f;
                    }
                    break;

                // Wait
                case SplashScreenMode.Visible:
                    if (Utils.ChangeValueToTarget(ref this._waitTimer, 0.0f, elapsedTime))
                    {
                        this.Mode = SplashScreenMode.FadeOut;
                        // Fade-out starts from 4 rather than 1. The float Color constructor clamps
                        // channels to 1, so the image stays fully bright for the first 1.5 s of a
                        // 2 s fade.
                        this._fadeAlpha = 4.0f;
                    }
                    break;

                // Fade out
                case SplashScreenMode.FadeOut:
                    if (Utils.ChangeValueToTarget(ref this._fadeAlpha, 0.0f, 2.0f * elapsedTime))
                    {
                        this.Mode = SplashScreenMode.Hidden;
                    }
                    break;
            }

            // Interrupt?
            if (this.Mode != SplashScreenMode.Hidden)
            {
                // Input in any non-hidden mode jumps to FadeOut from the current brightness, so
                // skipping during the hold fades from 1 in 0.5 s.
                if (// KB
                    GameInput.AnySystemKeyPressed() ||

                    // Mouse
                    GameInput.AnyMouseButtonPressed() ||

                    // Gamepad
                    GameInput.AnyGamepadButtonPressedAll())
                {
                    // Next mode
                    this.Mode = SplashScreenMode.FadeOut;
                }
            }
        }

        public void Draw()
        {
            // Get presentation parameters
            PresentationParameters pp = this._gameCore.GraphicsDevice.PresentationParameters;

            // Calc color
            Color color = new Color(this._fadeAlpha, this._fadeAlpha, this._fadeAlpha, 1.0f);

            // Draw
            GameCore.SpriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null);

            // This dereferences _texture, so it needs a loaded image. The tint scales only the RGB
            // channels while alpha stays 1, so the image darkens rather than turning transparent.
            GameCore.SpriteBatch.Draw(
                this._texture,
                new Rectangle(0, 0, pp.BackBufferWidth - 1, pp.BackBufferHeight - 1),
                new Rectangle(0, 0, this._texture.Width - 1, this._texture.Height - 1),
                color);

            GameCore.SpriteBatch.End();
        }
    }
}
