// Stand-in for the Steam client (Steamworks.NET): Steam Cloud files, kept in a folder on disk
// (jng2/steam_cloud under the user's Personal folder, beside the game's own user folder), so a
// file written in one run is there in the next.
using System;
using System.IO;

namespace Steamworks
{
    public static class SteamRemoteStorage
    {
        private static string GetPath(string pchFile)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "jng2", "steam_cloud", pchFile);
        }

        public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
        {
            string path = GetPath(pchFile);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                stream.Write(pvData, 0, cubData);
            }
            return true;
        }

        /// <summary>Reads up to cubDataToRead bytes into pvData and returns how many were read.</summary>
        public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
        {
            if (!FileExists(pchFile))
            {
                return 0;
            }
            byte[] data = File.ReadAllBytes(GetPath(pchFile));
            int count = Math.Min(data.Length, cubDataToRead);
            Array.Copy(data, pvData, count);
            return count;
        }

        public static bool FileExists(string pchFile)
        {
            return File.Exists(GetPath(pchFile));
        }

        public static int GetFileSize(string pchFile)
        {
            return FileExists(pchFile) ? (int)new FileInfo(GetPath(pchFile)).Length : 0;
        }

        public static bool FileDelete(string pchFile)
        {
            if (!FileExists(pchFile))
            {
                return false;
            }
            File.Delete(GetPath(pchFile));
            return true;
        }
    }
}
