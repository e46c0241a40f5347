using System.Collections.Generic;
using System.Linq;

namespace SyreVel
{
  // Constant .txt file with some running configuration
  // can be used to add variable flexibility and reloading running process constant
  public static class DataConstant
  {
    // Constant file definition
    public static readonly string CONST_FILE_NAME = "const.txt";
    private static Dictionary<string, string> _constDictionary;
    private static string _fileName;

    // Load (and reload) all constants from the provided file
    public static void LoadFromFile(string fileName)
    {
      // Reset first, so a failed open leaves an empty table and turns Reload into a no-op.
      _fileName = null;
      _constDictionary = new Dictionary<string, string>();

      using (var file = IniFile.OpenFromContent(fileName))
      {
        if (file == null) return;

        _fileName = fileName;

        while (file.NextLine(true))
        {
          try
          {
            // Keys are stored lowercased. A repeated key makes Add throw, the error is logged and
            // the first value is kept.
            _constDictionary.Add(Utils.ToLowerLazy(file.Key), file.Value);
          }
          catch
          {
            file.LogErr("Duplicate key");
          }
        }

        GameCore.Log("Loaded {0} data constants from file {1}", _constDictionary.Count, fileName);
      }
    }

    public static void Reload()
    {
      if (_fileName != null)
      {
        LoadFromFile(_fileName);
      }
    }

    // GetConst functions
    public static bool TryGetConstant(string key, out string result)
    {
      // The key is not lowercased here, so callers must pass it lowercase. Throws if LoadFromFile
      // has never run.
      return _constDictionary.TryGetValue(key, out result);
    }

    // Replace all "% - const" inside provided text with values from const dictionary
    public static void ReplaceConst(ref string text)
    {
      if (text.IndexOf('%') >= 0)
      {
        foreach (var pair in _constDictionary.OrderByDescending(p => p.Key.Length))
        {
          // Matching is case-sensitive against lowercased keys, and pairs apply longest key
          // first, so inserted values can be matched by a later key.
          text = text.Replace('%' + pair.Key, pair.Value);
        }
      }
    }
  }
}
