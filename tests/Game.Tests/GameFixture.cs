using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using SyreVel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Starts the real game once for all job tests: a scratch HOME (with Documents, so the user
    /// folder is HOME/Documents/jng2), the working directory at game/, and one thread that owns the
    /// window and its GL context. Tests run their code on that thread through Do and Get.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;

        public GameCore Game { get; private set; }
        public string UserDir { get; }
        public string GameDir { get; }
        /// <summary>The log's error lines at the end of the start, before any test ran.</summary>
        public List<string> StartupErrors { get; }

        public GameFixture()
        {
            string home = Path.Combine(Path.GetTempPath(), "syrevel-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);
            UserDir = Path.Combine(home, "Documents", "jng2");
            // Windowed: under Xvfb a full-screen switch loses the focus and the game pauses.
            Directory.CreateDirectory(UserDir);
            File.WriteAllText(Path.Combine(UserDir, "debug.ini"), "full_screen = 0\n");
            GameDir = FindGameDir();
            Directory.SetCurrentDirectory(GameDir);

            _thread = new Thread(() => { foreach (Action action in _queue.GetConsumingEnumerable()) action(); });
            _thread.IsBackground = true;
            _thread.Start();

            Do(() => Game = new GameCore());
            // Init runs over the first frames, then the intro splash; a key press skips it.
            Until(() => SyreVel.JnG.GameJnG.MainMenu != null && GameCore.IsMainMenuEnabled && !GameCore.IsSplashScreenEnabled, 600);
            StartupErrors = ErrorLines();
        }

        private static string FindGameDir([System.Runtime.CompilerServices.CallerFilePath] string source = "")
        {
            // This file is tests/Game.Tests/GameFixture.cs; the game folder is beside tests/.
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "..", "..", "game"));
        }

        public void Do(Action action)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                _queue.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        public T Get<T>(Func<T> func)
        {
            T result = default;
            Do(() => result = func());
            return result;
        }

        public void Frames(int count)
        {
            Do(() => { for (int i = 0; i < count; i++) Game.RunOneFrame(); });
        }

        /// <summary>Steps frames until the condition holds; fails after maxFrames.</summary>
        public void Until(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (Get(condition))
                    return;
                Frames(1);
            }
            Assert.Fail("Condition not reached in " + maxFrames + " frames. Log errors:\n" + string.Join("\n", ErrorLines()));
        }

        /// <summary>The error lines ('!') of the game's log so far.</summary>
        public List<string> ErrorLines()
        {
            string path = Path.Combine(UserDir, "!game_log.txt");
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd().Split('\n').Where(l => l.StartsWith("!")).ToList();
        }

        public void Dispose()
        {
            try { Do(() => Game.Dispose()); } catch { }
            _queue.CompleteAdding();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
