using System.Collections.Generic;
using System.Linq;
using SyreVel;
using SyreVel.JnG;
using SyreVel.Menu;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    [Collection("Game")]
    public class LevelTests
    {
        private readonly GameFixture _game;
        private readonly ITestOutputHelper _out;

        public LevelTests(GameFixture game, ITestOutputHelper output)
        {
            _game = game;
            _out = output;
        }

        private void StartLevel()
        {
            _game.Do(() => Priv.Get<List<Button>>(GameJnG.MainMenu, "_buttonList")[0].Click());
            _game.Until(() => !GameCore.IsMainMenuEnabled && GameJnG.LoadingScreen.State == MissionScreenStateEnum.Hidden
                && GameCore.GameLevel.Id == "level_1" && GameJnG.HeroList[0].IsAlive, 900);
        }

        [Fact]
        public void Scratch()
        {
            _game.Do(() => Priv.Get<List<Button>>(GameJnG.MainMenu, "_buttonList")[0].Click());
            _game.Until(() => GameCore.GameLevel.Id == "level_1", 900);
            var sw = System.Diagnostics.Stopwatch.StartNew();
            _game.Do(() => GameCore.GameLevel.OnObjectKill += go => _out.WriteLine($"KILL {go.Id} {go.WorldPosition} by {go.LastHittingObject?.Id}"));
            for (int t = 0; t < 10; t++)
            {
                _game.Frames(4);
                _game.Do(() =>
                {
                    var lvl = GameCore.GameLevel;
                    _out.WriteLine($"t={t} cam={lvl.Camera.Position} hero={GameJnG.HeroList[0].MyObject.WorldPosition}");
                    foreach (var go in lvl.MainLayer.GameObjectList.Where(o => o.Id.Contains("man")))
                        _out.WriteLine($"  {go.Id} pos={go.WorldPosition} act={go.IsActivated} body={(go.RigidBody != null)} vel={go.Velocity} state={go.PartStateId}");
                });
            }
            _out.WriteLine("time " + sw.ElapsedMilliseconds);
            _out.WriteLine(string.Join("\n", _game.ErrorLines()));
        }
    }
}
