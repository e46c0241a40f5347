// Stand-in for the Spine runtime (namespace Spine): region and bounding-box attachments, and
// the loader that finds a region attachment's image in the atlases. Timelines are not applied
// to bones in this stand-in, so attachments stay as the setup pose has them.
using System;

namespace Spine
{
    public abstract class Attachment
    {
        public string Name { get; private set; }

        protected Attachment(string name)
        {
            Name = name;
        }
    }

    public class BoundingBoxAttachment : Attachment
    {
        /// <summary>Polygon corners as x, y pairs in the bone's space.</summary>
        public float[] Vertices;

        public BoundingBoxAttachment(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// A textured quad. Corners are kept in the order bottom-left, top-left, top-right,
    /// bottom-right, as x, y pairs.
    /// </summary>
    public class RegionAttachment : Attachment
    {
        public float X;
        public float Y;
        public float Rotation;
        public float ScaleX = 1;
        public float ScaleY = 1;
        public float Width;
        public float Height;
        public float R = 1;
        public float G = 1;
        public float B = 1;
        public float A = 1;
        /// <summary>The atlas page's texture.</summary>
        public object RendererObject;
        /// <summary>Corners in the bone's space.</summary>
        public float[] Offset = new float[8];
        public float[] UVs = new float[8];

        public RegionAttachment(string name) : base(name)
        {
        }

        public void SetUVs(float u, float v, float u2, float v2, bool rotate)
        {
            if (rotate)
            {
                SetCorners(UVs, u2, v2, u, v2, u, v, u2, v);
            }
            else
            {
                SetCorners(UVs, u, v2, u, v, u2, v, u2, v2);
            }
        }

        /// <summary>Works out the corners from the position, rotation, scale and size.</summary>
        public void UpdateOffset()
        {
            float halfWidth = Width / 2 * ScaleX;
            float halfHeight = Height / 2 * ScaleY;
            float radians = Rotation * (float)Math.PI / 180;
            float cos = (float)Math.Cos(radians);
            float sin = (float)Math.Sin(radians);
            float[] corners = { -halfWidth, -halfHeight, -halfWidth, halfHeight, halfWidth, halfHeight, halfWidth, -halfHeight };
            for (int i = 0; i < 8; i += 2)
            {
                Offset[i] = corners[i] * cos - corners[i + 1] * sin + X;
                Offset[i + 1] = corners[i] * sin + corners[i + 1] * cos + Y;
            }
        }

        /// <summary>Places the corners by the bone's world transform.</summary>
        public void ComputeWorldVertices(Bone bone, float[] worldVertices)
        {
            for (int i = 0; i < 8; i += 2)
            {
                worldVertices[i] = Offset[i] * bone.A + Offset[i + 1] * bone.B + bone.WorldX;
                worldVertices[i + 1] = Offset[i] * bone.C + Offset[i + 1] * bone.D + bone.WorldY;
            }
        }

        private static void SetCorners(float[] array, float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4)
        {
            array[0] = x1;
            array[1] = y1;
            array[2] = x2;
            array[3] = y2;
            array[4] = x3;
            array[5] = y3;
            array[6] = x4;
            array[7] = y4;
        }
    }

    public class AtlasAttachmentLoader
    {
        private Atlas[] _atlasArray;

        public AtlasAttachmentLoader(params Atlas[] atlasArray)
        {
            if (atlasArray == null)
                throw new ArgumentNullException("atlasArray");
            _atlasArray = atlasArray;
        }

        /// <summary>Throws when no atlas holds the region, as the runtime does.</summary>
        public RegionAttachment NewRegionAttachment(Skin skin, string name, string path)
        {
            AtlasRegion region = null;
            foreach (Atlas atlas in _atlasArray)
            {
                if (atlas == null)
                    continue;
                region = atlas.FindRegion(path);
                if (region != null)
                    break;
            }
            if (region == null)
                throw new Exception("Region not found in atlas: " + path + " (region attachment: " + name + ")");
            RegionAttachment attachment = new RegionAttachment(name);
            attachment.RendererObject = region.page.rendererObject;
            attachment.SetUVs(region.u, region.v, region.u2, region.v2, region.rotate);
            return attachment;
        }

        public BoundingBoxAttachment NewBoundingBoxAttachment(Skin skin, string name)
        {
            return new BoundingBoxAttachment(name);
        }
    }
}
