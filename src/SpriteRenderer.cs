/*
 * Draws one frame of a SpriteAtlas. The texture is either the atlas's own or, for CachedTexture
 * atlases, a per-renderer texture loaded from GameCore.TextureCache, optionally from a skin
 * subfolder. The frame number comes from a pooled SpriteAnimator when one exists, and from the
 * stored frame otherwise. Update and both Draw overloads reload a cached texture that has been
 * disposed. ClearSpriteRenderer hands the animator back to GameCore.Allocator, so the renderer can
 * be reused.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SyreVel
{
    /// <summary>
    /// Allows the rendering of a texture as a Sprite, optionally animated.
    /// Class has recycling object pool in game.
    /// </summary>
    public class SpriteRenderer
    {
        /// <summary>
        /// The animations for this sprite. A sprite does not have to be animated.
        /// </summary>
        public SpriteAtlas Atlas;
        
        public Color Color;

        public Texture2D Texture;

        /// <summary>
        /// While an Animator exists, the getter ignores the stored value, so setting Frame has no
        /// visible effect until the animator is removed.
        /// </summary>
        public int Frame
        {
            get { return Animator != null ? Animator.AtlasFrame : _frame;}
            set { _frame = value; }
        }

        private int _frame = 0;

        /// <summary>
        /// Needs a non-null Atlas; an unknown id selects frame 0.
        /// </summary>
        public string FrameId { set { _frame = Atlas.GetFrameNumber(value); } }

        public Rectangle FrameRectangle
        {
            get { return Atlas != null ? Atlas.GetFrameRectangle(Frame) : Rectangle.Empty; }
        }

        public Vector2 FramePivot
        {
            get { return Atlas != null ? Atlas.GetFramePivot(Frame) : Vector2.Zero; }
        }

        public SpriteAnimator Animator { get; private set; }

        public string CachedTextureFileName { get; internal set; }

        public SpriteRenderer(SpriteAtlas atlas, string skinSuffix = null)
        {
            SetAtlas(atlas,skinSuffix);
            Color = Color.White;
        }

        public void ClearSpriteRenderer()
        {
            Atlas = null;

            if (Animator != null)
            {
                GameCore.Allocator.DeleteSpriteAnimator(Animator);
                Animator = null;
            }
            Color = Color.White;
            CachedTextureFileName = null;
            Texture = null;
            _frame = 0; 
        }

        /// <summary>
        /// Instantiates texture
        /// </summary>
        public void SetAtlas(SpriteAtlas atlas, string skinSuffix = null)
        {
            Atlas = atlas;
            CachedTextureFileName = null;

            if (Atlas != null)
            {
                if (Atlas.CachedTexture)
                {
                    string textureFileName;
                    // The suffix becomes a subfolder next to the texture: gfx/hero.png with suffix
                    // red becomes gfx/red/hero.png.
                    if (skinSuffix != null)
                        textureFileName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(atlas.TextureFileName), string.Format("{0}", skinSuffix), System.IO.Path.GetFileName(atlas.TextureFileName));
                    else
                        textureFileName = atlas.TextureFileName;

                    try
                    {
                        Texture = GameCore.TextureCache.Load(textureFileName);
                        CachedTextureFileName = textureFileName;

                        // On an atlas with no texture and no frames, the first successful load
                        // adds one whole-texture frame to the shared atlas, so later renderers
                        // find a frame and skip this step.
                        if (atlas.Texture == null && Texture != null && atlas.FrameCount == 0)
                            atlas.AddFrame(0, 0, Texture.Width, Texture.Height);
                    }
                    catch
                    {
                        // Any load failure falls back to the default texture, and because
                        // CachedTextureFileName stays null, no reload is attempted later.
                        Texture = GameCore.DefaultTexture;
                        GameCore.LogErr("Unable to load texture instance from '{0}'", textureFileName);
                    }
                }
                else
                {
                    // Shares the atlas texture; CachedTextureFileName stays null, so nothing is
                    // reloaded for this renderer.
                    Texture = Atlas.Texture;
                    return;
                }
            }
            else
                Texture = GameCore.DefaultTexture;
        }

        public void CreateAnimator(int[] animFrames, float animDuration, bool isLooped)
        {
            // The previous animator goes back to the pool before a new one is taken.
            if (Animator != null)
                GameCore.Allocator.DeleteSpriteAnimator(Animator);

            Animator = GameCore.Allocator.GetSpriteAnimator();
            Animator.SetFrames(animFrames, animDuration);
            Animator.IsLooped = isLooped;
        }

            /// <summary>
        /// Returns if animation has finished
        /// </summary>
        public bool Update(float elapsedTime)
        {
            // With an animator, the result is the animator's own Update result and the texture
            // check is skipped. Without one, a null or disposed cached texture is reloaded and the
            // result is always false.
            if (Animator != null)
                return Animator.Update(elapsedTime);
            if (CachedTextureFileName != null)
            {
                if (Texture == null || Texture.IsDisposed)
                {
                    Texture = GameCore.TextureCache.Load(CachedTextureFileName);
                    GameCore.Log("Recached texture '{0}'", CachedTextureFileName);
                    if (Texture == null)
                    {
                        GameCore.LogErr("Unable to recache texture '{0}'", CachedTextureFileName);
                        return false;
                    }
                }
            }
                return false;

        }

        public bool ChangeAnim(string id, float duration = 0.5f)
        {
            // Atlas must be non-null. With no animations defined, the call returns true and leaves
            // any animator untouched. An existing animator keeps its IsLooped value, while a new
            // one is looped. An unknown id returns the animator to the pool and clears it.
            if (Atlas.AnimFrames == null || Atlas.AnimFrames.ContainsKey(id))
            {
                if (Animator == null)
                {
                    if (Atlas.AnimFrames != null)
                        CreateAnimator(Atlas.AnimFrames[id], duration, true);
                }
                else if (Atlas.AnimFrames != null)
                    Animator.SetFrames(Atlas.AnimFrames[id], duration);
                return true;
            }

            GameCore.Allocator.DeleteSpriteAnimator(Animator);
            Animator = null;
            return false;
        }

        public void Draw(Matrix matrix, SpriteBatch spriteBatch, float lightFactor = 1f, BlendModeEnum blendMode = BlendModeEnum.Default)
        {
            if (Texture == null)
                return;
            // Only cached textures are reloaded; a disposed texture owned by the atlas is passed
            // on as it is.
            if (CachedTextureFileName != null)
            {
                if (Texture.IsDisposed)
                {
                    Texture = GameCore.TextureCache.Load(CachedTextureFileName);
                    GameCore.Log("Recached texture '{0}'", CachedTextureFileName);
                    if (Texture == null)
                        return;
                }
            }

            Atlas?.DrawFrame(spriteBatch, Frame, Color, matrix, Texture, lightFactor, blendMode);
        }

        public void Draw(Transformation transform, SpriteBatch spriteBatch, BlendModeEnum blendMode = BlendModeEnum.Default)
        {
            if (Texture == null)
                return;

            if (CachedTextureFileName != null)
            {
                if (Texture.IsDisposed)
                {
                    Texture = GameCore.TextureCache.Load(CachedTextureFileName);
                    GameCore.Log("Recached texture '{0}'", CachedTextureFileName);

                    if (Texture == null)
                        return;
                }
            }

            // A null spriteBatch falls back to GameCore.SpriteBatch, which the Matrix overload
            // does not do.
            Atlas?.DrawFrame(spriteBatch??GameCore.SpriteBatch, Frame, Color, transform, Texture, blendMode);
        }
    }
}
