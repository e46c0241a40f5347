/*
 * Loads a bitmap font from its text description, measures strings and draws them glyph by glyph
 * through a SpriteBatch. LoadText fills the page list, character map and kerning map. Load then
 * passes the font's directory to BMFontLoader and calls Init, which loads one texture per page, so
 * drawing only works after that sequence. Write and WrapWrite both end in WriteSubstring, which
 * walks the text, applies kerning and inline color codes, and uses MeasureFont to align lines. A
 * backslash followed by a digit switches to one of ten palette colors, which the constructor,
 * SetColor and LoadFromIniFile fill.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SyreVel.Font.BMFont {
  public class BMFont : IEnumerable<Character> {
    /// <summary>
    /// Sentinel for MeasureFontMaxWidth meaning lines are never broken by width.
    /// </summary>
    public const int NoMaxWidth = -1;

    /// <summary>
    /// Filled by Init from Pages in page order; a glyph's TexturePage indexes this list when it is
    /// drawn.
    /// </summary>
    public List<Texture2D> TextureList;

    private SpriteBatch _spriteBatch;
    /// <summary>
    /// Ten-slot palette: slot n is chosen in text by a backslash followed by digit n, and slot 0 is
    /// also the default draw color.
    /// </summary>
    private Color[] _colorArray;


    public int AlphaChannel { get; set; }
    public int BaseHeight { get; set; }
    public int BlueChannel { get; set; }
    public bool Bold { get; set; }
    public IDictionary<char, Character> Characters { get; set; }

    public string Charset { get; set; }

    public string FamilyName { get; set; }

    public int FontSize { get; set; }

    public int GreenChannel { get; set; }

    public bool Italic { get; set; }

    /// <summary>
    /// Returns the glyph for a character, or a default Character (zero advance, empty bounds, page
    /// 0) when the font has none, so missing glyphs take no width.
    /// </summary>
    public Character this[char character] {
      get {
        Character returnChar;
        Characters.TryGetValue(character, out returnChar);
        return returnChar;
      }
    }

    public IDictionary<Kerning, int> Kernings { get; set; }

    public int LineHeight { get; set; }

    public int OutlineSize { get; set; }

    public bool Packed { get; set; }

    public Padding Padding { get; set; }

    public Page[] Pages { get; set; }

    public int RedChannel { get; set; }

    public bool Smoothed { get; set; }

    /// <summary>
    /// Horizontal, vertical
    /// </summary>
    public Point Spacing { get; set; }

    public int StretchedHeight { get; set; }

    public int SuperSampling { get; set; }

    public Vector2 TextureSize { get; set; }

    public bool Unicode { get; set; }




    /// <summary>
    /// Init default colors
    /// </summary>
    public BMFont() {
      _colorArray = new Color[10];
      for (int i = 0; i < _colorArray.Length; i++) {
        _colorArray[i] = Color.White;
      }
    }


    /// <summary>
    /// Valid indexes are 0 to 9; any other index is ignored without error.
    /// </summary>
    public void SetColor(int arrayIndex, Color color) {
      if (arrayIndex >= 0 && arrayIndex < _colorArray.Length) {
        _colorArray[arrayIndex] = color;
      }
    }




    public int GetKerning(char previous, char current) {
      // Kerning equality ignores Amount, so a probe with amount 0 finds the stored pair; pairs
      // absent from the map give 0.
      var kerning = new Kerning(previous, current, 0);
      if (!Kernings.TryGetValue(kerning, out var amount)) {
        return 0;
      }

      return amount;
    }

    /// <summary>
    /// Load textures after loaded from file
    /// </summary>
    public void Init() {
      // Needs Pages from LoadText and the shared graphics device; a page texture that fails to
      // load is logged and not added to TextureList.
      TextureList = new List<Texture2D>();
      _spriteBatch = new SpriteBatch(GameCore.GraphicsDeviceStatic);

      foreach (var page in Pages) {
        var texture = GameCore.GlobalContent.LoadTexture(page.FileName, page.FileName);

        if (texture != null) {
          TextureList.Add(texture);
        }
        else {
          GameCore.LogErr("Unable to load font texture '{0}'", page.FileName);
        }
      }
    }

    private void WriteCharacter(SpriteBatch spriteBatch, Character character,
      Vector2 position, Vector2 scale, Color? color) {

      // WriteSubstring always passes a color, so Value is read directly; the glyph's Bounds select
      // its area of the page texture.
      var texture = TextureList[character.TexturePage];
      spriteBatch.Draw(texture, position, character.Bounds, color.Value, 0f, Vector2.Zero, scale, SpriteEffects.None, 0);
    }



    /// <summary>
    /// Calculates complete text height for given number of lines (multiplies of '\n' + 1)
    /// </summary>
    public float GetTextHeight(string text, float scaleY) { 
      int lines = 1;
      for (int i = 0, l = text.Length; i < l; i++) {
        if (text[i] == '\n') {
          lines += 1;
        }
      }

      // Example: "a\nb" with LineHeight 20 and scaleY 1.5 gives 2 * 20 * 1.5 = 60.
      return lines * LineHeight * scaleY;
    }

    public int Write(SpriteBatch spriteBatch, string text, float x, float y, Vector2 scale, 
             Color? color = null, TextAlign align = TextAlign.Left, int maxWidth = 0, 
             float alphaFactor = 1f, float lineHeight = -1, BlendModeEnum blendMode = BlendModeEnum.Normal) {
      // Without an explicit color, palette slot 0 is used as the color that a non-digit color code
      // falls back to.
      Color initColor = color ?? _colorArray[0];
      Color currentColor = initColor;

      return WriteSubstring(spriteBatch, text, x, y, scale, initColor, ref currentColor, align, 0, -1, maxWidth, alphaFactor, lineHeight, blendMode);
    }

    /// <summary>
    /// Writes part of text starting from offset (number of characters) with maximum length (length) number of characters.
    /// </summary>
    /// <returns>number of lines</returns>
    private int WriteSubstring(SpriteBatch spriteBatch, string text, float x, float y, Vector2 scale,
      Color initColor, ref Color currentColor, 
      TextAlign align = TextAlign.Left, int offset = 0, int length = -1, int maxWidth = 0, 
      float alphaFactor = 1f, float lineHeight = -1, BlendModeEnum blendMode = BlendModeEnum.Normal) {

      // initX is kept so each new line and the maxWidth test restart from the starting x.
      float initX = x;
      int lines = 1;

      // Center shifts x left by half the scaled width of the text up to the first newline, and
      // Right by the full width; IndexOf gives -1 when there is no newline, and a length of -1
      // measures to the end.
      if (align == TextAlign.Center) {
        int nl = text.IndexOf('\n');
        x -= MeasureFont(text, 0, nl).X / 2f * scale.X;
      }
      else if (align == TextAlign.Right) {
        int nl = text.IndexOf('\n');
        x -= MeasureFont(text, 0, nl).X * scale.X;
      }

      char previousCharacter = ' ';
      bool changeColor = false;

      // offset is clamped into the text, and a negative length or one reaching past the end means
      // up to the end of the text.
      int stopAt = text.Length;
      if (offset < 0) offset = 0;
      else if (offset > stopAt) offset = stopAt;
      if (length >= 0 && offset + length < stopAt) stopAt = offset + length;

      for (int i = offset; i < stopAt; i++) {
        char currentCharacter = text[i];

        // The character after a backslash is consumed as a color code: a digit picks that palette
        // slot (a backslash then 3 selects _colorArray[3]), and anything else restores initColor.
        if (changeColor) {
          if (Char.IsDigit(currentCharacter)) {
            currentColor = _colorArray[currentCharacter - 48];
          }
          else {
            currentColor = initColor;
          }

          changeColor = false;
          continue;
        }
        else {
          switch (currentCharacter) {
            case '\n':

              // Each new line restarts at initX and is realigned by the width of the text up to
              // the next newline.
              x = initX;
              if (align == TextAlign.Center) {
                int nl = text.IndexOf('\n', i + 1);
                x -= MeasureFont(text, i + 1, nl >= 0 ? (nl - i - 1) : -1).X / 2f * scale.X;
              }
              else if (align == TextAlign.Right) {
                int nl = text.IndexOf('\n', i + 1);
                x -= MeasureFont(text, i + 1, nl >= 0 ? (nl - i - 1) : -1).X * scale.X;
              }

              // A positive lineHeight argument replaces the font's LineHeight scaled by scale.Y.
              y += lineHeight > 0 ? lineHeight : LineHeight * scale.Y;
              lines++;

              continue;
            case '\r':
              continue;
          }

          if (currentCharacter == '\\') {
            changeColor = true;
            continue;
          }
        }

        // Example: alpha 255 with alphaFactor 0.5 becomes 127 after the byte cast.
        Color newColor = currentColor;
        newColor.A = (byte)(currentColor.A * alphaFactor);

        // Additive mode multiplies RGB by the alpha and then clears A, so the blend adds the
        // color; otherwise FromNonPremultiplied converts it to premultiplied form.
        if (blendMode == BlendModeEnum.Additive) {
          newColor *= ((float)(newColor.A) / (float)byte.MaxValue);
          newColor.A = 0;
        }
        else {
          newColor = Color.FromNonPremultiplied(newColor.R, newColor.G, newColor.B, newColor.A);
        }

        Character character = this[currentCharacter];
        int kerning = GetKerning(previousCharacter, currentCharacter);
        // Kerning shifts both the drawing position and the advance; previousCharacter starts as a
        // space, so the first glyph is kerned against a space.
        float advance = (character.XAdvance + kerning) * scale.X;

        // With a positive maxWidth, a glyph whose advance would reach maxWidth from initX is
        // skipped without moving x, so the text is clipped, not wrapped.
        if ((maxWidth <= 0) || (maxWidth > (x + advance - initX))) {
          WriteCharacter(spriteBatch, character, new Vector2(x + ((character.Offset.X + kerning) * scale.X), y + character.Offset.Y * scale.Y), scale, newColor);
          x += advance;
        }
        previousCharacter = currentCharacter;
      }

      // The count is one plus the newlines met within the written range.
      return lines;
    }

    /// <summary>
    /// Write text with wrapping. Line must end on space and withing given lineWidth.
    /// </summary>
    public int WrapWrite(SpriteBatch spriteBatch, string text, float x, float y, int lineWidth, Vector2 scale, Color? color = null, float alphaFactor = 1f, int lineHeight = -1) {
      // wordStart is the start of the current line, wordEnd the end of the words already accepted
      // for it, and wordWrapStart the end of the next candidate word.
      int wordStart = 0;
      int wordEnd = 0;
      int writeLength = text.Length;
      bool forceLineEnd = false;
      int lines = 0;

      Color initColor = color ?? _colorArray[0];
      Color currentColor = initColor;

      while (wordStart < writeLength) {
        // find line end (next '\n' or word overlap)
        // find starting non-space
        if (forceLineEnd) {
          while (wordEnd < writeLength && text[wordEnd] == ' ') wordEnd += 1;
          // After a forced break, leading spaces are skipped; if only spaces remain, no more lines
          // are written.
          if (wordEnd >= writeLength) break;
          forceLineEnd = false;
          wordStart = wordEnd;
        }

        // find word end
        int wordWrapStart = wordEnd;
        for (; wordWrapStart < writeLength; wordWrapStart += 1) {
          if (text[wordWrapStart] == ' ' || text[wordWrapStart] == '\n') break;
        }

        // The candidate line runs from wordStart through the next word and is measured in scaled
        // pixels to compare with lineWidth.
        float textLength = (MeasureFont(text, wordStart, wordWrapStart - wordStart).X * scale.X);
        bool found = false;
        // Too wide: the line ends at wordEnd, before this word, unless no word was accepted yet,
        // in which case the single long word is written whole past the width.
        if (textLength >= lineWidth) {
          found = true;
          forceLineEnd = true;
          if (wordEnd == wordStart) wordEnd = wordWrapStart;
        }
        else if (wordWrapStart >= writeLength || text[wordWrapStart] == '\n') {
          // Reaching the end of the text or a newline ends the line after this word.
          found = true;
          wordEnd = wordWrapStart;
        }

        if (found) {
          // Example: with lineWidth 100 and "aa bb cc", where "aa bb" measures 90 and "aa bb cc"
          // 140, the first line writes "aa bb" with its trailing space trimmed, the next writes
          // "cc", and 2 is returned.
          int writeLen = wordEnd - wordStart;
          // remove spaces from the end
          while (writeLen > 0 && text[wordStart + writeLen - 1] == ' ') { writeLen -= 1; }
          // maxWidth 0 turns off clipping, and passing currentColor by reference lets a color code
          // carry over to later lines.
          WriteSubstring(spriteBatch, text, x, y, scale, initColor, ref currentColor, TextAlign.Left, wordStart, writeLen, 0, alphaFactor, lineHeight);

          lines += 1;
          // Any lineHeight of 0 or more is used as the line step here; only negative values fall
          // back to LineHeight times scale.Y.
          y += lineHeight >= 0 ? lineHeight : (LineHeight * scale.Y);

          wordStart = wordEnd;
          // A newline that ended the line is stepped over so it does not begin the next one.
          if (wordStart < writeLength && text[wordStart] == '\n') { wordEnd += 1; wordStart += 1; }
        }
        else {
          // The word fits: accept it together with the space after it and test the next word.
          wordEnd = wordWrapStart + 1;
        }
      }

      return lines;
    }

    public virtual void Load(Stream stream, string fileName) {
      if (stream == null) {
        throw new ArgumentNullException(nameof(stream));
      }

      if (!stream.CanSeek) {
        throw new ArgumentException("Stream must be seekable in order to determine file format.", nameof(stream));
      }

      LoadText(stream);

      // The directory of fileName goes to BMFontLoader.QualifyResourcePaths, and Init runs last
      // because it needs Pages from LoadText.
      var path = System.IO.Path.GetDirectoryName(fileName);
      BMFontLoader.QualifyResourcePaths(this, path);

      Init();
    }

    public void LoadFromFile(string fileName) {
      if (string.IsNullOrEmpty(fileName)) {
        throw new ArgumentNullException(nameof(fileName));
      }

      if (!File.Exists(fileName)) {
        throw new FileNotFoundException($"Cannot find file '{fileName}'.", fileName);
      }

      using (var stream = File.OpenRead(fileName)) {
        Load(stream, fileName);
      }
    }

    public void LoadText(string text) {
      using (var reader = new StringReader(text)) {
        LoadText(reader);
      }

    }

    public void LoadText(Stream stream) {
      if (stream == null) {
        throw new ArgumentNullException(nameof(stream));
      }

      // Disposing the StreamReader also closes the given stream.
      using (TextReader reader = new StreamReader(stream)) {
        LoadText(reader);
      }
    }

    public virtual void LoadText(TextReader reader) {
      if (reader == null) {
        throw new ArgumentNullException(nameof(reader));
      }

      // The SortedDictionary keeps pages ordered by id, so Pages and TextureList follow id order;
      // a repeated page id or character id makes Add throw.
      IDictionary<int, Page> pages = new SortedDictionary<int, Page>();
      IDictionary<Kerning, int> kernings = new Dictionary<Kerning, int>();
      IDictionary<char, Character> characters = new Dictionary<char, Character>();


      string line;
      do {
        line = reader.ReadLine();

        if (line != null) {
          // The first token of each line names the record type; lines with other record types are
          // ignored.
          var parts = BMFontLoader.Split(line, ' ');

          if (parts.Length == 0) {
            continue;
          }

          switch (parts[0]) {
            case "info":
              FamilyName = BMFontLoader.GetNamedString(parts, "face");
              FontSize = BMFontLoader.GetNamedInt(parts, "size");
              Bold = BMFontLoader.GetNamedBool(parts, "bold");
              Italic = BMFontLoader.GetNamedBool(parts, "italic");
              Charset = BMFontLoader.GetNamedString(parts, "charset");
              Unicode = BMFontLoader.GetNamedBool(parts, "unicode");
              StretchedHeight = BMFontLoader.GetNamedInt(parts, "stretchH");
              Smoothed = BMFontLoader.GetNamedBool(parts, "smooth");
              SuperSampling = BMFontLoader.GetNamedInt(parts, "aa");
              Padding = BMFontLoader.ParsePadding(BMFontLoader.GetNamedString(parts, "padding"));
              Spacing = BMFontLoader.ParsePoint(BMFontLoader.GetNamedString(parts, "spacing"));
              OutlineSize = BMFontLoader.GetNamedInt(parts, "outline");
              break;
            case "common":
              LineHeight = BMFontLoader.GetNamedInt(parts, "lineHeight");
              BaseHeight = BMFontLoader.GetNamedInt(parts, "base");
              TextureSize = new Vector2(
                  BMFontLoader.GetNamedInt(parts, "scaleW"),
                  BMFontLoader.GetNamedInt(parts, "scaleH"));
              Packed = BMFontLoader.GetNamedBool(parts, "packed");
              AlphaChannel = BMFontLoader.GetNamedInt(parts, "alphaChnl");
              RedChannel = BMFontLoader.GetNamedInt(parts, "redChnl");
              GreenChannel = BMFontLoader.GetNamedInt(parts, "greenChnl");
              BlueChannel = BMFontLoader.GetNamedInt(parts, "blueChnl");
              break;
            case "page":
              var id = BMFontLoader.GetNamedInt(parts, "id");
              var pageFileName = BMFontLoader.GetNamedString(parts, "file");
              pages.Add(id, new Page(id, pageFileName));
              break;
            case "char": {
                var character = new Character {
                  Char = (char)(BMFontLoader.GetNamedInt(parts, "id")),
                  Bounds = new Rectangle(
                       BMFontLoader.GetNamedInt(parts, "x"),
                       BMFontLoader.GetNamedInt(parts, "y"),
                       BMFontLoader.GetNamedInt(parts, "width"),
                       BMFontLoader.GetNamedInt(parts, "height")),
                  Offset = new Point(
                       BMFontLoader.GetNamedInt(parts, "xoffset"),
                       BMFontLoader.GetNamedInt(parts, "yoffset")),
                  XAdvance = BMFontLoader.GetNamedInt(parts, "xadvance"),
                  TexturePage = BMFontLoader.GetNamedInt(parts, "page"),
                  Channel = BMFontLoader.GetNamedInt(parts, "chnl")
                };
                characters.Add(character.Char, character);
                break;
              }
            case "kerning": {
                var kerning = new Kerning(
                    (char)BMFontLoader.GetNamedInt(parts, "first"),
                    (char)BMFontLoader.GetNamedInt(parts, "second"),
                    BMFontLoader.GetNamedInt(parts, "amount"));

                // For a repeated pair only the first amount is kept.
                if (!kernings.ContainsKey(kerning)) {
                  kernings.Add(kerning, kerning.Amount);
                }
                break;
              }
          }
        }
      }
      while (line != null);

      // Pages, Characters and Kernings are replaced only after the whole text is read, while info
      // and common values are set as their lines are parsed.
      Pages = BMFontLoader.ToArray(pages.Values);
      Characters = characters;
      Kernings = kernings;
    }

    public Vector2 MeasureFont(string text, int offset = 0, int length = -1) { 
      return MeasureFontMaxWidth(text, NoMaxWidth, offset, length);
    }

    /// <summary>
    /// Returns the unscaled size of a range of text in font units; scale must be applied by the
    /// caller, as WriteSubstring and WrapWrite do.
    /// </summary>
    public Vector2 MeasureFontMaxWidth(string text, double maxWidth, int offset = 0, int length = -1) {
      if (string.IsNullOrEmpty(text)) {
        return Vector2.Zero;
      }

      char prevChar = ' ';
      int currentLineWidth = 0;
      int currentLineHeight = LineHeight;
      int numberOfLines = 0;
      int stringWidth = 0;
      int stringHeight = 0;

      int stopAt = text.Length;
      if (offset < 0) offset = 0;
      else if (offset > stopAt) offset = stopAt;
      if (length >= 0 && offset + length < stopAt) stopAt = offset + length;

      for (int i = offset; i < stopAt; i++) {
        char currentChar = text[i];

        if (currentChar == '\r') continue;

        // A backslash and the color code character after it take no width, matching how
        // WriteSubstring consumes them.
        if (currentChar == '\\') {
          i++;
          continue;
        }

        if (currentChar == '\n') {
          stringWidth = Math.Max(stringWidth, currentLineWidth);
          currentLineWidth = 0;
          currentLineHeight = LineHeight;
          numberOfLines += 1;
          prevChar = ' ';
          continue;
        }

        var fontChar = this[currentChar];
        int kerning = GetKerning(prevChar, currentChar);
        int advance = fontChar.XAdvance + kerning;

        // With a max width, a glyph that would make the line reach maxWidth starts a new line and
        // is kerned again against a space.
        if (maxWidth != NoMaxWidth && (currentLineWidth + advance) >= maxWidth) {
          stringWidth = Math.Max(stringWidth, currentLineWidth);
          currentLineWidth = 0;
          currentLineHeight = LineHeight;
          numberOfLines += 1;
          prevChar = ' ';
          advance = fontChar.XAdvance + GetKerning(prevChar, currentChar);
        }

        currentLineWidth += advance;
        // A line is as tall as LineHeight or its tallest glyph bottom (height plus y offset),
        // whichever is larger.
        currentLineHeight = Math.Max(currentLineHeight, fontChar.Bounds.Height + fontChar.Offset.Y);
        prevChar = currentChar;
      }

      // Finished lines count LineHeight each, and a non-empty last line adds its own height:
      // "ab\ncd" gives LineHeight plus the second line's height, while "ab\n" gives LineHeight
      // alone.
      stringHeight = numberOfLines * LineHeight;
      if (currentLineWidth > 0) {
        stringHeight += currentLineHeight;
      }

      var rv = new Vector2(Math.Max(currentLineWidth, stringWidth), stringHeight);
      return rv;
    }

    internal void LoadFromIniFile(IniFile iniFile, GameContent content) {
      // Reads key lines until the next main section, which ends this font's block.
      while (iniFile.NextLine(true)) {
        if (DataLoader.CheckParams(iniFile, content)) continue;
        if (iniFile.ValueType == IniFileValueType.MainSection) {
          break;
        }
        else if (iniFile.KeyEquals("file")) {
          try {
            ContentArchive archive;

            using (Stream stream = GameContent.GetFileStream(iniFile.Value, out archive)) {

              // Load rejects non-seekable streams, so a stream from a zip archive is first copied
              // into a MemoryStream and rewound.
              if (archive.Type == ContentArchiveTypeEnum.ZipFile) {
                using (Stream memStream = new MemoryStream()) {
                  stream.CopyTo(memStream);
                  memStream.Position = 0;
                  Load(memStream, iniFile.Value);
                }
              }
              else {
                Load(stream, iniFile.Value);
              }
            }
          }
          catch (Exception ex) {
            // A failed load is logged and the remaining keys are still read.
            GameCore.LogErr("Unable to load BM Font from file '{0}' - Ex: {1}", iniFile.Value, ex);
          }

        }
        else if (iniFile.KeyEquals("color") && iniFile.TryGetIntArray(3, 4, out var colorRGB)) {
          // A color line takes 3 or 4 integers for the palette slot from GetIdIntValue(0), which
          // must be 0 to 9; alpha defaults to 255.
          var colorIndex = iniFile.GetIdIntValue(0);
          if (colorIndex < 0 || colorIndex >= _colorArray.Length) {
            iniFile.LogErr("Color index out of range [0 - {0}]", _colorArray.Length - 1);
            continue;
          }
          _colorArray[colorIndex] = new Color(colorRGB[0], colorRGB[1], colorRGB[2], colorRGB.Length > 3 ? colorRGB[3] : 255);
        }
        else {
          iniFile.LogErr("Unknown font command");
        }
      }
    }

    public System.Collections.Generic.IEnumerator<Character> GetEnumerator() {
      // Yields glyphs in the character dictionary's order.
      foreach (var c in Characters) {
        yield return c.Value;
      }
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
      return GetEnumerator();
    }
  }
}
