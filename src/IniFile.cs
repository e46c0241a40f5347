/*
 * Loads line-based configuration text into memory and walks it with a cursor that parses one line
 * at a time. Text comes from a content archive, a disk file or a stream, and SetLines decrypts
 * content that starts with a marker line. Each NextLine call rewrites the shared ValueType, Key,
 * Id and Value fields, and the typed getters convert whatever the last call left there.
 * ReplaceMainSection uses the same cursor to find a section and splice new lines into the array,
 * and SaveToFile writes that array into a directory archive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using System.Globalization;
using System.Linq;

namespace SyreVel
{
	public class IniFile : IDisposable
	{
		/// <summary>
		/// Set by OpenFromContent; used by FullName and log messages, and its directory is the base
		/// for GetPathFromValue.
		/// </summary>
		public string FileName;
		/// <summary>
		/// Filled through the out parameter of GameContent.GetFileStream; it stays null when lines
		/// come from OpenFromFile, OpenFromStream or SetLines.
		/// </summary>
		public ContentArchive ContentArchive;

		public IniFileValueType ValueType;
		public string Key;
		public string Value;
		/// <summary>
		/// Null whenever the key part has no '.'; otherwise it holds the text after the first '.',
		/// trimmed.
		/// </summary>
		public string Id;  // Comma separated lis of strings locating beffore '=' sign
		/// <summary>
		/// Kept across NextLine calls so a block comment can span lines; SetLines clears it.
		/// </summary>
		public bool IsInComment; // Block comment is open (started with '/*')
		public bool EOF;

		/// <summary>
		/// Index of the next line NextLine will read. After parsing _lines[0] it is 1, so messages
		/// logged after the increment show 1-based numbers.
		/// </summary>
		public int CurrentLineNumber;

		/// <summary>
		/// Whole content, shared by the parser, SaveToFile and ReplaceMainSection.
		/// </summary>
		private string[] _lines;

		// Just for debugging purposes

		public string FullName
		{
			get
			{
				// Outside an archive the bare name is shown; a zip archive gives "[archive]/name"
				// and any other archive "(archive)/name".
				if (ContentArchive == null)
				{
					return FileName;
				}
				else if (ContentArchive.Type == ContentArchiveTypeEnum.ZipFile)
				{
					return String.Format("[{0}]/{1}", ContentArchive.Name, FileName);
				}
				else
				{
					return String.Format("({0})/{1}", ContentArchive.Name, FileName);
				}
			}
		}

		public string[] LineArray
		{
			get
			{
				// Hands out the array itself, so edits through it change what NextLine and
				// SaveToFile see.
				return _lines;
			}
		}

		/// <summary>
		/// Returns null for a null name, when no archive supplies a stream, or when reading fails.
		/// The stream is disposed on leaving the using block, so the result holds only the lines
		/// already read into memory.
		/// </summary>
		public static IniFile OpenFromContent(string fileName)
		{
			if (fileName == null)
			{
				GameCore.LogErr("Unable to open null filename");
				return null;
			}

			var iniFile = new IniFile();

			using (System.IO.Stream stream = GameContent.GetFileStream(fileName, out iniFile.ContentArchive))
			{
				iniFile.FileName = fileName;

				if (stream == null || !iniFile.OpenFromStream(stream))
				{
					GameCore.LogErr("Unable to open ini file '{0}'. Not found in any content archive.", fileName);
					return null;
				}
			}

			return iniFile;
		}

		/// <summary>
		/// Any exception, such as a missing file, is logged and turned into false. FileName is not
		/// assigned here.
		/// </summary>
		public bool OpenFromFile(string fileName, bool bLogError = true)
		{
			try
			{
				return OpenFromStream(File.OpenRead(fileName));
			}
			catch (Exception e)
			{
				GameCore.LogErr("Unable to open ini file. Ex: '{0}'", e.ToString());
			}
			return false;
		}

		/// <summary>
		/// Reads every line into memory and then hands them to SetLines. Disposing the StreamReader
		/// also closes the stream. An empty stream gives an empty array and still returns true.
		/// </summary>
		public bool OpenFromStream(Stream stream)
		{
			try
			{
				using (StreamReader sr = new StreamReader(stream))
				{
					List<string> rlines = new List<string>();

					while (!sr.EndOfStream)
					{
						string s = sr.ReadLine();
						rlines.Add(s);
					}
					SetLines(rlines.ToArray());
				}
                return true;
            }
			catch (Exception e)
			{
				GameCore.LogErr("Unable to open stream. Ex: '{0}'", e.ToString());
			}

            return false;
		}
        
		/// <summary>
		/// Replaces the content but keeps CurrentLineNumber. When the first line equals the marker
		/// tag, that line is blanked and every later line is replaced in place by
		/// StringCipher.Decrypt, so the caller's array is changed too.
		/// </summary>
		public void SetLines(string[] lines, bool encoded = false)
		{
			_lines = lines;
			if (!Utils.IsNullOrEmpty(_lines) && _lines[0] == "JnGeNc")
			{
				// The line is blanked rather than removed so line numbers in messages still match
				// the source.
				_lines[0] = ""; // hide tag
				
				for (int i = _lines.Length - 1; i > 0; i--)
				{
					_lines[i] = StringCipher.Decrypt(_lines[i]);
				}
			}
			IsInComment = false;
		}
		
		/// <summary>
		/// Parses the line at the cursor into ValueType, Key, Id and Value and returns false with
		/// Key and Value null once no lines remain. It finishes any open block comment, strips
		/// comments, detects section brackets and then splits the key. With bFindKey false, the
		/// stripped line goes to Value and its trimmed form to Key, Id keeps its old value and
		/// empty lines are not skipped.
		/// </summary>
		public bool NextLine(bool bFindKey = true)
		{
			if (_lines == null || CurrentLineNumber >= _lines.Length)
			{
				Key = null;
				Value = null;
				EOF = true;
				return false;
			}

			string s = _lines[CurrentLineNumber];

			while (IsInComment == true)
			{
				int index2 = s.IndexOf("*/");
				if (index2 >= 0)
				{
					s = s.Substring(index2 + 2).Trim();
					IsInComment = false;
					break;
				}

				if (CurrentLineNumber >= _lines.Length - 1)
				{
					Key = null;
					Value = null;
					EOF = true;
					return false;
				}
				
				// Moves inside the comment. The increment below then consumes the line that closed
				// it.
				s = _lines[++CurrentLineNumber];
			}
			
			CurrentLineNumber++;

			ValueType = IniFileValueType.Normal;
			
			int index = s.IndexOf('#');
			if (index >= 0)
			{
				s = s.Substring(0, index);
			}
			else
			{
				index = s.IndexOf("//");
				if (index >= 0)
				{
					s = s.Substring(0, index);
				}
				else
				{
					index = s.IndexOf("/*");
					if (index >= 0)
					{
						string s1 = s.Substring(0, index);
						string s2;
						int index2 = s.IndexOf("*/");
						if (index2 > index)
						{
							s2 = s.Substring(index2 + 2);
						}
						else
						{
							s2 = "";
							IsInComment = true;
						}
						s = s1 + s2;
					}
				}
			}
			
			// Brackets are tried in the order [ ], < >, { }. Only the text between them is kept,
			// so "[Unit=tank]" parses as Key "Unit" and Value "tank" with MainSection type. On a
			// bracket error the line stays as it was and is parsed as Normal.
			index = s.IndexOf('[');
			if (index >= 0)
			{
				int index2 = s.IndexOf(']');
				if (index2 < index)
				{
					GameCore.LogErr(String.Format("Bracket order '[' ']' mismatch at line {0} in file '{1}'", CurrentLineNumber, FileName));
				}
				else if (index2 > 0)
				{
					s = s.Substring(index+1, index2 - index - 1);
					ValueType = IniFileValueType.MainSection;
				}
				else
				{
					GameCore.LogErr(String.Format("Missing ending bracket ']' at line {0} in file '{1}'", CurrentLineNumber, FileName));
				}
			}
			else
			{
				index = s.IndexOf('<');
				if (index >= 0)
				{
					int index2 = s.IndexOf('>');
					if (index2 < index)
					{
						GameCore.LogErr(String.Format("Bracket order '<' '>' mismatch at line {0} in file '{1}'", CurrentLineNumber, FileName));
					}
					else if (index2 > 0)
					{
						s = s.Substring(index + 1, index2 - index - 1);
						ValueType = IniFileValueType.SubSection;
					}
					else
					{
						GameCore.LogErr(String.Format("Missing ending bracket '>' at line {0} in file '{1}'", CurrentLineNumber, FileName));
					}
				}
				else
				{
					index = s.IndexOf('{');
					if (index >= 0)
					{
						int index2 = s.IndexOf('}');
						if (index2 < index)
						{
							GameCore.LogErr(String.Format("Bracket order '{0}' mismatch at line {1} in file '{2}'", ' ', CurrentLineNumber, FileName));
						}
						else if (index2 > 0)
						{
							s = s.Substring(index + 1, index2 - index - 1);
							ValueType = IniFileValueType.BlockSection;
						}
						else
						{
							GameCore.LogErr(String.Format("Missing ending bracket '}}' at line {0} in file '{1}'", CurrentLineNumber, FileName));
						}
					}
				}
			}
			
			
			if (bFindKey == true)
			{
				index = s.IndexOf('=');
				// The test needs a key before '=', so a line starting with '=' has no key part and
				// goes to the branch below.
				if (index > 0)
				{
					Key = s.Substring(0, index).Trim();
					Value = s.Substring(index + 1).Trim();

					// A value such as "%NAME" is replaced by the constant stored under "NAME". An
					// unknown name is logged and the raw text is kept.
					if (Value.Length > 2 && Value[0] == '%')
					{
						string constValue;
						if (!DataConstant.TryGetConstant(Value.Substring(1), out constValue))
						{
							LogErr("Undefined constant '{0}'", Value);
						}
						else
						{
							Value = constValue;
						}
					}
				}
				else
				{
					// A line without '=' is all key, with an empty value.
					Key = s.Trim();
					Value = "";
					Id = null;
				}

				// "Damage.fire,ice = 5" gives Key "Damage", Id "fire,ice" and Value "5".
				index = Key.IndexOf('.');
				if (index >= 0)
				{
					Id = Key.Substring(index + 1).Trim();
					Key = Key.Substring(0, index).Trim();
				}
				else
				{
					Id = null;
				}

				// Recursive search: Skip empty Keys
				if (Key.Length <= 0)
				{
					// Blank and comment-only lines recurse, so one call returns the next line that
					// has a key. Each consecutive blank line adds one call to the stack, and the
					// deepest call sets all the cursor fields.
					if (NextLine(bFindKey) == false)
					{
						return false;
					}
				}
			}
			else
			{
				// Raw mode keeps the untrimmed text in Value.
				Value = s;
				Key = s.Trim();
			}
			return true;
		}

		/// <summary>
		/// Uses the invariant culture with thousands separators allowed; failure is logged and
		/// result is 0.
		/// </summary>
		public bool TryGetFloat(out float result)
		{
			if (float.TryParse(Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result) == false)
			{
				LogErr("Wrong float value ('{0}')", Value);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Splits Value at commas, and an entry that does not parse becomes 0 without logging, so
		/// "1, x,3" gives [1,0,3]. An empty Value gives [0]; a null Value is logged and gives null.
		/// </summary>
		public int[] GetIntArray()
		{
			int[] result = null;

			if (Value != null)
			{
				var sArray = Value.Split(',');

				result = new int[sArray.Length];
				int resultIndex = 0;
				foreach (string s in sArray)
				{
					int n = 0;
					int.TryParse(s, out n);
					result[resultIndex++] = n;
				}
			}
			else
			{
				LogErr("Missing params");
			}

			return result;
		}

		/// <summary>
		/// Requires exactly wantedLength entries and logs any other count.
		/// </summary>
		public bool TryGetIntArray(int wantedLength, out int[] resultArray)
		{
			int[] temp = GetIntArray();
			if (temp == null)
			{
				resultArray = null;
				return false;
			}
			else if (temp.Length == wantedLength)
			{
				resultArray = temp;
				return true;
			}
			else
			{
				LogErr("Wrong param count ({0} <> {1})", temp.Length, wantedLength);
				resultArray = null;
				return false;
			}
		}

		/// <summary>
		/// Accepts counts from lenMin to lenMax inclusive.
		/// </summary>
		public bool TryGetIntArray(int lenMin, int lenMax, out int[] resultArray)
		{
			int[] temp = GetIntArray();
			if (temp == null)
			{
				resultArray = null;
				return false;
			}
			else if (temp != null && temp.Length >= lenMin && temp.Length <= lenMax )
			{
				resultArray = temp;
				return true;
			}
			else
			{
				LogErr("Wrong param count ({0} <> [{1} - {2}])", temp.Length, lenMin, lenMax);
				resultArray = null;
				return false;
			}
		}

		public bool TryGetFloatArray(int wantedLength, out float[] resultArray)
		{
			float[] temp = GetFloatArray();
			if (temp == null)
			{
				resultArray = null;
				return false;
			}
			else if (temp.Length == wantedLength)
			{
				resultArray = temp;
				return true;
			}
			else
			{
				LogErr("Wrong param count ({0} <> {1})", temp.Length, wantedLength);
				resultArray = null;
				return false;
			}
		}

		public bool TryGetFloatArray(int lenMin, int lenMax, out float[] resultArray)
		{
			float[] temp = GetFloatArray();
			if (temp == null)
			{
				resultArray = null;
				return false;
			}
			else if (temp != null && temp.Length >= lenMin && temp.Length <= lenMax)
			{
				resultArray = temp;
				return true;
			}
			else
			{
				LogErr("Wrong param count ({0} <> [{1} - {2}])", temp.Length, lenMin, lenMax);
				resultArray = null;
				return false;
			}
		}

		public bool TryGetStringArray(int wantedLength, out string[] resultArray)
		{
			string[] temp = GetStringArray();
			if (temp == null)
			{
				resultArray = null;
				return false;
			}
			else if (temp.Length == wantedLength)
			{
				resultArray = temp;
				return true;
			}
			else
			{
				LogErr("Wrong param count ({0} <> {1})", temp.Length, wantedLength);
				resultArray = null;
				return false;
			}
		}

		public bool TryGetStringArray(int lenMin, int lenMax, out string[] resultArray)
		{
			string[] temp = GetStringArray();
			if (temp == null)
			{
				resultArray = null;
				return false;
			}
			else if (temp != null && temp.Length >= lenMin && temp.Length <= lenMax)
			{
				resultArray = temp;
				return true;
			}
			else
			{
				LogErr("Wrong param count ({0} <> [{1} - {2}])", temp.Length, lenMin, lenMax);
				resultArray = null;
				return false;
			}
		}
		
		/// <summary>
		/// Reads the Id part instead of Value and does not log a count outside the bounds.
		/// </summary>
		public bool TryGetStringArrayFromId(int lenMin, int lenMax, out string[] resultArray)
		{
			string[] temp = GetIdStringArray();
			if (temp == null)
			{
				resultArray = null;
				return false;
			}
			else if (temp != null && temp.Length >= lenMin && temp.Length <= lenMax)
			{
				resultArray = temp;
				return true;
			}
			else
			{
				// Id has no param count
				resultArray = null;
				return false;
			}
		}

		/// <summary>
		/// Needs 3 or 4 integers, and three give full alpha, so "255,0,0" is opaque red. On failure
		/// the output is White.
		/// </summary>
		public bool TryGetColorValue(out Color color)
		{
			int[] iCol;
			if (TryGetIntArray(3, 4, out iCol))
			{
				if (iCol.Length == 3) color = new Color(iCol[0], iCol[1], iCol[2], 255);
				else color = new Color(iCol[0], iCol[1], iCol[2], iCol[3]);
				return true;
			}

			color = Color.White;
			return false;
		}

		/// <summary>
		/// Entries are trimmed and empty ones kept, so "a,,b" gives three strings.
		/// </summary>
		public string[] GetStringArray()
		{
			string[] result = null;

			if (Value != null)
			{
				var sArray = Value.Split(',');

				result = new string[sArray.Length];
				int resultIndex = 0;
				foreach (string s in sArray)
				{
					result[resultIndex++] = s.Trim();
				}
			}

			return result;
		}

		public string[] GetIdStringArray()
		{
			string[] result = null;

			if (Id != null)
			{
				var sArray = Id.Split(',');

				result = new string[sArray.Length];
				int resultIndex = 0;
				foreach (string s in sArray)
				{
					result[resultIndex++] = s.Trim();
				}
			}

			return result;
		}

		/// <summary>
		/// A single number sets both ends; two or more take the first two, so "3,7,9" gives 3 to 7.
		/// Unparsable parts give 0, and a null Id leaves the default range.
		/// </summary>
		public IntRange GetIdIntRange()
		{
			IntRange result = new IntRange();

			if (Id != null)
			{
				string[] sIds = Id.Split(',');

				if (sIds.Length == 1)
				{
					int v = 0;
					int.TryParse(sIds[0], out v);
					result.To = result.From = v;
				}
				else
				{
					int cnt = 0;
					foreach (string s in sIds)
					{
						int v = 0;
						int.TryParse(s, out v);
						if (cnt == 0)
						{
							result.From = v;
						}
						else
						{
							result.To = v;
							break;
						}
						cnt++;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Entries that Utils.StringToFloat cannot read become 0.
		/// </summary>
		public float[] GetFloatArray()
		{
			float[] result = null;

			if (Value != null)
			{
				string[] sArray = Value.Split(',');
				result = new float[sArray.Length];
				int resultIndex = 0;
				foreach (string s in sArray)
				{
					result[resultIndex++] = Utils.StringToFloat(s, 0.0f);
				}
			}

			return result;
		}

		/// <summary>
		/// One value sets both ends and two set From and To. Any other count is logged and leaves
		/// range unchanged.
		/// </summary>
		public bool TryGetIntRange(ref IntRange range)
		{
			int[] values = GetIntArray();
			if (values.Length == 1)
			{
				range.From = values[0];
				range.To = values[0];
			}
			else if (values.Length == 2)
			{
				range.From = values[0];
				range.To = values[1];
			}
			else
			{
				LogErr("Wrong param count in range value ({0} <> 1 or 2)", values.Length);
				return false;
			}

			return true;
		}

		public bool TryGetFloatRange(ref FloatRange range)
		{
			float[] values = GetFloatArray();
			if (values.Length == 1)
			{
				range.From = values[0];
				range.To = values[0];
			}
			else if (values.Length == 2)
			{
				range.From = values[0];
				range.To = values[1];
			}
			else
			{
				LogErr("Wrong param count in range value ({0} <> 1 or 2)", values.Length);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Logs on failure, unlike the float, double and bool getters, which fall back silently.
		/// </summary>
		public int GetIntValue(int defaultValue=0)
		{
			int result;
			if (!int.TryParse(Value, out result))
			{
				LogErr("Value '{0}' is not a number.", Value);
				return defaultValue;
			}
			return result;
		}

		public long GetLongValue(long defaultValue = 0)
		{
			long result;
			if (!long.TryParse(Value, out result))
			{
				LogErr("Value '{0}' is not a long number.", Value);
				return defaultValue;
			}
			return result;
		}

		/// <summary>
		/// Uses the invariant culture, so '.' is the decimal separator, as TryGetFloat also does.
		/// </summary>
		public float GetFloatValue(float defaultValue = 0.0f)
		{
			float result;
			if (!float.TryParse(Value, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
			{
				return defaultValue;
			}
			return result;
		}

		public double GetDoubleValue(double defaultValue = 0.0)
		{
			double result;
			if (!double.TryParse(Value, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
			{
				return defaultValue;
			}
			return result;
		}

		/// <summary>
		/// Reads an integer where any nonzero value is true, so text like "true" yields
		/// defaultValue.
		/// </summary>
		public bool GetBoolValue(bool defaultValue = false)
		{
			int temp;
			if (!int.TryParse(Value, out temp))
			{
				return defaultValue;
			}
			return temp != 0;
		}

		public Vector2 GetVector2()
		{
			return Utils.GetVector2(GetFloatArray());
		}

		/// <summary>
		/// "50" gives 0.5, and a bad value falls back to defaultValue / 100, so 1.0 by default.
		/// </summary>
		public float GetPercentage(int defaultValue = 100)
		{
			int temp;
			if (!int.TryParse(Value, out temp))
			{
				LogErr("Value '{0}' is not a percentage number.", Value);
				temp = defaultValue;
			} 
			return temp / 100f;
		}

		/// <summary>
		/// Parse int value located before '=' sign.
		/// </summary>
		public int GetIdIntValue(int defaultValue = 0)
		{
			int result;
			// An Id list such as "2,3" does not parse and gives defaultValue.
			if (!int.TryParse(Id, out result))
			{
				return defaultValue;
			}
			return result;
		}

		public bool KeyEquals(string value)
		{
			// Compares ordinally and ignores case.
			return (Key.Equals(value, StringComparison.OrdinalIgnoreCase));
		}

		public bool IdEquals(string value)
		{
			if (Id == null)
			{
				return false;
			}
			return (Id.Equals(value, StringComparison.OrdinalIgnoreCase));
		}
		
		public bool ValueEquals(string value)
		{
			return (Value.Equals(value, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Drops the content and name; ContentArchive and the cursor fields keep their values.
		/// </summary>
		public void Close()
		{
			_lines = null;
			FileName = null;
		}

		public void LogErr(string message, params object[] args)
		{
			var log = string.Format(message, args);
			// Adds the current key, full name and line number to every message from the getters.
			GameCore.LogErr("{0}. Key '{1}' in file '{2}' at line {3}", log, Key, FullName, CurrentLineNumber);
		}

		public string GetPathFromValue()
		{
			try
			{
				// Resolves Value against the directory of FileName; any exception is logged and
				// the raw Value is returned.
				return DataUtils.GetPathFromValue(Value, Path.GetDirectoryName(FileName));
			}
			catch (Exception ex)
			{
				GameCore.LogErr("Wrong filenam format: {0}: {1}", Value, ex);
				return Value;
			}
		}

		public void SaveToFile(string fileName)
		{
			// A file from a directory archive is saved back inside it; otherwise it goes to the
			// first directory archive, including files loaded from a zip.
			if (ContentArchive != null && ContentArchive.Type == ContentArchiveTypeEnum.Directory)
			{
				fileName = Path.Combine(ContentArchive.Name, fileName);
			}
			else
			{
				var folder = GameContent.GetFirstArchive(ContentArchiveTypeEnum.Directory);
				if (folder == null)
				{
					LogErr("No directory archive to save '{0}'", fileName);
					return;
				}
				fileName = Path.Combine(folder.Name, fileName);
			}

			try
			{
				var fileInfo = new FileInfo(fileName);
				fileInfo.Directory.Create(); // If the directory already exists, this method does nothing.
				
				using (var outputFile = new StreamWriter(fileName))
				{
					// Writes the in-memory lines, so content that was decrypted on load is saved
					// as plain text with a blank first line.
					foreach (var line in _lines)
					{
						outputFile.WriteLine(line);
					}
				}
			}
			catch (Exception ex)
			{
				LogErr("Ex: {0}", ex);
			}
		}

		/// <summary>
		/// Scans with NextLine from the current cursor without resetting it. It finds a main
		/// section whose key is in sectionNameArray and whose value equals value, and replaces the
		/// lines from there up to the next main section or "editor_" key not named in
		/// ignoreSectionNameArray. With no end, everything after the start is replaced; with no
		/// start, lineList is appended.
		/// </summary>
		public void ReplaceMainSection(string[] sectionNameArray, string[] ignoreSectionNameArray, 
			string value, List<string> lineList)
		{
			int startIndex = -1, endIndex = -1;

			while (NextLine())
			{
				if (ValueType == IniFileValueType.MainSection && 
					ValueEquals(value) && 
					sectionNameArray.Count(sectionName => KeyEquals(sectionName)) > 0)
				{
					// NextLine has already advanced, so the parsed line sits one index back. A
					// later line that passes the same test moves the start.
					startIndex = CurrentLineNumber - 1;
				}
				else if (startIndex >= 0 )
				{
					// A section line that passed the start test never reaches here, so it cannot
					// end the range.
					if (ValueType == IniFileValueType.MainSection || Utils.ToLowerLazy(Key).StartsWith("editor_"))
					{
						// Stays true only when the key matches none of the ignore names. An
						// ignored section is kept inside the replaced range.
						bool equalsIgnoreSectionName = true;
						if (ignoreSectionNameArray != null)
						{
							foreach (var sectionName in ignoreSectionNameArray)
							{
								if (KeyEquals(sectionName))
								{
									equalsIgnoreSectionName = false;
									break;
								}
							}
						}

						if (equalsIgnoreSectionName)
						{
							endIndex = CurrentLineNumber - 1;
							break;
						}
					}
				}
			}

			List<string> linesNew;
			if (startIndex >= 0)
			{
				linesNew = Enumerable.Take(_lines, startIndex).ToArray().ToList();
				linesNew.AddRange(lineList);
				if (endIndex >= 0)
				{
					// The ending line and everything after it survive the splice.
					linesNew.AddRange(Enumerable.Skip(_lines, endIndex));
				}
			}
			else
			{
				linesNew = _lines.ToList();
				linesNew.AddRange(lineList);
			}

			_lines = linesNew.ToArray();
		}

		public void Dispose()
		{
			// A using block releases the content through Close.
			Close();
		}
	}
}
