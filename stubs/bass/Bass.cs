/*
 * Stands in for the BASS audio library (Un4seen.Bass), plays nothing aloud. A stream downloads the
 * whole MP3 from its URL and keeps its bytes; while it plays, its position advances with the clock
 * at the bit rate read from the first MPEG frame header, and it stops at the end of the data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;

namespace Un4seen.Bass
{
    public static class Bass
    {
        private class Channel
        {
            public long Length;
            public double BytesPerSecond;
            public long Position;
            public Stopwatch Clock = new Stopwatch();
            public float Volume = 1;

            public long Current()
            {
                long p = Position + (long)(Clock.Elapsed.TotalSeconds * BytesPerSecond);
                if (p >= Length)
                {
                    Clock.Reset();
                    Position = p = Length;
                }
                return p;
            }

            public void Seek(long bytes)
            {
                Position = Math.Max(0, Math.Min(bytes, Length));
                if (Clock.IsRunning) Clock.Restart();
            }
        }

        private static readonly Dictionary<int, Channel> channels = new Dictionary<int, Channel>();
        private static int next = 0;
        private static bool initialised;

        // Kbit/s by bit-rate index: MPEG-1 layers I, II, III, then MPEG-2/2.5 layer I and layers II/III.
        private static readonly int[][] kbps =
        {
            new[] { 0, 32, 64, 96, 128, 160, 192, 224, 256, 288, 320, 352, 384, 416, 448 },
            new[] { 0, 32, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 384 },
            new[] { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 },
            new[] { 0, 32, 48, 56, 64, 80, 96, 112, 128, 144, 160, 176, 192, 224, 256 },
            new[] { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 }
        };

        public static bool BASS_Init(int device, int freq, BASSInit flags, IntPtr win)
        {
            initialised = true;
            return true;
        }

        public static int BASS_StreamCreateURL(string url, int offset, BASSFlag flags, DOWNLOADPROC proc, IntPtr user)
        {
            if (!initialised) return 0;
            byte[] data;
            try
            {
                using (var w = new WebClient()) data = w.DownloadData(url);
            }
            catch (WebException)
            {
                return 0;
            }
            lock (channels)
            {
                channels[++next] = new Channel { Length = data.Length, BytesPerSecond = BitRate(data) * 125.0, Position = Math.Min(offset, data.Length) };
                return next;
            }
        }

        /// <summary>Kbit/s of the first MPEG audio frame, or 128 when none is found.</summary>
        private static int BitRate(byte[] data)
        {
            for (int i = 0; i + 2 < data.Length; i++)
            {
                if (data[i] != 0xFF || (data[i + 1] & 0xE0) != 0xE0) continue;
                int version = (data[i + 1] >> 3) & 3, layer = (data[i + 1] >> 1) & 3, index = data[i + 2] >> 4;
                if (version == 1 || layer == 0 || index == 0 || index == 15) continue;
                int table = version == 3 ? 3 - layer : (layer == 3 ? 3 : 4);
                return kbps[table][index];
            }
            return 128;
        }

        private static Channel Find(int handle)
        {
            lock (channels)
            {
                Channel c;
                return channels.TryGetValue(handle, out c) ? c : null;
            }
        }

        public static bool BASS_StreamFree(int handle)
        {
            lock (channels) return channels.Remove(handle);
        }

        public static bool BASS_ChannelPlay(int handle, bool restart)
        {
            var c = Find(handle);
            if (c == null) return false;
            if (restart) c.Position = 0;
            c.Clock.Start();
            return true;
        }

        public static bool BASS_ChannelStop(int handle)
        {
            var c = Find(handle);
            if (c == null) return false;
            c.Position = c.Current();
            c.Clock.Reset();
            return true;
        }

        public static BASSActive BASS_ChannelIsActive(int handle)
        {
            var c = Find(handle);
            return c != null && c.Clock.IsRunning && c.Current() < c.Length ? BASSActive.BASS_ACTIVE_PLAYING : BASSActive.BASS_ACTIVE_STOPPED;
        }

        public static long BASS_ChannelGetPosition(int handle)
        {
            var c = Find(handle);
            return c == null ? -1 : c.Current();
        }

        public static long BASS_ChannelGetLength(int handle)
        {
            var c = Find(handle);
            return c == null ? -1 : c.Length;
        }

        public static double BASS_ChannelBytes2Seconds(int handle, long pos)
        {
            var c = Find(handle);
            return c == null || pos < 0 ? -1 : pos / c.BytesPerSecond;
        }

        public static bool BASS_ChannelSetPosition(int handle, double seconds)
        {
            var c = Find(handle);
            return c != null && BASS_ChannelSetPosition(handle, (long)(seconds * c.BytesPerSecond));
        }

        public static bool BASS_ChannelSetPosition(int handle, long pos)
        {
            var c = Find(handle);
            if (c == null) return false;
            c.Seek(pos);
            return true;
        }

        public static bool BASS_ChannelGetAttribute(int handle, BASSAttribute attrib, ref float value)
        {
            var c = Find(handle);
            if (c == null) return false;
            value = c.Volume;
            return true;
        }

        public static bool BASS_ChannelSetAttribute(int handle, BASSAttribute attrib, float value)
        {
            var c = Find(handle);
            if (c == null) return false;
            c.Volume = Math.Max(0, value);
            return true;
        }
    }
}
