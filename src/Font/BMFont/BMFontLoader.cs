using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;

namespace SyreVel.Font.BMFont {
  /// <summary>
  /// Helpers for reading the lines of an AngelCode BMFont text description: a line is a block name
  /// followed by name=value pairs separated by spaces, where quoted values may contain spaces.
  /// </summary>
  public static class BMFontLoader {
    /// <summary>
    /// Splits on the delimiter outside double quotes. Quotes stay in the parts and empty parts are
    /// dropped, so runs of delimiters count as one.
    /// </summary>
    public static string[] Split(string s, char delimiter) {
      var parts = new List<string>();
      bool inQuotes = false;
      int start = 0;

      for (int i = 0; i <= s.Length; i++) {
        if (i == s.Length || (s[i] == delimiter && !inQuotes)) {
          if (i > start) {
            parts.Add(s.Substring(start, i - start));
          }
          start = i + 1;
        }
        else if (s[i] == '"') {
          inQuotes = !inQuotes;
        }
      }

      return parts.ToArray();
    }

    /// <summary>
    /// The value of the first name=value part with that name, without surrounding quotes; null when
    /// the name is missing.
    /// </summary>
    public static string GetNamedString(string[] parts, string name) {
      var prefix = name + "=";
      foreach (var part in parts) {
        if (part.StartsWith(prefix, StringComparison.Ordinal)) {
          return part.Substring(prefix.Length).Trim('"');
        }
      }

      return null;
    }

    /// <summary>
    /// A missing name gives 0.
    /// </summary>
    public static int GetNamedInt(string[] parts, string name) {
      var value = GetNamedString(parts, name);
      return value == null ? 0 : int.Parse(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Any non-zero number is true; a missing name is false.
    /// </summary>
    public static bool GetNamedBool(string[] parts, string name) {
      return GetNamedInt(parts, name) != 0;
    }

    /// <summary>
    /// The file gives padding as up,right,down,left.
    /// </summary>
    public static Padding ParsePadding(string s) {
      var values = ParseInts(s);
      return new Padding(values[3], values[0], values[1], values[2]);
    }

    /// <summary>
    /// "x,y", e.g. spacing as horizontal,vertical.
    /// </summary>
    public static Point ParsePoint(string s) {
      var values = ParseInts(s);
      return new Point(values[0], values[1]);
    }

    public static T[] ToArray<T>(ICollection<T> values) {
      var result = new T[values.Count];
      values.CopyTo(result, 0);
      return result;
    }

    /// <summary>
    /// Page file names are relative to the font file, so each is prefixed with the font's folder.
    /// </summary>
    public static void QualifyResourcePaths(BMFont font, string resourcePath) {
      var pages = font.Pages;
      for (int i = 0; i < pages.Length; i++) {
        var page = pages[i];
        page.FileName = Path.Combine(resourcePath, page.FileName);
        pages[i] = page;
      }
    }

    private static int[] ParseInts(string s) {
      var parts = s.Split(',');
      var values = new int[parts.Length];
      for (int i = 0; i < parts.Length; i++) {
        values[i] = int.Parse(parts[i], CultureInfo.InvariantCulture);
      }

      return values;
    }
  }
}
