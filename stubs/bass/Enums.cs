/*
 * Stands in for the BASS audio library (Un4seen.Bass), plays nothing aloud: the flags, states and
 * attributes that fmloader passes to Bass and reads back.
 */
using System;

namespace Un4seen.Bass
{
    public delegate void DOWNLOADPROC(IntPtr buffer, int length, IntPtr user);

    [Flags]
    public enum BASSInit
    {
        BASS_DEVICE_DEFAULT = 0
    }

    [Flags]
    public enum BASSFlag
    {
        BASS_DEFAULT = 0
    }

    public enum BASSActive
    {
        BASS_ACTIVE_STOPPED = 0,
        BASS_ACTIVE_PLAYING = 1
    }

    public enum BASSAttribute
    {
        BASS_ATTRIB_VOL = 2
    }
}
