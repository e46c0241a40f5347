/*
 * Loads a language file of localized strings into a static dictionary with lowercase keys and
 * answers lookups from it. Load reads single key/value lines and multi-line blocks opened by a
 * [text = ID] or [wrap_text = ID] section and closed by [end], passing text through
 * DataConstant.ReplaceConst. The Get methods fall back to the key itself or to other entries when
 * a key is missing. GetControlText swaps input placeholders for controller-specific markup.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using SyreVel.JnG;

namespace SyreVel
{
    public static class TextBundle
    {
        public static bool IsLoaded { get; private set; }

        private static Dictionary<string, string> _dictionary;
        private static Regex _regex;

        public static string WantedLanguage = "en";
        public static string Language { get; private set; } = "en";

        static TextBundle()
        {
            _regex = new Regex("\\\\u(?<Value>[a-fA-F0-9]{4})", RegexOptions.Compiled);
            _dictionary = new Dictionary<string, string>();
        }

        public static string Decoder(string value)
        {
            return _regex.Replace(
                value,
                m => ((char)int.Parse(m.Groups["Value"].Value, NumberStyles.HexNumber)).ToString());
        }

        /// <summary>
        /// A duplicate key makes Dictionary.Add throw; the error is logged, the first entry is kept
        /// and loading goes on.
        /// </summary>
        private static void AddText(IniFile iniFile, string key, string text)
        {
            try
            {
                DataConstant.ReplaceConst(ref text);
                _dictionary.Add(key, text);
            }
            catch (System.Exception err)
            {
                iniFile.LogErr("Add text bundle key '{0}' failed: {1}", key, err);
            }
        }

        public static void Load(string language = null)
        {
            Language = language ?? "en";
            _dictionary.Clear();
            IsLoaded = false;
            using (var iniFile = IniFile.OpenFromContent(string.Format("text_{0}.txt", Language.ToLowerLazy())))
            {
                // If the file cannot be opened, Load returns with the dictionary empty and
                // IsLoaded false.
                if (iniFile == null)
                    return;

                // needTextKey is true outside a block; textKey and isWrapText describe the block
                // that is currently open.
                bool needTextKey = true, isWrapText = false;
                string textKey = null;
                while (iniFile.NextLine(needTextKey))
                {
                    if (iniFile.ValueType == IniFileValueType.MainSection && iniFile.KeyEquals("end"))
                    {
                        if (!needTextKey) needTextKey = true;
                        else iniFile.LogErr("[end] without [text = ID]");
                    }
                    else if (needTextKey)
                    {
                        if (iniFile.ValueType == IniFileValueType.MainSection && iniFile.KeyEquals("text"))
                        {
                            // Seeds the entry as empty so the block's lines can append to it; for
                            // a duplicate ID the seed fails and the lines append to the existing
                            // entry.
                            needTextKey = false;
                            textKey = iniFile.Value.ToLowerLazy();
                            AddText(iniFile, textKey, "");
                            isWrapText = false;
                        }
                        else if (iniFile.ValueType == IniFileValueType.MainSection && iniFile.KeyEquals("wrap_text"))
                        {
                            needTextKey = false;
                            isWrapText = true;
                            textKey = iniFile.Value.ToLowerLazy();
                            AddText(iniFile, textKey, "");
                        }
                        else
                        {
                            string text = iniFile.Value.Replace("\\n", "\n");
                            AddText(iniFile, iniFile.Key.ToLowerLazy(), Decoder(text));
                        }
                    }
                    else
                    {
                        string text = iniFile.Value.Replace("\\n", "\n");
                        // Block lines are joined: wrap_text blocks insert a newline, and text
                        // blocks insert a space unless the text so far ends in a newline, e.g.
                        // "Hello" then "world" gives "Hello world". Each line is trimmed of
                        // spaces, and Decoder is not applied here.
                        if (_dictionary[textKey].Length > 0)
                        {
                            if (isWrapText) _dictionary[textKey] += "\n";
                            else if (!_dictionary[textKey].EndsWith("\n")) _dictionary[textKey] += " ";
                        }
                        DataConstant.ReplaceConst(ref text);
                        _dictionary[textKey] += text.Trim(' ');
                    }
                }

                GameCore.Log("Loaded {0} text keys from file '{1}'.", _dictionary.Count, iniFile.FileName);
                IsLoaded = true;
            }
        }

        public static bool KeyExists(string key)
        {
            return _dictionary.ContainsKey(key.ToLowerLazy());
        }

        /// <summary>
        /// The key is lowered through ToLowerLazy before lookup; an unknown key is returned
        /// unchanged, so a missing translation shows its ID.
        /// </summary>
        public static string GetText(string key)
        {
            string value;
            if (!_dictionary.TryGetValue(key.ToLowerLazy(), out value))
                return key;
            return value;
        }

        /// <summary>
        /// Parses the string as hexadecimal and converts it to a char; values above 0xFFFF make
        /// Convert.ToChar throw.
        /// </summary>
        public static char ToSpecialChar(string hexaCode)
        {
            return System.Convert.ToChar(System.Convert.ToUInt32(hexaCode, 16));
        }

        /// <summary>
        /// |key_sort| is replaced for every controller. The keyboard case has no |key_select_ctrl|
        /// replacement, and controller types not listed leave all other placeholders as they are.
        /// </summary>
        public static string GetControlText(string key, GameInput.ControllerTypeEnum controller)
        {
            var text = TextBundle.GetText(key);
            text = text.Replace("|key_sort|", "\\1[Ctrl+S]\\-");
            switch (controller)
            {
                case GameInput.ControllerTypeEnum.Mouse:
                    text = text.Replace("|key_select|", string.Format("\\3{0}\\-", TextBundle.ToSpecialChar("2711")));
                    text = text.Replace("|key_select_ctrl|", string.Format("\\1Ctrl+\\3{0}\\-", TextBundle.ToSpecialChar("2711")));
                    text = text.Replace("|key_action|", string.Format("\\3{0}\\-", TextBundle.ToSpecialChar("2712")));
                    text = text.Replace("|key_delete|", string.Format("\\3{0}\\-", TextBundle.ToSpecialChar("2712")));
                    text = text.Replace("|key_esc|", "\\1[ESC]\\-");
                    break;

                case GameInput.ControllerTypeEnum.Keyboard:
                    text = text.Replace("|key_select|", "\\1[ENTER]\\-");
                    text = text.Replace("|key_action|", "\\1[B]\\-");
                    text = text.Replace("|key_delete|", "\\1[DELETE]\\-");
                    text = text.Replace("|key_esc|", "\\1[ESC]\\-");
                    break;

                case GameInput.ControllerTypeEnum.GamePad:
                    text = text.Replace("|key_select|", string.Format("\\3{0}\\-", TextBundle.ToSpecialChar("2718")));
                    text = text.Replace("|key_select_ctrl|", string.Format("\\1Ctrl+\\3{0}\\-", TextBundle.ToSpecialChar("2718")));
                    text = text.Replace("|key_action|", string.Format("\\3{0}\\-", TextBundle.ToSpecialChar("2719")));
                    text = text.Replace("|key_delete|", string.Format("\\3{0}\\-", TextBundle.ToSpecialChar("2719")));
                    text = text.Replace("|key_esc|", string.Format("\\3{0}\\-", TextBundle.ToSpecialChar("2722")));
                    break;
            }
            return text;
        }

        public static string GetGameModeName(GameModeEnum gameMode)
        {
            string value;
            // The key is built from the enum's integer value; when it is missing, value stays null
            // and null is returned.
            _dictionary.TryGetValue(string.Format("game_mode_{0}", (int)gameMode), out value);
            return value;
        }

        public static string GetGameModeText(GameModeEnum gameMode)
        {
            return GetGameModeName(gameMode);
        }

        public static string GetDifficultyName(int diff)
        {
            string value;
            // Unknown levels fall back to the difficulty_last entry, or to that key itself if it
            // is missing too.
            if (!_dictionary.TryGetValue(string.Format("difficulty_{0}", diff), out value))
                return GetText("difficulty_last");
            return value;
        }

        public static string GetDifficultyLabel(GameModeEnum gameMode)
        {
            // A missing game mode name gives a null left operand, which string concatenation
            // treats as empty.
            return GetGameModeText(gameMode) + " " + GetText("hero_stat_difficulty").ToLowerLazy();
        }
    }
}
