/*
 * Draws a profile face inside a TV frame for a shop menu, with a noise overlay that can be shown
 * or hidden. The constructor fetches two sprite atlases and sets up a TVNoise child placed at this
 * object's origin, which does not hide on its own and stays until HideNoise. Update must run each
 * frame to advance the noise. Draw fills a black backing rectangle with the triangle batch, then,
 * within one sprite batch, paints the face, the noise, the TV frame, an optional selection marker
 * and cheater label, and the game mode skull.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SyreVel;
using SyreVel.JnG;
using System.Runtime.CompilerServices;

namespace SyreVel.Menu {
  public class FaceTV : Transformation {
    public int FaceNumber = 0;
    public GameModeEnum GameMode;
    public bool IsSelected = false;
    private ShopMenu _shopMenu;
    private SpriteAtlas _atlasFaceTV;
    private SpriteAtlas _atlasFace;

    public bool IsNoiseVisible => _tvNoise == null ? false : _tvNoise.IsVisible;
    public bool CheckCheater = true;

    private TVNoise _tvNoise;

    public FaceTV(ShopMenu shopMenu) { 
      _shopMenu = shopMenu;

      _atlasFaceTV = GameCore.GetSpriteAtlas("profile_face_tv");
      _atlasFace = GameCore.GetSpriteAtlas("profile_face");

      _tvNoise = new TVNoise(_shopMenu, TVNoiseTypeEnum.PlayerFace);
      _tvNoise.ParentTransformation = this;
      _tvNoise.Position = new Vector2(0f, 0f);
      // The noise strip moves between 87 above and 87 below the center, about the backing
      // rectangle's half height.
      _tvNoise.StripOffsetYRange = new FloatRange(87f, -87f);
      _tvNoise.Init();
      _tvNoise.IsAutoHiding = false;
      _tvNoise.FadeSpeed = 1500f;
    }

    public void ShowNoise() {
      _tvNoise.Show();
    }

    public void HideNoise() {
      _tvNoise.Hide();
    }

    public void Update(float elapsedTime) { 
      _tvNoise.Update(elapsedTime);
    }

    public void Draw() {
      var xform = Transformation.CreateByPosition(WorldPosition);

      _shopMenu.TriangleBatch.Begin(BlendState.AlphaBlend, GameCore.ViewPortMatrix);
      // A 125 by 176 backing rectangle around WorldPosition, whose alpha follows this object's
      // color so it fades with the rest.
      _shopMenu.TriangleBatch.DrawRect(
        WorldPosition.X - 62, WorldPosition.Y - 87,
        125, 176, Color.FromNonPremultiplied(0, 0, 0, Color.A));
      _shopMenu.TriangleBatch.End();

      _shopMenu.SpriteBatchBegin(true);
        // Drawing order sets layering: the face first, the noise over it, then the TV frame on
        // top.
        _atlasFace.DrawFrame(_shopMenu.SpriteBatchLight, FaceNumber, this.Color, xform);
        _tvNoise.Draw();
        _atlasFaceTV.DrawFrame(_shopMenu.SpriteBatchLight, 0, this.Color, xform);

        if (IsSelected) {
          _shopMenu.AtlasSymbol.DrawFrame(_shopMenu.SpriteBatchLight, 4, this.Color, Transformation.CreateByPosition(WorldPosition), BlendModeEnum.Additive);
        }

        if (GameJnG.IsCheater && CheckCheater) {
          // The red label is centred and limited to 130 pixels by Write's maxWidth.
          _shopMenu.FontDefault.Write(_shopMenu.SpriteBatchLight, TextBundle.GetText("hero_profile_cheater"), Position.X, Position.Y - 30f, new Vector2(0.65f), new Color(255, 0, 0, 255), TextAlign.Center, 130);
        }

        _shopMenu.DrawGameModeSkull(GameMode, xform, this.Color.A);
      _shopMenu.SpriteBatchEnd(true);
    }
  }
}
