/*
 * Runs the game inside a using block so it is disposed. Any exception that escapes is logged and
 * the game exits.
 */
using System;

namespace SyreVel
{
  public static class Program
  {
    [STAThread]
    private static void Main()
    {
      using (var game = new GameCore())
        try
        {
          game.Run();
        }
        catch (Exception ex)
        {
          GameCore.LogErr("Unexpected exception: {0}", ex);
          game.Exit();
        }
    }
  }
}
