// Stand-in for the BASS audio library (ManagedBass wrapper), with no native library and no sound
// device: nothing is heard. Samples and streams are read from their WAV files; a channel keeps its
// state, attributes and flags and plays for its file's length, timed by a clock that runs while
// the output runs, then stops unless it loops.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace ManagedBass
{
    public static class Bass
    {
        class Wave
        {
            public int Frequency;
            public int ByteRate;
            public int BlockAlign;
            public long Length;
        }

        class Sample
        {
            public Wave Wave;
            public int Max;
            public BassFlags Flags;
            // Oldest first, so the first one is the one playing longest.
            public List<int> Channels = new List<int>();
        }

        class Channel
        {
            public Wave Wave;
            // Null for a stream.
            public Sample Sample;
            public BassFlags Flags;
            public PlaybackState State;
            public float Volume = 1;
            public float Pan;
            public float Frequency;
            // The position in bytes at clock time From; while playing it moves on from there.
            public long Bytes;
            public double From;
        }

        static readonly BassFlags FlagsError = (BassFlags)(-1);
        static readonly Stopwatch Clock = new Stopwatch();
        static readonly Dictionary<int, Sample> Samples = new Dictionary<int, Sample>();
        static readonly Dictionary<int, Channel> Channels = new Dictionary<int, Channel>();
        static readonly Dictionary<Configuration, int> Config = new Dictionary<Configuration, int>();
        static bool _init;
        static int _lastHandle;

        public static Errors LastError { get; private set; }

        static double Now
        {
            get
            {
                return Clock.Elapsed.TotalSeconds;
            }
        }

        static bool Ok()
        {
            LastError = Errors.OK;
            return true;
        }

        static bool Fail(Errors error)
        {
            LastError = error;
            return false;
        }

        static int Fail0(Errors error)
        {
            LastError = error;
            return 0;
        }

        /// <summary>
        /// Reads the format and the data chunk's size of a RIFF WAVE file; null when it is not one.
        /// </summary>
        static Wave ReadWave(Stream stream)
        {
            try
            {
                using (var reader = new BinaryReader(stream))
                {
                    if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF") return null;
                    reader.ReadInt32();
                    if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "WAVE") return null;
                    Wave wave = null;
                    while (true)
                    {
                        var id = Encoding.ASCII.GetString(reader.ReadBytes(4));
                        long size = reader.ReadUInt32();
                        if (id == "fmt ")
                        {
                            reader.ReadInt16();
                            reader.ReadInt16();
                            wave = new Wave();
                            wave.Frequency = reader.ReadInt32();
                            wave.ByteRate = reader.ReadInt32();
                            wave.BlockAlign = reader.ReadInt16();
                            if (wave.Frequency <= 0 || wave.ByteRate <= 0 || wave.BlockAlign <= 0) return null;
                            size -= 14;
                        }
                        else if (id == "data")
                        {
                            if (wave == null) return null;
                            wave.Length = Math.Min(size, stream.Length - stream.Position);
                            return wave;
                        }
                        // Chunks are padded to an even size.
                        stream.Seek(size + (size & 1), SeekOrigin.Current);
                    }
                }
            }
            catch (EndOfStreamException)
            {
                return null;
            }
        }

        static long PositionOf(Channel c)
        {
            long pos = c.Bytes;
            if (c.State == PlaybackState.Playing)
            {
                pos += (long)((Now - c.From) * c.Wave.ByteRate * c.Frequency / c.Wave.Frequency);
                pos -= pos % c.Wave.BlockAlign;
            }
            if ((c.Flags & BassFlags.Loop) != 0 && c.Wave.Length > 0)
            {
                pos %= c.Wave.Length;
            }
            return Math.Min(pos, c.Wave.Length);
        }

        /// <summary>
        /// Fixes the position reached so far, so a change of speed, loop or state counts from now.
        /// </summary>
        static void Bank(Channel c)
        {
            c.Bytes = PositionOf(c);
            c.From = Now;
        }

        /// <summary>
        /// A stopped sample channel is freed, as BASS frees it; a stopped stream stays.
        /// </summary>
        static void StopChannel(int handle, Channel c)
        {
            Bank(c);
            c.State = PlaybackState.Stopped;
            if (c.Sample != null)
            {
                Channels.Remove(handle);
                c.Sample.Channels.Remove(handle);
            }
        }

        /// <summary>
        /// Stops a channel that has played to its end; false when that freed it.
        /// </summary>
        static bool Refresh(int handle, Channel c)
        {
            if (c.State == PlaybackState.Playing && (c.Flags & BassFlags.Loop) == 0 && PositionOf(c) >= c.Wave.Length)
            {
                StopChannel(handle, c);
            }
            return Channels.ContainsKey(handle);
        }

        static Channel Find(int handle)
        {
            Channel c;
            if (!Channels.TryGetValue(handle, out c) || !Refresh(handle, c))
            {
                LastError = Errors.Handle;
                return null;
            }
            return c;
        }

        static void Prune(Sample sample)
        {
            foreach (var handle in sample.Channels.ToArray())
            {
                Refresh(handle, Channels[handle]);
            }
        }

        /// <summary>
        /// Device -1 (the default) and 1 are the one silent output; it runs from here on.
        /// </summary>
        public static bool Init(int Device = -1, int Frequency = 44100, DeviceInitFlags Flags = DeviceInitFlags.Default, IntPtr Win = default(IntPtr))
        {
            if (Device != -1 && Device != 1) return Fail(Errors.Device);
            if (_init) return Fail(Errors.Already);
            _init = true;
            Clock.Restart();
            return Ok();
        }

        public static bool Free()
        {
            if (!_init) return Fail(Errors.Init);
            Samples.Clear();
            Channels.Clear();
            Clock.Reset();
            _init = false;
            return Ok();
        }

        public static bool Start()
        {
            if (!_init) return Fail(Errors.Init);
            Clock.Start();
            return Ok();
        }

        /// <summary>
        /// Holds the output: playing channels keep their state but their time stands still.
        /// </summary>
        public static bool Pause()
        {
            if (!_init) return Fail(Errors.Init);
            Clock.Stop();
            return Ok();
        }

        public static bool Stop()
        {
            if (!_init) return Fail(Errors.Init);
            foreach (var pair in Channels.ToArray())
            {
                StopChannel(pair.Key, pair.Value);
            }
            Clock.Stop();
            return Ok();
        }

        public static bool Configure(Configuration Option, int NewValue)
        {
            Config[Option] = NewValue;
            return Ok();
        }

        /// <summary>
        /// The value last set by Configure; -1 for an option never set.
        /// </summary>
        public static int GetConfig(Configuration Option)
        {
            int value;
            if (!Config.TryGetValue(Option, out value))
            {
                LastError = Errors.Parameter;
                return -1;
            }
            LastError = Errors.OK;
            return value;
        }

        public static int SampleLoad(byte[] Memory, long Offset, int Length, int MaxNoOfPlaybacks, BassFlags Flags)
        {
            if (!_init) return Fail0(Errors.Init);
            if (MaxNoOfPlaybacks < 1) return Fail0(Errors.Parameter);
            var wave = ReadWave(new MemoryStream(Memory, (int)Offset, Length));
            if (wave == null) return Fail0(Errors.FileFormat);
            var sample = new Sample();
            sample.Wave = wave;
            sample.Max = MaxNoOfPlaybacks;
            sample.Flags = Flags;
            Samples[++_lastHandle] = sample;
            LastError = Errors.OK;
            return _lastHandle;
        }

        public static bool SampleFree(int Handle)
        {
            Sample sample;
            if (!Samples.TryGetValue(Handle, out sample)) return Fail(Errors.Handle);
            foreach (var channel in sample.Channels)
            {
                Channels.Remove(channel);
            }
            Samples.Remove(Handle);
            return Ok();
        }

        /// <summary>
        /// A new channel starts paused. With all the sample's channels taken, the one playing
        /// longest makes way when the sample has SampleOverrideLongestPlaying and OnlyNew is false.
        /// </summary>
        public static int SampleGetChannel(int Sample, bool OnlyNew = false)
        {
            Sample sample;
            if (!Samples.TryGetValue(Sample, out sample)) return Fail0(Errors.Handle);
            Prune(sample);
            if (sample.Channels.Count >= sample.Max)
            {
                if (OnlyNew || (sample.Flags & BassFlags.SampleOverrideLongestPlaying) == 0) return Fail0(Errors.NoChannel);
                var oldest = sample.Channels[0];
                StopChannel(oldest, Channels[oldest]);
            }
            var c = new Channel();
            c.Wave = sample.Wave;
            c.Sample = sample;
            c.Flags = sample.Flags;
            c.State = PlaybackState.Paused;
            c.Frequency = sample.Wave.Frequency;
            Channels[++_lastHandle] = c;
            sample.Channels.Add(_lastHandle);
            LastError = Errors.OK;
            return _lastHandle;
        }

        public static int[] SampleGetChannels(int Handle)
        {
            Sample sample;
            if (!Samples.TryGetValue(Handle, out sample))
            {
                LastError = Errors.Handle;
                return null;
            }
            Prune(sample);
            LastError = Errors.OK;
            return sample.Channels.ToArray();
        }

        /// <summary>
        /// Opens the file from Offset; Length is taken as 0 (to the end), which is what the game
        /// passes.
        /// </summary>
        public static int CreateStream(string File, long Offset = 0, long Length = 0, BassFlags Flags = BassFlags.Default)
        {
            if (!_init) return Fail0(Errors.Init);
            Wave wave;
            try
            {
                using (var stream = System.IO.File.OpenRead(File))
                {
                    stream.Position = Offset;
                    wave = ReadWave(stream);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                return Fail0(Errors.FileOpen);
            }
            if (wave == null) return Fail0(Errors.FileFormat);
            var c = new Channel();
            c.Wave = wave;
            c.Flags = Flags;
            c.State = PlaybackState.Stopped;
            c.Frequency = wave.Frequency;
            Channels[++_lastHandle] = c;
            LastError = Errors.OK;
            return _lastHandle;
        }

        public static bool StreamFree(int Handle)
        {
            Channel c;
            if (!Channels.TryGetValue(Handle, out c) || c.Sample != null) return Fail(Errors.Handle);
            Channels.Remove(Handle);
            return Ok();
        }

        /// <summary>
        /// Plays on from where the channel is, or from the start with Restart; fails while the
        /// output is paused or stopped.
        /// </summary>
        public static bool ChannelPlay(int Handle, bool Restart = false)
        {
            var c = Find(Handle);
            if (c == null) return false;
            if (!Clock.IsRunning) return Fail(Errors.Start);
            if (Restart || c.State != PlaybackState.Playing)
            {
                Bank(c);
                if (Restart) c.Bytes = 0;
                c.State = PlaybackState.Playing;
            }
            return Ok();
        }

        public static bool ChannelPause(int Handle)
        {
            var c = Find(Handle);
            if (c == null) return false;
            if (c.State == PlaybackState.Paused) return Fail(Errors.Already);
            if (c.State != PlaybackState.Playing) return Fail(Errors.NotPlaying);
            Bank(c);
            c.State = PlaybackState.Paused;
            return Ok();
        }

        public static bool ChannelStop(int Handle)
        {
            var c = Find(Handle);
            if (c == null) return false;
            StopChannel(Handle, c);
            return Ok();
        }

        public static PlaybackState ChannelIsActive(int Handle)
        {
            var c = Find(Handle);
            if (c == null) return PlaybackState.Stopped;
            LastError = Errors.OK;
            return c.State;
        }

        /// <summary>
        /// A frequency of 0 means the file's own rate; the rate sets how fast the channel plays.
        /// </summary>
        public static bool ChannelSetAttribute(int Handle, ChannelAttribute Attribute, float Value)
        {
            var c = Find(Handle);
            if (c == null) return false;
            if (Attribute == ChannelAttribute.Volume)
            {
                c.Volume = Value;
            }
            else if (Attribute == ChannelAttribute.Pan)
            {
                c.Pan = Value;
            }
            else
            {
                Bank(c);
                c.Frequency = Value == 0 ? c.Wave.Frequency : Value;
            }
            return Ok();
        }

        public static ChannelInfo ChannelGetInfo(int Handle)
        {
            var c = Find(Handle);
            if (c == null) throw new InvalidOperationException("BASS error: " + LastError);
            LastError = Errors.OK;
            var info = new ChannelInfo();
            info.Frequency = c.Wave.Frequency;
            return info;
        }

        /// <summary>
        /// Sets the flags in Mask to their value in Flags and returns the channel's flags; -1 on
        /// error.
        /// </summary>
        public static BassFlags ChannelFlags(int Handle, BassFlags Flags, BassFlags Mask)
        {
            var c = Find(Handle);
            if (c == null) return FlagsError;
            Bank(c);
            c.Flags = (c.Flags & ~Mask) | (Flags & Mask);
            LastError = Errors.OK;
            return c.Flags;
        }

        public static bool ChannelAddFlag(int Handle, BassFlags Flag)
        {
            return ChannelFlags(Handle, Flag, Flag) != FlagsError;
        }

        public static bool ChannelRemoveFlag(int Handle, BassFlags Flag)
        {
            return ChannelFlags(Handle, BassFlags.Default, Flag) != FlagsError;
        }

        public static long ChannelGetPosition(int Handle, PositionFlags Mode = PositionFlags.Bytes)
        {
            var c = Find(Handle);
            if (c == null) return -1;
            LastError = Errors.OK;
            return PositionOf(c);
        }

        public static bool ChannelSetPosition(int Handle, long Position, PositionFlags Mode = PositionFlags.Bytes)
        {
            var c = Find(Handle);
            if (c == null) return false;
            if (Position < 0 || Position > c.Wave.Length) return Fail(Errors.Position);
            c.Bytes = Position - Position % c.Wave.BlockAlign;
            c.From = Now;
            return Ok();
        }

        public static double ChannelBytes2Seconds(int Handle, long Position)
        {
            var c = Find(Handle);
            if (c == null) return -1;
            LastError = Errors.OK;
            return (double)Position / c.Wave.ByteRate;
        }

        public static long ChannelSeconds2Bytes(int Handle, double Position)
        {
            var c = Find(Handle);
            if (c == null) return -1;
            var bytes = (long)(Position * c.Wave.ByteRate);
            LastError = Errors.OK;
            return bytes - bytes % c.Wave.BlockAlign;
        }
    }
}
