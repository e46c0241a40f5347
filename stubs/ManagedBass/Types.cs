// Stand-in for the BASS audio library (ManagedBass wrapper): the enums and structure the game
// uses, with BASS's own values.
using System;

namespace ManagedBass
{
    [Flags]
    public enum BassFlags
    {
        Default = 0,
        Loop = 0x4,
        SampleOverrideLongestPlaying = 0x20000
    }

    public enum DeviceInitFlags
    {
        Default = 0
    }

    public enum Configuration
    {
        GlobalSampleVolume = 4,
        GlobalStreamVolume = 5
    }

    public enum ChannelAttribute
    {
        Frequency = 1,
        Volume = 2,
        Pan = 3
    }

    public enum PlaybackState
    {
        Stopped = 0,
        Playing = 1,
        Paused = 3
    }

    public enum PositionFlags
    {
        Bytes = 0
    }

    public enum Errors
    {
        OK = 0,
        FileOpen = 2,
        Handle = 5,
        Position = 7,
        Init = 8,
        Start = 9,
        Already = 14,
        NoChannel = 18,
        Parameter = 20,
        Device = 23,
        NotPlaying = 24,
        FileFormat = 41
    }

    public struct ChannelInfo
    {
        /// <summary>
        /// The channel's default sample rate, from its file.
        /// </summary>
        public int Frequency;
    }
}
