/*
 * Maps a texture page id to its image file, whose name BMFont.Init passes to the content loader.
 */
using System.IO;
namespace SyreVel.Font.BMFont {
  public struct Page {
    public Page(int id, string fileName)
        : this() {
      FileName = fileName;
      Id = id;
    }

    public string FileName { get; set; }

    public int Id { get; set; }

    public override string ToString() {
      return string.Format("{0} ({1})", Id, Path.GetFileName(FileName));
    }
  }
}
