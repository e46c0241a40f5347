/*
 * Describes how a polygon part is textured and shaped: texture, atlas, top and bottom skins, pivot
 * and vertex data. Copy duplicates the description for reuse. Init resolves the ids into loaded
 * textures and atlases and derives the pivot. GetDefaultVertices builds a four-corner quad from
 * the resolved size when no vertex array is given. Init has to run first, since the quad needs
 * Texture and, for atlases, the frame size and pivot.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SyreVel;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Input;

namespace SyreVel
{
    public class PolygonData
    {
        public bool CreatePhysBody = true;
        public string TextureId;
        public string AtlasId;
        public string BottomTextureId;
        public Vector2 PivotOffset;
        public bool UseAtlasPivot = true;

        public Texture2D Texture;
        public Texture2D TopTexture;
        public Texture2D BottomTexture;

        public SpriteAtlas Atlas;
        public int AtlasFrame;

        public string TopTextureId;
        public string TopAtlasId;
        public SpriteAtlas TopAtlas;
        public int[] TopAtlasFrameArray;
        public int TopOffset;

        public int BottomOffset;

        public SamplerState SamplerState = SamplerState.PointWrap;

        public PolygonTextureMappingModeEnum TextureMappingMode;
        /// <summary>
        /// Flat x, y pairs; when this is null, GetDefaultVertices supplies a quad.
        /// </summary>
        public float[] VertextArray;
        public PolygonOritentation Orientation;

        /// <summary>
        /// Arrays are duplicated, so the copy can change its vertices or top frames independently.
        /// Textures, atlases and the sampler state remain shared references.
        /// </summary>
        public PolygonData Copy()
        {
            PolygonData copy = new PolygonData();

            copy.TextureId = TextureId;
            copy.Texture = Texture;
            copy.Orientation = Orientation;
            copy.AtlasId = AtlasId;
            copy.AtlasFrame = AtlasFrame;
            copy.Atlas = Atlas;

            copy.TopOffset = TopOffset;
            copy.TopTextureId = TopTextureId;
            copy.TopTexture = TopTexture;
            copy.TopAtlasId = TopAtlasId;
            if (TopAtlasFrameArray != null)
            {
                copy.TopAtlasFrameArray = new int[TopAtlasFrameArray.Length];
                TopAtlasFrameArray.CopyTo(copy.TopAtlasFrameArray, 0);
            }
            copy.TopAtlas = TopAtlas;

            copy.BottomOffset = BottomOffset;
            copy.BottomTextureId = BottomTextureId;
            copy.BottomTexture = BottomTexture;

            copy.TextureMappingMode = TextureMappingMode;
            copy.SamplerState = SamplerState;
            copy.CreatePhysBody = CreatePhysBody;
            copy.PivotOffset = PivotOffset;
            copy.UseAtlasPivot = UseAtlasPivot;

            if (VertextArray != null)
            {
                copy.VertextArray = new float[VertextArray.Length];
                VertextArray.CopyTo(copy.VertextArray, 0);
            }

            return copy;
        }

        /// <summary>
        /// For both the main and top skins, an atlas id takes precedence over a texture id, and the
        /// texture then comes from the atlas. A failed lookup is logged; a missing atlas leaves the
        /// texture untouched, and the texture id is not tried.
        /// </summary>
        public void Init(PartData partData)
        {
            if (AtlasId != null)
            {
                Atlas = GameCore.GetSpriteAtlas(AtlasId, false);
                if (Atlas == null)
                    GameCore.LogErr("Unable to find atlas '{0}' in game content for polygon part data [{1}]' in file '{2}'.", AtlasId, partData.GetHierarchyId(), partData.FileName);
                else
                    Texture = Atlas.Texture;
            }
            else
                if (TextureId != null)
            {
                Texture = GameCore.GetTexture2D(TextureId, true);
                if (Texture == null)
                    GameCore.LogErr("Unable to find texture '{0}' in game content for polygon part data [{1}]' in file '{2}'.", TextureId, partData.GetHierarchyId(), partData.FileName);
            }

            if (TopAtlasId != null)
            {
                TopAtlas = GameCore.GetSpriteAtlas(TopAtlasId, false);
                if (TopAtlas == null)
                    GameCore.LogErr("Unable to find top atlas '{0}' in game content for polygon part data [{1}]' in file '{2}'.", TopAtlasId, partData.GetHierarchyId(), partData.FileName);
                else
                    TopTexture = TopAtlas.Texture;
            }
            else
                if (TopTextureId != null)
            {
                TopTexture = GameCore.GetTexture2D(TopTextureId, true);
                if (TopTexture == null)
                    GameCore.LogErr("Unable to find texture '{0}' in game content for polygon part data [{1}]' in file '{2}'.", TopTextureId, partData.GetHierarchyId(), partData.FileName);
            }

            if (BottomTextureId != null)
            {
                BottomTexture = GameCore.GetTexture2D(BottomTextureId, true);
                if (BottomTexture == null)
                    GameCore.LogErr("Unable to find texture '{0}' in game content for part data [{1}]' in file '{2}'.", BottomTextureId, partData.GetHierarchyId(), partData.FileName);
            }

            // With an atlas and UseAtlasPivot set, PivotOffset is replaced by the frame pivot
            // minus half the frame size, halved by integer division. For example, a 64x32 frame
            // with pivot (40, 16) gives (8, 0).
            if ((Atlas != null) && UseAtlasPivot)
            {
                Rectangle rect = Atlas.GetFrameRectangle(AtlasFrame);
                Vector2 atlasPivot = Atlas.GetFramePivot(AtlasFrame);
                PivotOffset = new Vector2(atlasPivot.X - (rect.Width / 2), atlasPivot.Y - (rect.Height / 2));
            }
        }

        /// <summary>
        /// Returns null when VertextArray is already set or Texture is missing. Otherwise it
        /// returns four (x, y) corners of a frame- or texture-sized rectangle centred on the origin
        /// and shifted by -PivotOffset.
        /// </summary>
        public float[] GetDefaultVertices()
        {
            float[] vertices = null;
            if ((VertextArray == null) && (Texture != null))
            {
                vertices = new float[8];

                float width;
                float height;

                if (Atlas != null)
                {
                    Rectangle rect = Atlas.GetFrameRectangle(AtlasFrame);
                    width = rect.Width;
                    height = rect.Height;
                }
                else
                {
                    width = Texture.Width;
                    height = Texture.Height;
                }

                // Orientation sets the corner order. TopBottom lists the negative-y row left to
                // right, then the positive-y row; for 64x32 with pivot (8, 0) that is (-40,-16),
                // (24,-16), (-40,16), (24,16). BottomTop is that list reversed. Any other
                // orientation lists the left column from positive to negative y, then the right
                // column.
                switch (Orientation)
                {
                    case PolygonOritentation.TopBottom:
                        {
                            vertices[0] = -(width / 2) - PivotOffset.X; vertices[1] = -(height / 2) - PivotOffset.Y;
                            vertices[2] = +(width / 2) - PivotOffset.X; vertices[3] = -(height / 2) - PivotOffset.Y;
                            vertices[4] = -(width / 2) - PivotOffset.X; vertices[5] = +(height / 2) - PivotOffset.Y;
                            vertices[6] = +(width / 2) - PivotOffset.X; vertices[7] = +(height / 2) - PivotOffset.Y;
                            break;
                        }
                    case PolygonOritentation.BottomTop:
                        {
                            vertices[0] = +(width / 2) - PivotOffset.X; vertices[1] = +(height / 2) - PivotOffset.Y;
                            vertices[2] = -(width / 2) - PivotOffset.X; vertices[3] = +(height / 2) - PivotOffset.Y;
                            vertices[4] = +(width / 2) - PivotOffset.X; vertices[5] = -(height / 2) - PivotOffset.Y;
                            vertices[6] = -(width / 2) - PivotOffset.X; vertices[7] = -(height / 2) - PivotOffset.Y;
                            break;
                        }
                    default:
                        {
                            vertices[0] = -(width / 2) - PivotOffset.X; vertices[1] = +(height / 2) - PivotOffset.Y;
                            vertices[2] = -(width / 2) - PivotOffset.X; vertices[3] = -(height / 2) - PivotOffset.Y;
                            vertices[4] = +(width / 2) - PivotOffset.X; vertices[5] = +(height / 2) - PivotOffset.Y;
                            vertices[6] = +(width / 2) - PivotOffset.X; vertices[7] = -(height / 2) - PivotOffset.Y;
                            break;
                        }
                }
            }

            return vertices;
        }
    }
}
