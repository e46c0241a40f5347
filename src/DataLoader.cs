/*
 * Reads the engine's ini-style data files and turns their sections into content objects. It also
 * loads textures as render targets with premultiplied alpha. LoadDataFile walks a file line by
 * line and offers each line first to CheckParams, which records editor settings and the current
 * texture in static fields. Later part sections read the editor fields and atlas sections read the
 * texture fields, so such a line applies to the sections after it until it is changed. Each
 * recognised section goes to a GameContent factory and then to its own LoadFromIniFile, which
 * consumes the section's lines. A separate loader fills the hero part choice collections in
 * GameJnG.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SyreVel;
using SyreVel.JnG;
using System;
using System.Collections.Generic;
using System.IO;

namespace SyreVel
{
    public static class DataLoader
    {
        /// <summary>
        /// Editor settings from the most recent editor_color, editor_set and editor_symbol lines.
        /// LoadDataFile resets them for each file and copies them into each part it creates.
        /// </summary>
        public static Color EditorColor;

        public static int EditorSet;

        public static int EditorSymbol;

        /// <summary>
        /// Texture state from the most recent texture or cached_texture line, used by atlas
        /// sections. Texture stays null after cached_texture, which keeps only the file name and
        /// sets CachedTexture.
        /// </summary>
        public static Texture2D Texture;

        public static string TextureFileName;

        public static bool CachedTexture;

        /// <summary>
        /// LoadTexture creates it when first needed and reuses it afterwards.
        /// </summary>
        public static SpriteBatch _spriteBatch;

        /// <summary>
        /// Decodes an image from the content archives and returns it redrawn into a new render
        /// target with premultiplied alpha. It returns null when the file is not found or cannot be
        /// decoded. Afterwards the device's render target is set to GameCore.ScreenRenderTarget,
        /// whatever it was before the call.
        /// </summary>
        public static Texture2D LoadTexture(string fileName)
        {
            Texture2D texture = null;
            ContentArchive archive;
            using (Stream fileStream = GameContent.GetFileStream(fileName, out archive))
            {
                if (fileStream != null)
                {
                    try
                    {
                        // Zip entry streams cannot seek, so the data is first copied into a memory
                        // stream. CopyTo leaves that stream's position at the end, which is why it
                        // is rewound before decoding.
                        if (archive.Type == ContentArchiveTypeEnum.ZipFile)
                        {
                            using (Stream stream = new MemoryStream())
                            {
                                fileStream.CopyTo(stream);
                                stream.Position = 0L;
                                texture = Texture2D.FromStream(GameCore.GraphicsDeviceStatic, stream);
                            }
                        }
                        else
                        {
                            texture = Texture2D.FromStream(GameCore.GraphicsDeviceStatic, fileStream);
                        }
                    }
                    catch (Exception ex)
                    {
                        GameCore.LogErr("Unable to load texture from file '{0}'. Ex: {1}", new object[]
                        {
                            fileName,
                            ex.ToString()
                        });
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            // The texture is non-null from here on, because both failure paths above return.
            GraphicsDevice graphicsDevice = GameCore.GraphicsDeviceManager.GraphicsDevice;
            RenderTarget2D renderTarget2D = new RenderTarget2D(graphicsDevice, texture.Width, texture.Height);
            graphicsDevice.SetRenderTarget(renderTarget2D);
            // The black clear gives the additive first pass a zero colour base.
            graphicsDevice.Clear(Color.Black);
            // First pass: colour = source × source alpha + black, which is premultiplied RGB. For
            // example, a pixel (200, 100, 0, 128) becomes about (100, 50, 0). The cleared alpha of
            // 255 with destination factor One makes the alpha saturate at 255, and the second pass
            // overwrites it.
            BlendState blendState = new BlendState
            {
                ColorWriteChannels = ColorWriteChannels.All,
                AlphaDestinationBlend = Blend.One,
                ColorDestinationBlend = Blend.One,
                AlphaSourceBlend = Blend.SourceAlpha,
                ColorSourceBlend = Blend.SourceAlpha
            };
            if (DataLoader._spriteBatch == null)
            {
                DataLoader._spriteBatch = new SpriteBatch(graphicsDevice);
            }
            DataLoader._spriteBatch.Begin(SpriteSortMode.Immediate, blendState, null, null, null, null, null);
            // The texture is drawn at its own bounds, so the target holds the image pixel for
            // pixel.
            DataLoader._spriteBatch.Draw(texture, texture.Bounds, Color.White);
            DataLoader._spriteBatch.End();
            // Second pass writes only the alpha channel: it replaces the alpha of the black clear
            // with the source alpha.
            BlendState blendState2 = new BlendState
            {
                ColorWriteChannels = ColorWriteChannels.Alpha,
                AlphaDestinationBlend = Blend.Zero,
                ColorDestinationBlend = Blend.One,
                AlphaSourceBlend = Blend.One,
                ColorSourceBlend = Blend.Zero
            };
            DataLoader._spriteBatch.Begin(SpriteSortMode.Immediate, blendState2, null, null, null, null, null);
            DataLoader._spriteBatch.Draw(texture, texture.Bounds, Color.White);
            DataLoader._spriteBatch.End();
            graphicsDevice.SetRenderTarget(GameCore.ScreenRenderTarget);
            // RenderTarget2D is a Texture2D, so callers can draw from the result directly.
            return renderTarget2D;
        }

        /// <summary>
        /// Scales a channel by alpha/255 and truncates the result. For example, colour 200 with
        /// alpha 128 gives 255 × 0.784 × 0.502 ≈ 100.4, returned as 100. The clamp keeps the cast
        /// within byte range.
        /// </summary>
        private static byte ApplyAlpha(byte color, byte alpha)
        {
            float colorFactor = color / 255f;
            float alphaFactor = alpha / 255f;
            int value = (int)(255f * colorFactor * alphaFactor);
            if (value < 0)
            {
                value = 0;
            }
            if (value > 255)
            {
                value = 255;
            }
            return (byte)value;
        }

        /// <summary>
        /// CPU counterpart of the render-target passes in LoadTexture. It reads every pixel, scales
        /// R, G and B by that pixel's own alpha and writes the array back, leaving A unchanged.
        /// Applying it a second time darkens the texture again.
        /// </summary>
        public static void PremultiplyAlpha(Texture2D texture)
        {
            Color[] array = new Color[texture.Width * texture.Height];
            texture.GetData<Color>(array);
            for (int i = 0; i < array.Length; i++)
            {
                byte alpha = array[i].A;
                array[i].R = DataLoader.ApplyAlpha(array[i].R, alpha);
                array[i].G = DataLoader.ApplyAlpha(array[i].G, alpha);
                array[i].B = DataLoader.ApplyAlpha(array[i].B, alpha);
            }
            texture.SetData<Color>(array);
        }

        /// <summary>
        /// Returns true when the current line was a parameter line consumed here, which tells
        /// LoadDataFile not to treat it as a section. Editor keys are tried first, and the texture
        /// keys only when none of them matched.
        /// </summary>
        public static bool CheckParams(IniFile iniFile, GameContent content)
        {
            return DataLoader.CheckEditorParams(iniFile, content) || DataLoader.CheckOtherParams(iniFile, content);
        }

        public static bool CheckEditorParams(IniFile iniFile, GameContent content)
        {
            int[] array;
            // An editor_color line without three integers falls through to the other checks. None
            // of them match that key, so the method returns false.
            if (iniFile.KeyEquals("editor_color") && iniFile.TryGetIntArray(3, out array))
            {
                DataLoader.EditorColor = new Color(array[0], array[1], array[2]);
                return true;
            }
            if (iniFile.KeyEquals("editor_set"))
            {
                DataLoader.EditorSet = iniFile.GetIntValue(0);
                return true;
            }
            if (iniFile.KeyEquals("editor_symbol"))
            {
                DataLoader.EditorSymbol = iniFile.GetIntValue(0);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Texture keys count only on a main-section line. A texture line loads the texture at
        /// once, while cached_texture only records the path, with Texture null and CachedTexture
        /// true.
        /// </summary>
        private static bool CheckOtherParams(IniFile iniFile, GameContent content)
        {
            if (iniFile.ValueType == IniFileValueType.MainSection && iniFile.KeyEquals("texture"))
            {
                try
                {
                    DataLoader.TextureFileName = iniFile.GetPathFromValue();
                    // The line's Id, when present, names the texture in content; otherwise its
                    // path does.
                    DataLoader.Texture = content.LoadTexture(iniFile.Id ?? DataLoader.TextureFileName, DataLoader.TextureFileName, false);
                }
                catch (IOException ex)
                {
                    // On an IO failure both texture fields are cleared. Atlas sections that follow
                    // then log 'Undefined texture' instead of using an earlier texture.
                    iniFile.LogErr("Unable to load texture '{0}'", new object[]
                    {
                        DataLoader.TextureFileName
                    });
                    DataLoader.Texture = null;
                    DataLoader.TextureFileName = null;
                    GameCore.LogErr("IO Exception: {0}", new object[]
                    {
                        ex
                    });
                }
                // This is set on success and on failure alike, which undoes any earlier
                // cached_texture line.
                DataLoader.CachedTexture = false;
                return true;
            }
            if (iniFile.ValueType == IniFileValueType.MainSection && iniFile.KeyEquals("cached_texture"))
            {
                DataLoader.TextureFileName = iniFile.GetPathFromValue();
                DataLoader.Texture = null;
                DataLoader.CachedTexture = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fills GameJnG's hero camouflage id list and part choice collection from one file, and
        /// returns false only when the file cannot be opened. Entries are added to these shared
        /// collections, so repeated calls accumulate.
        /// </summary>
        public static bool LoadHeroPartChoiceFile(string fileName)
        {
            using (IniFile iniFile = IniFile.OpenFromContent(fileName))
            {
                if (iniFile == null)
                {
                    return false;
                }
                HeroPartChoice heroPartChoice = null;
                HeroPartChoiceItem heroPartChoiceItem = null;
                // Lines nest by order. A part_choice main section becomes the current choice,
                // choice_item subsections attach to it, and id_index lines attach to the latest
                // item. skin_id lines are accepted anywhere. Any other line, including a
                // choice_item or id_index with nothing to attach to, is logged as unknown.
                while (iniFile.NextLine(true))
                {
                    if (iniFile.KeyEquals("skin_id"))
                    {
                        string[] stringArray = iniFile.GetStringArray();
                        for (int i = 0; i < stringArray.Length; i++)
                        {
                            GameJnG.HeroCamouflageIdList.Add(stringArray[i]);
                        }
                    }
                    else if (iniFile.ValueType == IniFileValueType.MainSection && iniFile.KeyEquals("part_choice"))
                    {
                        heroPartChoice = new HeroPartChoice(iniFile.Value);
                        GameJnG.HeroPartChoices.Add(heroPartChoice.Id, heroPartChoice);
                    }
                    else if (heroPartChoice != null && iniFile.ValueType == IniFileValueType.SubSection && iniFile.KeyEquals("choice_item"))
                    {
                        heroPartChoiceItem = new HeroPartChoiceItem(iniFile.GetStringArray(), iniFile.GetIdIntValue(0));
                        heroPartChoice.AddItem(heroPartChoiceItem);
                    }
                    else if (heroPartChoiceItem != null && iniFile.KeyEquals("id_index"))
                    {
                        heroPartChoiceItem.AddChoiceIdIndex(iniFile.Id, iniFile.GetIntValue(0));
                    }
                    else
                    {
                        iniFile.LogErr("Unknown command", new object[0]);
                    }
                }
                // The count covers the whole shared collection, including choices loaded by
                // earlier calls.
                GameCore.Log(string.Concat(new object[]
                {
                    "Loaded ",
                    GameJnG.HeroPartChoices.Count,
                    " hero part choices."
                }), new object[0]);
            }
            return true;
        }

        public static void ReloadAtlasList(List<SpriteAtlas> atlasList)
        {
            foreach (SpriteAtlas spriteAtlas in atlasList)
            {
            }
        }

        /// <summary>
        /// Loads one data file into content. dataType limits which kinds of section are read.
        /// idOnly limits reading to the main section whose value matches it, and loading stops
        /// after that section. Only a full load (DataType.All) registers the file through
        /// content.AddDataFile, and the file is skipped when that returns false.
        /// </summary>
        public static void LoadDataFile(string fileName, GameContent content, DataType dataType = DataType.All, string idOnly = null)
        {
            using (IniFile iniFile = IniFile.OpenFromContent(fileName))
            {
                if (iniFile == null || (dataType == DataType.All && !content.AddDataFile(fileName)))
                {
                    return;
                }
                // Parameter state starts from defaults for each file. A nested data file that gets
                // loaded below resets and overwrites these fields, and this file continues with
                // the values the nested file leaves.
                DataLoader.EditorColor = Color.White;
                DataLoader.EditorSet = 0;
                DataLoader.EditorSymbol = 0;
                DataLoader.CachedTexture = false;
                DataLoader.Texture = null;
                DataLoader.TextureFileName = null;
                // A section loader reads through its section and stops on the first line it does
                // not own, leaving that line current. Setting readNextLine to false makes the next
                // pass examine that line instead of skipping past it.
                bool readNextLine = true;
                for (;;)
                {
                    if (readNextLine && !iniFile.NextLine(true))
                    {
                        break;
                    }
                    readNextLine = true;
                    if (!DataLoader.CheckParams(iniFile, content))
                    {
                        // A line is a wanted section only if it is a main section and, when idOnly
                        // is given, its value matches idOnly by Utils.Equals. Lines that are
                        // neither parameters nor wanted sections are passed over without logging.
                        bool isWantedSection = iniFile.ValueType == IniFileValueType.MainSection && (idOnly == null || Utils.Equals(idOnly, iniFile.Value));
                        // A data line includes another file recursively and always loads it in
                        // full. Data lines are ignored when idOnly is set.
                        if (idOnly == null && iniFile.ValueType == IniFileValueType.MainSection && iniFile.KeyEquals("data"))
                        {
                            DataLoader.LoadDataFile(iniFile.GetPathFromValue(), content, DataType.All, null);
                        }
                        else
                        {
                            if (isWantedSection && (dataType == DataType.All || dataType == DataType.Part) && iniFile.KeyEquals("main"))
                            {
                                // Each part receives the editor values current at this point in
                                // the file.
                                PartData partData = content.CreatePartData(iniFile.Value);
                                partData.EditorColor = DataLoader.EditorColor;
                                partData.EditorSet = DataLoader.EditorSet;
                                partData.EditorGizmo = DataLoader.EditorSymbol;
                                partData.LoadFromIniFile(iniFile, content);
                                // If the loader consumed the last line, there is no line left to
                                // examine, so the loop ends.
                                if (iniFile.EOF)
                                {
                                    break;
                                }
                                readNextLine = false;
                            }
                            else if (isWantedSection && (dataType == DataType.All || dataType == DataType.Emitter) && iniFile.KeyEquals("emitter"))
                            {
                                content.CreateParticleEmitterData(iniFile.Value).LoadFromIniFile(iniFile, content);
                                if (iniFile.EOF)
                                {
                                    break;
                                }
                                readNextLine = false;
                            }
                            else if (isWantedSection && (dataType == DataType.All || dataType == DataType.Emitter) && iniFile.KeyEquals("emt"))
                            {
                                content.CreateParticleEmitterData(iniFile.Value).LoadFromIniFileEmt(iniFile, content);
                                if (iniFile.EOF)
                                {
                                    break;
                                }
                                readNextLine = false;
                            }
                            else if (isWantedSection && (dataType == DataType.All || dataType == DataType.Item) && iniFile.KeyEquals("item"))
                            {
                                content.CreateHeroItemData(iniFile.Value).LoadFromIniFile(iniFile, content);
                                if (iniFile.EOF)
                                {
                                    break;
                                }
                                readNextLine = false;
                            }
                            else if (isWantedSection && (dataType == DataType.All || dataType == DataType.Spine) && iniFile.KeyEquals("spine"))
                            {
                                content.CreateSpineData(iniFile.Value).LoadFromIniFile(iniFile, content);
                                if (iniFile.EOF)
                                {
                                    break;
                                }
                                readNextLine = false;
                            }
                            else if (isWantedSection && (dataType == DataType.All || dataType == DataType.Sound) && iniFile.KeyEquals("sound"))
                            {
                                // Sound data is keyed by the line's Id rather than its Value.
                                content.CreateSoundData(iniFile.Id).LoadFromIniFile(iniFile, content);
                                if (iniFile.EOF)
                                {
                                    break;
                                }
                                readNextLine = false;
                            }
                            else if (isWantedSection && (dataType == DataType.All || dataType == DataType.Spine) && iniFile.KeyEquals("font"))
                            {
                                SyreVel.Font.BMFont.BMFont bmfont = content.CreateBMFont(iniFile.Value);
                                if (bmfont != null)
                                {
                                    bmfont.LoadFromIniFile(iniFile, content);
                                }
                                else
                                {
                                    iniFile.LogErr("Unable to load 'font.{0}'", new object[]
                                    {
                                        iniFile.Id
                                    });
                                }
                                if (iniFile.EOF)
                                {
                                    break;
                                }
                                readNextLine = false;
                            }
                            else if (isWantedSection && (dataType == DataType.All || dataType == DataType.Atlas) && iniFile.KeyEquals("atlas"))
                            {
                                // An atlas needs a texture or cached_texture line before it.
                                // Without one, the atlas is logged and the loop reads the next
                                // line, so its body lines are then examined one by one like any
                                // other line.
                                if (DataLoader.TextureFileName == null)
                                {
                                    iniFile.LogErr("Undefined texture for atlas '{0}'", new object[]
                                    {
                                        iniFile.Value
                                    });
                                    continue;
                                }
                                // The atlas is bound to the texture state current here. After
                                // cached_texture the texture argument is null and only the file
                                // name is passed.
                                SpriteAtlas spriteAtlas = content.CreateSpriteAtlas(iniFile.Value, DataLoader.Texture, DataLoader.TextureFileName, BlendModeEnum.Normal);
                                spriteAtlas.CachedTexture = DataLoader.CachedTexture;
                                SpriteAtlas.LoadFromIniFile(spriteAtlas, iniFile, content);
                                if (iniFile.EOF)
                                {
                                    break;
                                }
                                readNextLine = false;
                            }
                            else if (isWantedSection && (dataType == DataType.All || dataType == DataType.Path) && iniFile.KeyEquals("path"))
                            {
                                content.CreateBezierPath(iniFile.Value).LoadFromIniFile(iniFile, content);
                                if (iniFile.EOF)
                                {
                                    break;
                                }
                                readNextLine = false;
                            }
                            else if (dataType == DataType.All && isWantedSection)
                            {
                                // In a full load, a wanted main section with an unknown key is
                                // logged, except for end, which is accepted without a message.
                                if (!iniFile.KeyEquals("end"))
                                {
                                    iniFile.LogErr("Wrong [section]", new object[0]);
                                }
                                continue;
                            }
                        }
                        // With a non-empty idOnly, loading stops right after the first matching
                        // section has been read.
                        if (!string.IsNullOrEmpty(idOnly) && !readNextLine)
                        {
                            break;
                        }
                    }
                }
            }
        }
    }
}
