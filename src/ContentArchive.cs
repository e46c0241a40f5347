/*
 * Holds one content archive's name and type, plus the zip archive read through it when one is set.
 */
using System.IO.Compression;

namespace SyreVel
{
    public class ContentArchive
    {
        public ContentArchive(string fileName, ContentArchiveTypeEnum type)
        {
            Name = fileName;
            Type = type;
        }

        public string Name;

        public ContentArchiveTypeEnum Type;

        public ZipArchive ZipArchive;
    }
}
