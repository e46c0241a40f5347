// Stand-in for the Spine runtime (namespace Spine): reads the .atlas text (pages, and regions
// with their rectangles on the page); each page's texture is loaded through the game's
// TextureLoader. Timelines are not applied to bones anywhere in this stand-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Spine
{
    public interface TextureLoader
    {
        void Load(AtlasPage page, String path);
        void Unload(Object texture);
    }

    public class AtlasPage
    {
        public string name;
        public object rendererObject;
        public int width;
        public int height;
    }

    public class AtlasRegion
    {
        public AtlasPage page;
        public string name;
        public int x;
        public int y;
        /// <summary>Size of the image as drawn, before any rotation on the page.</summary>
        public int width;
        public int height;
        public float u;
        public float v;
        public float u2;
        public float v2;
        /// <summary>Stored on the page turned by 90 degrees.</summary>
        public bool rotate;
    }

    public class Atlas
    {
        private List<AtlasPage> _pages = new List<AtlasPage>();
        private List<AtlasRegion> _regions = new List<AtlasRegion>();

        /// <summary>
        /// A blank line ends a page; its first line names the texture file (relative to dir),
        /// lines with a colon are properties, others start a region. Page sizes are taken from the
        /// loaded textures before the regions' texture coordinates are worked out.
        /// </summary>
        public Atlas(TextReader reader, string dir, TextureLoader textureLoader)
        {
            AtlasPage page = null;
            AtlasRegion region = null;
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                {
                    page = null;
                    region = null;
                    continue;
                }
                if (page == null)
                {
                    page = new AtlasPage() { name = line };
                    _pages.Add(page);
                    continue;
                }
                int colon = line.IndexOf(':');
                if (colon < 0)
                {
                    region = new AtlasRegion() { page = page, name = line };
                    _regions.Add(region);
                    continue;
                }
                string key = line.Substring(0, colon).Trim();
                int[] values = ReadInts(line.Substring(colon + 1));
                if (region == null)
                {
                    if (key == "size" && values.Length >= 2)
                    {
                        page.width = values[0];
                        page.height = values[1];
                    }
                }
                else if (key == "rotate")
                {
                    string value = line.Substring(colon + 1).Trim();
                    region.rotate = value == "true" || (values.Length > 0 && values[0] % 180 != 0);
                }
                else if (key == "xy" && values.Length >= 2)
                {
                    region.x = values[0];
                    region.y = values[1];
                }
                else if (key == "size" && values.Length >= 2)
                {
                    region.width = values[0];
                    region.height = values[1];
                }
                else if (key == "bounds" && values.Length >= 4)
                {
                    region.x = values[0];
                    region.y = values[1];
                    region.width = values[2];
                    region.height = values[3];
                }
            }

            foreach (AtlasPage p in _pages)
                textureLoader.Load(p, Path.Combine(dir ?? "", p.name));

            foreach (AtlasRegion r in _regions)
            {
                float pageWidth = r.page.width;
                float pageHeight = r.page.height;
                r.u = r.x / pageWidth;
                r.v = r.y / pageHeight;
                r.u2 = (r.x + (r.rotate ? r.height : r.width)) / pageWidth;
                r.v2 = (r.y + (r.rotate ? r.width : r.height)) / pageHeight;
            }
        }

        private static int[] ReadInts(string value)
        {
            List<int> result = new List<int>();
            foreach (string part in value.Split(','))
            {
                int number;
                if (int.TryParse(part.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                    result.Add(number);
            }
            return result.ToArray();
        }

        public AtlasRegion FindRegion(string name)
        {
            foreach (AtlasRegion r in _regions)
            {
                if (r.name == name)
                    return r;
            }
            return null;
        }
    }
}
