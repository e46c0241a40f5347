/*
 * Tests the game's sound system: a one-shot sound ends after its length, a looped sound runs until
 * it is stopped, pausing the game pauses both sound and music channels, and the options sliders
 * set the BASS global volumes. Game calls run through the fixture's Get and Do. Private channel
 * handles are read by reflection through Priv.Get, and BASS is then asked for the channel's state.
 */
using System.Threading;
using ManagedBass;
using SyreVel;
using SyreVel.JnG;
using SyreVel.Sound;
using Xunit;

namespace Game.Tests
{
    // The game's sound system over the BASS stand-in: menu sounds are 0.1 s WAVs, the menu music 1 s.
    [Collection("Game")]
    public class SoundTests
    {
        private readonly GameFixture _game;

        public SoundTests(GameFixture game)
        {
            _game = game;
        }

        /// <summary>
        /// Reads the sound's private _bassChannel handle and returns whether BASS reports that
        /// channel as playing, paused or stopped.
        /// </summary>
        private static PlaybackState StateOf(ISound2D sound)
        {
            return Bass.ChannelIsActive(Priv.Get<int>(sound, "_bassChannel"));
        }

        /// <summary>
        /// Reads the private _musicChannel handle from the static GameCore.SoundSystem.
        /// </summary>
        private static int MusicChannel()
        {
            return Priv.Get<int>(GameCore.SoundSystem, "_musicChannel");
        }

        [Fact]
        public void ASoundPlaysForItsLengthAndALoopedOneUntilStopped()
        {
            var once = _game.Get(() => GameCore.PlaySound("menu_option_set"));
            // The trailing true asks for looping, which the later IsLooped assertion confirms.
            var looped = _game.Get(() => GameCore.PlaySound("menu_volume_test", 100, 0, true));
            Assert.NotNull(once);
            Assert.NotNull(looped);
            Assert.False(_game.Get(() => once.IsFinished));

            // 400 ms is four times the 0.1 s sound, so the one-shot must be finished while the
            // looped one keeps playing.
            Thread.Sleep(400);
            _game.Do(() =>
            {
                Assert.True(once.IsFinished);
                Assert.False(looped.IsFinished);
                Assert.True(looped.IsLooped);
                looped.Stop();
                // Stop finishes the looped sound at once, inside the same call.
                Assert.True(looped.IsFinished);
            });
        }

        [Fact]
        public void PausingTheGamePausesSoundsAndMusicAndResumingResumesThem()
        {
            // At the main menu, before any level: the pause that losing the focus makes there.
            int errors = _game.ErrorLines().Count;
            // The music must already be playing, or the paused and playing checks on its channel
            // below would fail; 120 is the fixture's limit for the wait.
            _game.Until(() => Bass.ChannelIsActive(MusicChannel()) == PlaybackState.Playing, 120);
            _game.Do(() =>
            {
                var sound = GameCore.PlaySound("menu_volume_test", 100, 0, true);
                int music = MusicChannel();

                _game.Game.Pause(true);
                Assert.Equal(PlaybackState.Paused, StateOf(sound));
                Assert.Equal(PlaybackState.Paused, Bass.ChannelIsActive(music));

                _game.Game.Pause(false);
                Assert.Equal(PlaybackState.Playing, StateOf(sound));
                Assert.Equal(PlaybackState.Playing, Bass.ChannelIsActive(music));
                // Stops the looped sound so it does not keep playing in later tests that share the
                // fixture.
                sound.Stop();
            });
            // Runs two frames after resuming, then checks that no new error lines were logged.
            _game.Frames(2);
            Assert.Equal(errors, _game.ErrorLines().Count);
        }

        [Fact]
        public void TheVolumeSlidersReachTheGlobalSampleAndStreamVolume()
        {
            _game.Do(() =>
            {
                var popup = GameJnG.PopupMenuOptions;
                int sfx = popup.SliderSFXVolume.Value, music = popup.SliderMusicVolume.Value;
                Assert.Equal(1f, GameCore.SoundSystem.SoundVolumeFactor);
                Assert.Equal(1f, GameCore.SoundSystem.MusicVolumeFactor);

                // Slider steps are linear; BASS gets the squared volume on its 0..10000 scale.
                popup.SliderSFXVolume.SetValue(40, true);
                popup.SliderMusicVolume.SetValue(50, true);
                // Worked: 40 gives 0.4² × 10000 = 1600, and 50 gives 0.5² × 10000 = 2500.
                Assert.Equal(1600, Bass.GetConfig(Configuration.GlobalSampleVolume));
                Assert.Equal(2500, Bass.GetConfig(Configuration.GlobalStreamVolume));

                // Restores the starting slider values so later tests see the volumes they began
                // with.
                popup.SliderSFXVolume.SetValue(sfx, true);
                popup.SliderMusicVolume.SetValue(music, true);
            });
        }
    }
}
