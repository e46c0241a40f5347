/*
 * Draws ASCII text from one texture laid out as a grid of cells, one glyph per cell in row-major
 * order starting at FirstCharNumber. LoadTexture and SetGrid must both run before use. Write
 * returns quietly without a texture, but width lookups index the rectangle array that SetGrid
 * builds. Each byte minus FirstCharNumber selects its source rectangle, so every byte must fall
 * within the grid.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Text;

namespace SyreVel
{
    public class BitmapFont
    {
        public string Id;
        public int FirstCharNumber;
        private Texture2D _texture;
        /// <summary>
        /// Index is the ASCII byte minus FirstCharNumber.
        /// </summary>
        private Rectangle[] _charRect;

        public BitmapFont(string id)
        {
            Id = id;
            // 32 is the ASCII space, so the first grid cell holds the space glyph.
            FirstCharNumber = 32;
        }

        public bool LoadTexture(string filename)
        {
            _texture = GameCore.GlobalContent.LoadTexture(filename, filename, false);
            return true;
        }

        /// <summary>
        /// Each rectangle starts at its cell's top-left corner and uses defaultCharWidth as its
        /// width, so all glyphs share one advance. E.g. a 16 by 6 grid of 32-pixel cells gives 96
        /// glyphs, and glyph 17 sits at (32, 32). Always returns true.
        /// </summary>
        public bool SetGrid(int gridWidth, int gridHeight, int gridCharWidth, int gridCharHeight, int defaultCharWidth)
        {
            _charRect = new Rectangle[gridWidth * gridHeight];
            int x = 0;
            int y = 0;
            for (int i = 0; i < _charRect.Length; i++)
            {
                _charRect[i] = new Rectangle(x * gridCharWidth, y * gridCharHeight, defaultCharWidth, gridCharHeight);
                x++;
                if (x >= gridWidth)
                {
                    x = 0;
                    y++;
                }
            }
            return true;
        }

        public int GetCharWidth(byte asciByte)
        {
            return _charRect[asciByte - FirstCharNumber].Width;
        }

        public int GetTextWidth(string text)
        {
            int width = 0;
            // Encoding.ASCII turns characters outside ASCII into '?', so they are measured as that
            // glyph.
            byte[] asciNums = System.Text.Encoding.ASCII.GetBytes(text);
            foreach (byte asciByte in asciNums)
            {
                width += GetCharWidth(asciByte);
            }
            return width;
        }

        public void Write(SpriteBatch spriteBatch, string text, Vector2 pos, Color color, TextAlign align = TextAlign.Left, int maxWidth = 0)
        {
            Write(spriteBatch, text, pos.X, pos.Y, color, align, maxWidth);
        }

        public void Write(SpriteBatch spriteBatch, string text, float x, float y, Color color, TextAlign align = TextAlign.Left, int maxWidth = 0)
        {
            if(text == null || _texture == null)
            {
                return;
            }
            byte[] asciNums = System.Text.Encoding.ASCII.GetBytes(text);
            Vector2 writeStart = new Vector2(x, y);

            switch (align)
            {
                case TextAlign.Left:
                    foreach (byte asciByte in asciNums)
                    {
                        int writeWidth = GetCharWidth(asciByte);
                        // Glyphs are drawn until the offset reaches maxWidth minus the next
                        // glyph's width. With 10-pixel glyphs and maxWidth 50, the loop stops at
                        // offset 40 after four glyphs. Positions are truncated to whole pixels.
                        if(maxWidth > 0 && writeStart.X - x >= maxWidth - writeWidth)
                        {
                            break;
                        }
                        writeStart = new Vector2((int)writeStart.X, (int)writeStart.Y);
                        spriteBatch.Draw(_texture, writeStart, _charRect[asciByte - FirstCharNumber], color);
                        writeStart.X += writeWidth;
                    }
                    break;
                case TextAlign.Right:
                    // x is the right edge here: glyphs are placed from the last character
                    // leftwards under the same maxWidth limit.
                    for (int i = asciNums.Length-1; i >= 0; i --)
                    {
                        int writeWidth = GetCharWidth(asciNums[i]);
                        if (maxWidth > 0 && x - writeStart.X >= maxWidth - writeWidth)
                        {
                            break;
                        }
                        writeStart.X -= writeWidth;
                        writeStart = new Vector2((int)writeStart.X, (int)writeStart.Y);
                        spriteBatch.Draw(_texture, writeStart, _charRect[asciNums[i] - FirstCharNumber], color);
                    }
                    break;
                case TextAlign.Center:
                    // The text is shifted left by half its total width (integer division), and
                    // maxWidth is not applied.
                    int totalWidth = 0;
                    foreach (byte asciByte in asciNums)
                    {
                        totalWidth += GetCharWidth(asciByte);
                    }
                    writeStart.X -= (totalWidth / 2);
                    writeStart = new Vector2((int)writeStart.X, (int)writeStart.Y);
                    foreach (byte asciByte in asciNums)
                    {
                        spriteBatch.Draw(_texture, writeStart, _charRect[asciByte - FirstCharNumber], color);
                        writeStart.X += GetCharWidth(asciByte);
                    }
                    break;
            }
        }
    }
}
