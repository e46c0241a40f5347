/*
 * Holds a sprite sheet: a texture (or, for CachedTexture atlases, just its file name), an ordered
 * list of frames, and named animations. Each frame is a source rectangle with a pivot, and each
 * animation is an array of frame numbers. Frames are appended by AddFrame, GridFrames and
 * OneFrame, usually while LoadFromIniFile reads the atlas section, and the order of appending
 * fixes each frame's number. The DrawFrame overloads check the frame number, adapt the color to
 * the blend mode and pass the frame's rectangle and pivot to SpriteBatch.Draw.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Point = Microsoft.Xna.Framework.Point;

namespace SyreVel
{
    public class SpriteAtlas
    {
        public GameContent MyContent;

        public Texture2D Texture;
        /// <summary>
        /// Read by SpriteRenderer when CachedTexture is true; the renderer then loads its own
        /// texture from this path.
        /// </summary>
        public string TextureFileName;

        public string FileName;

        /// <summary>
        /// Null until the first AddAnim call.
        /// </summary>
        public Dictionary<string, int[]> AnimFrames;
        public string Id;
        public BlendState BlendState;
        /// <summary>
        /// When true, each SpriteRenderer loads the texture from TextureFileName through
        /// GameCore.TextureCache instead of sharing Texture.
        /// </summary>
        public bool CachedTexture;
        public bool IsForEmitter = false;

        /// <summary>
        /// A frame's index in this list is its frame number everywhere else in the class.
        /// </summary>
        private List<SpriteAtlasFrame> _frameList;

        public SpriteAtlas(string id, Texture2D texture)
        {
            Id = id;
            Texture = texture;
            _frameList = new List<SpriteAtlasFrame>();
            BlendState = BlendState.AlphaBlend;
        }

        public int FrameCount
        {
            get { return _frameList != null ? _frameList.Count : 0; }
        }

        /// <summary>
        /// Linear search that returns the first frame with a matching Id, or null. Frames without
        /// an Id never match.
        /// </summary>
        public SpriteAtlasFrame GetFrame(string id)
        {
            foreach (SpriteAtlasFrame frame in _frameList)
            {
                if (frame.Id != null && frame.Id.Equals(id))
                    return frame;
            }

            return null;
        }

        public void AddAnim(string animId, int[] frameArray)
        {
            if (AnimFrames == null)
                AnimFrames = new Dictionary<string, int[]>();

            // A second anim with the same id replaces the first, and the replacement is logged.
            if (AnimFrames.ContainsKey(animId))
            {
                AnimFrames.Remove(animId);
                GameCore.LogErr("Anim '{0}' already added in Atlas '{1}'", animId, Id);
            }


            AnimFrames.Add(animId, frameArray);
        }

        /// <summary>
        /// Returns 0 when no frame has the id, which is the same result as a match on the first
        /// frame.
        /// </summary>
        public int GetFrameNumber(string id)
        {
            for (int i = 0; i < _frameList.Count; i++)
            {
                if(_frameList[i].Id != null && _frameList[i].Id.Equals(id))
                    return i;
            }

            return 0;
        }

        /// <summary>
        /// Out-of-range numbers, including any number on an atlas with no frames, give
        /// Rectangle.Empty.
        /// </summary>
        public Rectangle GetFrameRectangle(int frameNumber)
        {
            if (frameNumber >= _frameList.Count || frameNumber < 0)
                return Rectangle.Empty;

            return _frameList[frameNumber].Rectangle;
        }

        /// <summary>
        /// Divides the frame's pixel rectangle by the texture size. Frame (32, 0, 32, 32) on a
        /// 128x64 texture gives topLeft (0.25, 0) and bottomRight (0.5, 0.5). An out-of-range frame
        /// gives an empty rectangle, so both corners come out at zero.
        /// </summary>
        public void GetFrameUV(int frameNumber, out Vector2 topLeft, out Vector2 bottomRight)
        {
            if (Texture != null)
            { 
                Rectangle r = GetFrameRectangle(frameNumber);
                topLeft = new Vector2(((float) r.Left)/Texture.Width, ((float) r.Top)/Texture.Height);
                bottomRight = new Vector2(((float)r.Right) / Texture.Width, ((float)r.Bottom) / Texture.Height);
            }
            else
            {
                topLeft = Vector2.Zero;
                bottomRight = Vector2.Zero;
            }
        }
        public Vector2 GetFramePivot(int frameNumber)
        {
            if (frameNumber >= _frameList.Count || frameNumber < 0)
                return Vector2.Zero;

            return _frameList[frameNumber].Pivot;
        }

        /// <summary>
        /// The constructor already centers the pivot, and PivotAlign then moves it to the requested
        /// alignment.
        /// </summary>
        public SpriteAtlasFrame AddFrame(int x, int y, int width, int height, Align pivotAlign = Align.Center)
        {
            SpriteAtlasFrame newFrame = new SpriteAtlasFrame(x,y,width,height);
            newFrame.PivotAlign(pivotAlign);
            _frameList.Add(newFrame);
            return newFrame;
        }
        public SpriteAtlasFrame AddFrame(string id, int x, int y, int width, int height, int pivotX, int pivotY)
        {
            SpriteAtlasFrame newFrame = AddFrame(x, y, width, height, pivotX, pivotY);
            newFrame.Id = id;
            return newFrame;
        }

        /// <summary>
        /// The pivot is in pixels from the frame's top-left corner, not from the texture's origin.
        /// </summary>
        public SpriteAtlasFrame AddFrame(int x, int y, int width, int height, int pivotX, int pivotY)
        {
            SpriteAtlasFrame newFrame = new SpriteAtlasFrame(x, y, width, height);
            newFrame.Pivot = new Vector2(pivotX,pivotY);
            _frameList.Add(newFrame);
            return newFrame;
        }

        /// <summary>
        /// Frames are appended row by row, left to right, numbered after any frames already in the
        /// list. With countX 3 and countY 2 on an empty list, frame 4 is the middle cell of the
        /// second row, at (startX + frameW, startY + frameH).
        /// </summary>
        public void GridFrames(int countX, int countY, int startX, int startY, int frameW, int frameH, Align pivotAlign = Align.Center)
        {
            for (int y = 0;y < countY; y++)
            {
                for (int x = 0; x < countX; x++)
                {
                    AddFrame(startX + x*frameW,startY + y*frameH, frameW, frameH, pivotAlign);
                }
            }
        }

        public void GridFrames(int countX, int countY, int startX, int startY, int frameW, int frameH, int pivotX, int pivotY)
        {
            for (int y = 0; y < countY; y++)
            {
                for (int x = 0; x < countX; x++)
                {
                    AddFrame(startX + x * frameW, startY + y * frameH, frameW, frameH, pivotX, pivotY);
                }
            }
        }

        /// <summary>
        /// Cell size uses integer division, so leftover pixels are dropped. A 100-pixel-wide
        /// texture with countX 3 gets 33-pixel frames, and its last pixel column is unused. A zero
        /// count throws DivideByZeroException, and no frames are added when Texture is null.
        /// </summary>
        public void GridFrames(int countX, int countY, Align pivotAlign = Align.Center)
        {
            if (Texture == null)
                return;

            int frameW = Texture.Width/countX;
            int frameH = Texture.Height/countY;

            for (int y = 0; y < countY; y++)
            {
                for (int x = 0; x < countX; x++)
                {
                    AddFrame(x * frameW, y * frameH, frameW, frameH,pivotAlign);
                }
            }
        }

        /// <summary>
        /// Covers the whole texture; it returns null and adds nothing when there is no texture.
        /// </summary>
        public SpriteAtlasFrame OneFrame(Align pivotAlign = Align.Center)
        {
            if (Texture != null)
                return AddFrame(0, 0, Texture.Width, Texture.Height, pivotAlign);

            return null;
        }

        /// <summary>
        /// Returns null for an unknown id. AnimFrames must already exist, so at least one AddAnim
        /// call has to come first.
        /// </summary>
        public int[] GetAnimFrames(string animId)
        {
            int[] frameArray = null;
            AnimFrames.TryGetValue(animId, out frameArray);
            return frameArray;
        }

        /// <summary>
        /// Only the Default mode is changed, and only on an additive atlas; any explicit mode
        /// passes through.
        /// </summary>
        public BlendModeEnum GetCurentBlendMode(SpriteBatch spriteBatch, BlendModeEnum blendMode)
        {
            if (blendMode == BlendModeEnum.Default && BlendState == BlendState.Additive)
                return BlendModeEnum.Additive;
            return blendMode;
        }
        
        /// <summary>
        /// Splits the matrix into translation, rotation and scale for SpriteBatch.Draw.
        /// </summary>
        public void DrawFrame(SpriteBatch spriteBatch, int frameNumber, Color color, Matrix screenTransform, Texture2D texture, float lightFactor = 1f, BlendModeEnum blendMode = BlendModeEnum.Default)
        {
            if (frameNumber >= 0 && frameNumber < _frameList.Count)
            {
                // Additive drawing is chosen when the device blend state is AlphaBlend and
                // Additive is asked for, or when Default is asked for on an additive atlas. The
                // color is then premultiplied by its own alpha and its alpha set to zero, so
                // premultiplied alpha blending adds it without darkening what lies behind. For
                // example, (200, 100, 50, 128) scales by 128/255 to about (100, 50, 25), with A
                // set to 0. Other colors are converted from straight to premultiplied alpha.
                if ((spriteBatch.GraphicsDevice.BlendState == BlendState.AlphaBlend &&
                     blendMode == BlendModeEnum.Additive) || (blendMode == BlendModeEnum.Default && BlendState == BlendState.Additive))
                {
                    color *= ((float)color.A) / ((float)byte.MaxValue); 
                    color.A = 0;
                }
                else
                {
                    color = Color.FromNonPremultiplied(color.R, color.G, color.B, color.A);
                }

                Vector2 translation;
                float rotation;
                Vector2 scale;
                Utils.DecomposeMatrix(ref screenTransform, out translation, out rotation, out scale);
                spriteBatch.Draw(texture, translation, _frameList[frameNumber].Rectangle, color, rotation,
                    _frameList[frameNumber].Pivot, scale, SpriteEffects.None, 0f);
            }
        }

        public void DrawFrame(SpriteBatch spriteBatch, int frameNumber, Color color, Transformation transform, BlendModeEnum blendMode = BlendModeEnum.Default)
        {
            DrawFrame(spriteBatch, frameNumber, color, transform, Texture, blendMode);
        }

        /// <summary>
        /// The blend mode is resolved against the atlas BlendState, and a null texture falls back
        /// to GameCore.DefaultTexture.
        /// </summary>
        public void DrawFrame(SpriteBatch spriteBatch, int frameNumber, Color color, Transformation transform, Texture2D texture, BlendModeEnum blendMode = BlendModeEnum.Default)
        {
            if (frameNumber >= 0 && frameNumber < _frameList.Count)
            {
                blendMode = GetCurentBlendMode(spriteBatch, blendMode);
                color = Utils.GetColorByBlendMode(color, blendMode);

                // Additive colors are drawn whatever their alpha; other colors are skipped when
                // fully transparent.
                if (blendMode == BlendModeEnum.Additive || color.A > 0)
                    spriteBatch.Draw(texture != null ? texture : GameCore.DefaultTexture, transform.Position, _frameList[frameNumber].Rectangle, color, transform.Rotation,
                                     _frameList[frameNumber].Pivot, transform.Scale, SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Unlike the other overloads, this one draws nothing when texture is null and does not
        /// consult the atlas BlendState. When the image is mirrored, the pivot is mirrored inside
        /// the frame too, so the same point of the image stays at transform.Position. For example,
        /// a 64-pixel-wide frame with pivot X 10, flipped horizontally, uses origin X 54.
        /// </summary>
        public void DrawFrameFlipable(SpriteBatch spriteBatch, int frameNumber, Color color, Transformation transform, Texture2D texture, BlendModeEnum blendMode = BlendModeEnum.Default, SpriteEffects spriteEffects = SpriteEffects.None)
        {
            if (frameNumber >= 0 && frameNumber < _frameList.Count && texture != null)
            {
                color = Utils.GetColorByBlendMode(color, blendMode);

                if ((spriteEffects & SpriteEffects.FlipHorizontally) != 0)
                {
                    if ((spriteEffects & SpriteEffects.FlipVertically) != 0)
                    {
                        spriteBatch.Draw(texture, transform.Position, _frameList[frameNumber].Rectangle,
                            color, transform.Rotation,
                            new Vector2(_frameList[frameNumber].Rectangle.Width - _frameList[frameNumber].Pivot.X,
                                _frameList[frameNumber].Rectangle.Height - _frameList[frameNumber].Pivot.Y),
                            transform.Scale, spriteEffects, 0f);

                    }
                    else
                        spriteBatch.Draw(texture, transform.Position, _frameList[frameNumber].Rectangle,
                            color, transform.Rotation,
                            new Vector2(_frameList[frameNumber].Rectangle.Width - _frameList[frameNumber].Pivot.X,
                                _frameList[frameNumber].Pivot.Y),
                            transform.Scale, spriteEffects, 0f);
                }
                else if ((spriteEffects & SpriteEffects.FlipVertically) != 0)
                {
                    spriteBatch.Draw(texture, transform.Position, _frameList[frameNumber].Rectangle,
                        color, transform.Rotation,
                        new Vector2(_frameList[frameNumber].Pivot.X, _frameList[frameNumber].Rectangle.Height - _frameList[frameNumber].Pivot.Y),
                        transform.Scale, spriteEffects, 0f); 
                }
                else
                    spriteBatch.Draw(texture, transform.Position, _frameList[frameNumber].Rectangle,
                        color, transform.Rotation, _frameList[frameNumber].Pivot,
                        transform.Scale, spriteEffects, 0f);
            }
        }

        /// <summary>
        /// Draws the whole texture at its own size, ignoring frames, pivots and blend mode.
        /// </summary>
        public void DrawTexture(ref SpriteBatch spriteBatch, float x, float y, Color color)
        {
            spriteBatch.Draw(Texture, new Vector2(x, y), color);
        }

        /// <summary>
        /// "blend" 1 makes the atlas additive and any other value alpha-blended. "frame" with one
        /// value n adds a single whole-texture frame when n is at most 1, otherwise n equal frames
        /// across the texture. Four values are x, y, width and height with a centered pivot, and
        /// six values add a pixel pivot. Keys not handled here are ignored without a log entry.
        /// </summary>
        internal static void LoadFromIniFile(SpriteAtlas atlas, IniFile iniFile, GameContent content)
        {
            atlas.FileName = iniFile.FileName;
            while (iniFile.NextLine())
            {
                if(DataLoader.CheckParams(iniFile, content))
                    continue;
                
                // New main 
                if (iniFile.ValueType == IniFileValueType.MainSection)
                    break;

                if (iniFile.KeyEquals("blend"))
                {
                    if (iniFile.GetIntValue() == 1)
                        atlas.BlendState = BlendState.Additive;
                    else
                        atlas.BlendState = BlendState.AlphaBlend;
                } else if (iniFile.KeyEquals("frame"))
                {
                    int[] paramArray = iniFile.GetIntArray();
                    if (paramArray.Length == 1)
                    {
                        if (paramArray[0] <= 1)
                            atlas.OneFrame(Align.Center);
                        else
                            atlas.GridFrames(paramArray[0],1,Align.Center);
                    }
                    else if (paramArray.Length == 4)
                        atlas.AddFrame(paramArray[0], paramArray[1], paramArray[2], paramArray[3],Align.Center);
                    else if (paramArray.Length == 6)
                        atlas.AddFrame(paramArray[0], paramArray[1], paramArray[2], paramArray[3], paramArray[4], paramArray[5]);
                    else
                        iniFile.LogErr("Wrong param count ({0} <> 1, 4 or 6) in key '{1}'",paramArray.Length,iniFile.Key);

                } else if (iniFile.KeyEquals("grid"))
                {
                    // Two, six or eight values select the matching GridFrames overload: counts
                    // only, counts plus start and cell size, or those plus a pixel pivot.
                    int[] paramArray = iniFile.GetIntArray();
                    if (paramArray.Length == 2)
                        atlas.GridFrames(paramArray[0], paramArray[1], Align.Center);
                    else if (paramArray.Length == 6)
                        atlas.GridFrames(paramArray[0], paramArray[1], paramArray[2], paramArray[3], paramArray[4], paramArray[5],Align.Center);
                    else if (paramArray.Length == 8)
                        atlas.GridFrames(paramArray[0], paramArray[1], paramArray[2], paramArray[3], paramArray[4], paramArray[5], paramArray[6], paramArray[7]);
                    else
                        iniFile.LogErr("Wrong param count ({0} <> 2 or 6 or 8) in key '{1}'", paramArray.Length, iniFile.Key);
                }  else if (iniFile.KeyEquals("for_emitter"))
                {
                    atlas.IsForEmitter = iniFile.GetBoolValue();
                } else if (iniFile.KeyEquals("anim"))
                {
                    // The ini entry's Id names the animation, and the values are frame numbers.
                    int[] intArray = iniFile.GetIntArray();
                    if (iniFile.Id == null)
                        iniFile.LogErr("Unefined Id");
                    else
                        atlas.AddAnim(iniFile.Id, intArray);
                } else if (iniFile.KeyEquals("anim_all"))
                {
                    if (iniFile.Id == null)
                        iniFile.LogErr("Unefined Id");
                    else
                    {
                        // Lists every frame from the start value to the last frame defined so far,
                        // so it only sees frames declared above it in the file. With 10 frames and
                        // start 4 it stores [4, 5, 6, 7, 8, 9]. A start past the end gives an
                        // empty array through Math.Max.
                        int startFrame = iniFile.GetIntValue();
                        int[] intArray = new int[Math.Max(0, atlas.FrameCount - startFrame)];
                        for (int i = startFrame; i < atlas.FrameCount; i++)
                            intArray[i - startFrame] = i;
                        atlas.AddAnim(iniFile.Id, intArray);
                    }  
                }
            }
        }

        public override string ToString()
        {
            return Id;
        }
    }
}
