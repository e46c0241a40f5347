/*
 * Opens a text log in the app data directory and writes flushed lines to it. When the default name
 * cannot be opened, it retries numbered names up to 19. The writer is static, so every Logger
 * instance writes to the first file that opened successfully.
 */
namespace SyreVel
{
  using System;
  using System.IO;

  public class Logger
  {
    /// <summary>
    /// Static, so a second Logger finds the file already open and skips the open loop.
    /// </summary>
    static StreamWriter file;
    int _logNumber;

    public Logger()
    {
      // At most 20 attempts are made. If every open throws, file stays null.
      while (file == null && _logNumber < 20)
      {
        try
        {
          string path;
          if (_logNumber > 0)
            path = Path.Combine(DataUtils.GetAppDataDirectory(), string.Format("!game_log_{0}.txt", _logNumber));
          else
            path = Path.Combine(DataUtils.GetAppDataDirectory(), "!game_log.txt");
          file = new StreamWriter(path);
        }
        catch
        {
          // A failed open moves on to the next numbered name, for example "!game_log_1.txt".
          _logNumber++;
        }
      }
    }

    public void LogTimeStamp()
    {
      file.WriteLine("- TimeStamp: " + DateTime.Now.ToString("HH:mm:ss"));
      file.Flush();
    }


    public void Log(string message)
    {
      file.WriteLine(message);
      file.Flush();
    }

  }
}
