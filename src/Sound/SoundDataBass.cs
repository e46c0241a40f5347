/*
 * Loads sound effects as BASS samples and plays them, plus one music stream, through ManagedBass.
 * SoundDataBass reads its file name, volume and simultaneous-play limit from an ini section;
 * LoadSample then copies the content stream into memory and creates a sample. The nested
 * SoundSystemBass uses that sample's handle to obtain playback channels. The system holds one
 * music channel at a time, maps its volume values to the BASS global stream and sample volumes,
 * and rescales sample playback frequency by the game time factor. Init must come first, and
 * SetAllSoundData must supply the list before any method that walks it; every entry must be a
 * SoundDataBass because of the casts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ManagedBass;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace SyreVel.Sound
{
    internal class SoundDataBass : SoundData
    {
        public string FileName;
        int _handle;

        public SoundDataBass(string id) : base(id)
        {
        }

        public override void LoadSample()
        {
            // The handle is reset first, so any failed or skipped load leaves 0; FreeSample then
            // does nothing, and PlaySound logs an error when it gets no channel.
            _handle = 0;
            try
            {
                // A null stream loads nothing and logs nothing.
                using (var resStream = GameContent.GetFileStream(FileName))
                {
                    if (resStream != null)
                    {
                        byte[] data;
                        // The whole file is copied into a byte array because the sample is loaded
                        // from memory, not from a path.
                        using (var ms = new System.IO.MemoryStream())
                        {
                            resStream.CopyTo(ms);
                            ms.Position = 0;
                            data = ms.ToArray();
                        }

                        // MaxSimultaneous caps the concurrent channels of this sample; when all
                        // are busy, the override flag lets a new play take the channel that has
                        // played longest.
                        _handle = ManagedBass.Bass.SampleLoad(data, 0, data.Length, MaxSimultaneous, BassFlags.SampleOverrideLongestPlaying);
                        if (_handle == 0)
                        {
                            GameCore.LogErr("Unable to load sound '{0}' - error code: {1}", FileName, Bass.LastError.ToString());
                            return;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, leaving the handle at 0.
                GameCore.LogErr("Load sound exception: {0}\nIn file: {1}", ex, FileName);
            }
        }

        public override void FreeSample()
        {
            if (_handle > 0)
            {
                ManagedBass.Bass.SampleFree(_handle);
            }
        }

        public int Handle
        {
            get
            {
                return _handle;
            }
        }

        public override void LoadFromIniFile(IniFile iniFile, GameContent content)
        {
            // The file name is the value on the current line; the lines after it supply options
            // until the next main section.
            FileName = iniFile.Value;
            while (iniFile.NextLine(true))
            {
                // Shared parameters are handled by DataLoader first; unknown keys are skipped.
                if (DataLoader.CheckParams(iniFile, content)) continue;

                if (iniFile.ValueType == IniFileValueType.MainSection) break;

                if (iniFile.KeyEquals("volume"))
                {
                    // Percent values are clamped and mapped to 0..1: 40 gives 0.4 and 150 gives
                    // 1.0.
                    DefaultVolume = Utils.Clamp(iniFile.GetIntValue(0), 0, 100) / 100.0f;
                }
                else
                if (iniFile.KeyEquals("max_sim"))
                {
                    // Clamped to 1..99, so a missing or zero value still allows one channel.
                    MaxSimultaneous = Utils.Clamp(iniFile.GetIntValue(0), 1, 99);
                }
            }
        }

        internal class SoundSystemBass : ISoundSystem
        {
            public string MusicFileName
            {
                get;
                private set;
            }
            public List<SoundData> _allSoundDataList;
            /// <summary>
            /// Time factor last applied to sample frequencies; Update compares against it to
            /// rescale only on change.
            /// </summary>
            float _lastTimeFactor;
            /// <summary>
            /// Current music stream handle, 0 when no music is loaded.
            /// </summary>
            int _musicChannel;
            float _musicVolumeFactor;
            float _soundVolumeFactor;
            float _musicVolume;
            float _soundVolume;

            public void Init(IntPtr windowHandle)
            {
                // -1 is the default output device.
                if (!Bass.Init(-1, 44100, DeviceInitFlags.Default, windowHandle))
                {
                    GameCore.LogErr("Unable to init sound system - error code: {0}", Bass.LastError);
                }
            }

            public void Destroy()
            {
                Bass.Stop();
                // Free releases the device; Clear below only stops output.
                Bass.Free();
            }

            public void Clear()
            {
                Bass.Stop();
            }

            public void SetAllSoundData(List<SoundData> list)
            {
                _allSoundDataList = list;
            }
            public float MusicVolume
            {
                get
                {
                    return _musicVolume;
                }
                set
                {
                    _musicVolume = value;
                    // The factor is squared: factor 0.5 and volume 80 give 25 * 80 = 2000, while
                    // factor 1 and volume 100 give 10000, the top of BASS's global volume range.
                    var exp = _musicVolumeFactor * 100 * _musicVolumeFactor * 100 / 100;
                    Bass.Configure(ManagedBass.Configuration.GlobalStreamVolume, (int)(_musicVolume * exp));
                }
            }

            public float MusicVolumeFactor
            {
                get
                {
                    return _musicVolumeFactor;
                }
                set
                {
                    _musicVolumeFactor = value;
                    // Reassigning the volume to itself pushes the new factor to BASS.
                    MusicVolume = MusicVolume;
                }
            }

            public bool IsMusicPlaying
            {
                get
                {
                    // Any state but stopped, including paused, counts as playing.
                    return _musicChannel != 0 && Bass.ChannelIsActive(_musicChannel) != 0;
                }
            }


            public bool LoadMusic(string fileName)
            {
                // The name is recorded even when null, and the old stream is stopped and freed
                // before the new one is created.
                MusicFileName = fileName;
                StopMusic();
                if (fileName == null)
                {
                    _musicChannel = 0;
                    return false;
                }

                // Music streams straight from the file path, unlike samples, which go through the
                // content stream.
                _musicChannel = Bass.CreateStream(fileName, 0, 0, BassFlags.Default);
                if (_musicChannel == 0)
                {
                    GameCore.LogErr("Unable to load music '{0}' - error code: {1}", fileName, Bass.LastError);
                    return false;
                }

                return true;
            }

            public void PlayMusic(bool isLooped)
            {
                if (_musicChannel != 0)
                {
                    // The loop flag is set or cleared on every call, and restart true plays from
                    // the beginning.
                    if (isLooped)
                    {
                        Bass.ChannelAddFlag(_musicChannel, BassFlags.Loop);
                    }
                    else
                    {
                        Bass.ChannelRemoveFlag(_musicChannel, BassFlags.Loop);
                    }
                    Bass.ChannelPlay(_musicChannel, true);
                }
            }

            public void StopMusic()
            {
                if (_musicChannel != 0)
                {
                    Bass.ChannelStop(_musicChannel);
                    // The stream is rewound and freed, then the handle is zeroed so later calls
                    // skip it.
                    Bass.ChannelSetPosition(_musicChannel, 0L);
                    Bass.StreamFree(_musicChannel);
                    _musicChannel = 0;
                }
            }

            public void PauseMusic()
            {
                if (_musicChannel != 0)
                {
                    Bass.ChannelPause(_musicChannel);
                }
            }

            public void ResumeMusic()
            {
                if (_musicChannel != 0)
                {
                    // Restart false continues from the paused position.
                    Bass.ChannelPlay(_musicChannel, false);
                }
            }

            public float GetMusicPositionInSec()
            {
                // The byte position is converted to seconds using the stream's own format.
                return (float)Bass.ChannelBytes2Seconds(_musicChannel, Bass.ChannelGetPosition(_musicChannel));
            }

            public void SetMusicPositionInSec(float sec)
            {
                Bass.ChannelSetPosition(_musicChannel, Bass.ChannelSeconds2Bytes(_musicChannel, sec), PositionFlags.Bytes);
            }

            public void PlayMusicFromPositionInSec(bool isLooped, float sec)
            {
                // Playback restarts from the beginning and then seeks, so the seek wins.
                PlayMusic(isLooped);
                SetMusicPositionInSec(sec);
            }



            public int GetPlayingSoudsCount()
            {
                return 0;
            }

            public float GlobalVolume
            {
                get
                {
                    return 100.0f;
                }
                set
                {

                }
            }

            public float SoundVolumeFactor
            {
                get
                {
                    return _soundVolumeFactor;
                }
                set
                {
                    _soundVolumeFactor = value;
                    // Reassigning pushes the new factor to BASS.
                    SoundVolume = SoundVolume;
                }
            }

            public float SoundVolume
            {
                get
                {
                    return _soundVolume;
                }
                set
                {
                    _soundVolume = value;
                    // Unlike music this scale is linear: volume 80 and factor 0.5 give 4000.
                    Bass.Configure(ManagedBass.Configuration.GlobalSampleVolume, (int)(_soundVolume * 100 * _soundVolumeFactor));
                }
            }

            public ISound2D PlaySound(SoundData soundData, float volume = 1, float pan = 0, bool looped = false)
            {
                // Returns null while the application is inactive or when no channel can be
                // obtained.
                if (!GameCore.IsApplicationActive) return null;
                var handle = ((SoundDataBass)soundData).Handle;
                int channel = ManagedBass.Bass.SampleGetChannel(handle, false);
                if (channel == 0)
                {
                    GameCore.LogErr("Unable to play sound ({0}) - Err code: {1}", handle, ManagedBass.Bass.LastError);
                    return null;
                }

                var sound2D = new Sound2DBass(channel, soundData, volume);
                sound2D.SetPan(pan);
                sound2D.IsLooped = looped;
                // New channels take the current time factor unless a shop or in-level menu is
                // open: 44100 Hz at factor 0.5 plays at 22050 Hz.
                if (_lastTimeFactor != 1 && !GameCore.IsShopMenuEnabled && !GameCore.IsInLevelMenuEnabled)
                {
                    var info = Bass.ChannelGetInfo(channel);
                    Bass.ChannelSetAttribute(channel, ChannelAttribute.Frequency, (float)(int)(info.Frequency * _lastTimeFactor));
                }
                ManagedBass.Bass.ChannelPlay(channel);
                return sound2D;
            }

            public void Pause()
            {
                // Pause and Resume act on the whole output, including music.
                Bass.Pause();
            }

            public void Resume()
            {
                Bass.Start();
            }

            public void PauseAllSounds()
            {
                // Only sample channels are walked here, so the music stream is untouched.
                foreach (var soundData in _allSoundDataList)
                {
                    var channels = Bass.SampleGetChannels(((SoundDataBass)soundData).Handle);
                    if (channels != null)
                    {
                        foreach (var channel in channels)
                        {
                            Bass.ChannelPause(channel);
                        }
                    }
                }
            }

            public void ResumeAllSounds()
            {
                foreach (var soundData in _allSoundDataList)
                {
                    var channels = Bass.SampleGetChannels(((SoundDataBass)soundData).Handle);
                    if (channels != null)
                    {
                        foreach (var channel in channels)
                        {
                            Bass.ChannelPlay(channel, false);
                        }
                    }
                }
            }

            public void StopAllSounds()
            {
                foreach (var soundData in _allSoundDataList)
                {
                    var channels = Bass.SampleGetChannels(((SoundDataBass)soundData).Handle);
                    if (channels != null)
                    {
                        foreach (var channel in channels)
                        {
                            Bass.ChannelStop(channel);
                        }
                    }
                }
            }

            public void StopAll()
            {
                // Stop halts everything on the output, and Start restarts the output so later
                // playback still works.
                Bass.Stop();
                Bass.Start();
            }

            public void Update(float elapsedTime)
            {
                // The stored factor is not updated while the shop menu is open, so rescaling
                // happens once it closes.
                if (_lastTimeFactor != GameCore.TimeFactor && !GameCore.IsShopMenuEnabled)
                {
                    _lastTimeFactor = GameCore.TimeFactor;
                    foreach (var soundData in _allSoundDataList)
                    {
                        var channels = Bass.SampleGetChannels(((SoundDataBass)soundData).Handle);
                        if (channels != null)
                        {
                            foreach (var channel in channels)
                            {
                                var info = Bass.ChannelGetInfo(channel);
                                // Each channel's frequency is recomputed from its default rate, so
                                // factors never compound: 0.5 then 0.8 gives 0.8 of the original.
                                Bass.ChannelSetAttribute(channel, ChannelAttribute.Frequency, (float)(int)(info.Frequency * _lastTimeFactor));
                            }
                        }
                    }
                }
            }

            public void DrawDebugInfo(SpriteBatch spriteBatch, BitmapFont font)
            {
                var color = Microsoft.Xna.Framework.Color.White;
                var pos = new Vector2(200, 40);
                var pptr = pos;
                int playingCount = 0;
                // Lists, in Id order, each sound with a playing channel and shows its total
                // channel count, wrapping to a new column 300 px right once Y passes 1030.
                foreach (SoundDataBass soundData in _allSoundDataList.OrderBy(d => d.Id))
                {
                    var channels = Bass.SampleGetChannels(soundData.Handle);
                    if (channels == null || channels.Length == 0) continue;
                    int count = 0;
                    for (int i = 0; i < channels.Length; i++)
                    {
                        if (Bass.ChannelIsActive(channels[i]) == PlaybackState.Playing)
                        {
                            count++;
                            playingCount++;
                        }
                    }
                    if (count!=0)
                    {
                        font.Write(spriteBatch, string.Format("{0}: {1}", soundData.Id, channels.Length), pptr, color, TextAlign.Left, 250);
                        pptr.Y += 15;
                        if (pptr.Y > 1030f)
                        {
                            pptr.Y = pos.Y;
                            pptr.X += 300;
                        }
                    }
                    
                }
                // The yellow header above the list gives the number of playing channels across all
                // sounds.
                font.Write(spriteBatch, string.Format("Playing sounds: {0}", playingCount), pos.X - 4, pos.Y - 17, Microsoft.Xna.Framework.Color.Yellow, TextAlign.Left, 250);
            }
        }
    }
}
