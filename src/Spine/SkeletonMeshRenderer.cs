using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Spine;

namespace SyreVel.Spine
{
    /// <summary>
    /// Draws a skeleton's slots: each slot's region attachment becomes a textured quad placed by
    /// its bone's world transform and tinted by the skeleton, slot and attachment colours. Quads
    /// are gathered into one MeshItem per run of the same texture and drawn at End (or when the
    /// hit flash changes) through GameCore.EffectLightBasic, which SpineRenderer begins between
    /// Begin and Draw with this renderer's blend state.
    /// </summary>
    public class SkeletonMeshRenderer
    {
        public GraphicsDevice Device { get; private set; }

        /// <summary>
        /// Textures hold premultiplied colour: the vertex colour is premultiplied too and the
        /// blend state is AlphaBlend; otherwise NonPremultiplied.
        /// </summary>
        public bool PremultipliedAlpha;

        private List<MeshItem> _items = new List<MeshItem>();
        private int _itemCount;
        private float[] _worldVertices = new float[8];
        private float _hitFactorAtBegin;

        public SkeletonMeshRenderer(GraphicsDevice device)
        {
            Device = device;
        }

        /// <summary>
        /// Sets the device states. The layer and light factor are the ones SpineRenderer hands on
        /// to EffectLightBasic.Begin right after this.
        /// </summary>
        public void Begin(Layer layer, float lightFactor)
        {
            Device.BlendState = PremultipliedAlpha ? BlendState.AlphaBlend : BlendState.NonPremultiplied;
            Device.RasterizerState = RasterizerState.CullNone;
            Device.DepthStencilState = DepthStencilState.None;
            Device.SamplerStates[0] = SamplerState.LinearClamp;
            _itemCount = 0;
            _hitFactorAtBegin = GameCore.EffectLightBasic.HitFactor;
        }

        /// <summary>
        /// Queues the visible slots in slot order. The matrix takes skeleton space to the space
        /// the effect's world matrix expects (the object's world matrix). Unless ignoreHitFactor,
        /// each slot flashes by its bone's HitFactor (set by the part on that bone).
        /// </summary>
        public void Draw(Skeleton skeleton, Matrix matrix, bool ignoreHitFactor)
        {
            for (int i = 0; i < skeleton.Slots.Count; i++)
            {
                Slot slot = skeleton.Slots.Items[i];
                RegionAttachment region = slot.Attachment as RegionAttachment;
                if (region == null)
                    continue;

                if (!ignoreHitFactor)
                {
                    float hitFactor = slot.Bone.HitFactor * Options.HitEffectFactor;
                    if (hitFactor != GameCore.EffectLightBasic.HitFactor)
                    {
                        Flush();
                        GameCore.EffectLightBasic.SetHitFactor(hitFactor);
                    }
                }

                float a = skeleton.A * slot.A * region.A;
                float r = skeleton.R * slot.R * region.R;
                float g = skeleton.G * slot.G * region.G;
                float b = skeleton.B * slot.B * region.B;
                if (PremultipliedAlpha)
                {
                    r *= a;
                    g *= a;
                    b *= a;
                }
                Color color = new Color(r, g, b, a);

                region.ComputeWorldVertices(slot.Bone, _worldVertices);
                MeshItem item = GetItem(region.RendererObject as Texture2D, 4, 6);
                int first = item.vertexCount;
                for (int c = 0; c < 4; c++)
                {
                    Vector2 position = Vector2.Transform(new Vector2(_worldVertices[c * 2], _worldVertices[c * 2 + 1]), matrix);
                    item.vertices[first + c] = new VertexPositionColorTexture(new Vector3(position, 0), color,
                        new Vector2(region.UVs[c * 2], region.UVs[c * 2 + 1]));
                }
                item.vertexCount += 4;

                // Corners run bottom-left, top-left, top-right, bottom-right: two triangles.
                int t = item.triangleCount;
                item.triangles[t] = first;
                item.triangles[t + 1] = first + 1;
                item.triangles[t + 2] = first + 2;
                item.triangles[t + 3] = first + 2;
                item.triangles[t + 4] = first + 3;
                item.triangles[t + 5] = first;
                item.triangleCount += 6;
            }
        }

        /// <summary>Draws what is queued and gives the effect back the hit flash it had at Begin.</summary>
        public void End()
        {
            Flush();
            GameCore.EffectLightBasic.SetHitFactor(_hitFactorAtBegin);
        }

        /// <summary>
        /// The last item while it has the same texture, else the next free one; its arrays are
        /// grown to take the given counts more.
        /// </summary>
        private MeshItem GetItem(Texture2D texture, int vertexCount, int indexCount)
        {
            MeshItem item = _itemCount > 0 ? _items[_itemCount - 1] : null;
            if (item == null || item.texture != texture)
            {
                if (_itemCount == _items.Count)
                    _items.Add(new MeshItem());
                item = _items[_itemCount++];
                item.texture = texture;
                item.vertexCount = 0;
                item.triangleCount = 0;
            }
            if (item.vertices.Length < item.vertexCount + vertexCount)
                Array.Resize(ref item.vertices, Math.Max(item.vertices.Length * 2, item.vertexCount + vertexCount));
            if (item.triangles.Length < item.triangleCount + indexCount)
                Array.Resize(ref item.triangles, Math.Max(item.triangles.Length * 2, item.triangleCount + indexCount));
            return item;
        }

        /// <summary>triangleCount counts indices, three to a triangle.</summary>
        private void Flush()
        {
            for (int i = 0; i < _itemCount; i++)
            {
                MeshItem item = _items[i];
                if (item.triangleCount == 0)
                    continue;
                GameCore.EffectLightBasic.SetTexture(item.texture);
                GameCore.EffectLightBasic.Apply();
                Device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, item.vertices, 0, item.vertexCount,
                    item.triangles, 0, item.triangleCount / 3);
            }
            _itemCount = 0;
        }
    }
}
