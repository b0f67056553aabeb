// Replacement for the ChaiFoxes.FMODAudio wrapper, holding only the members that the game calls.
// It does the real work but for the sound card: each file is opened (a missing one throws) and its
// length read (WAV header; Ogg through NVorbis), and each channel keeps its position, pause, loop
// and end by the clock, so IsPlaying turns false at the end unless it loops.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using NVorbis;

namespace ChaiFoxes.FMODAudio
{
    public static class AudioMgr
    {
        private static string _rootDir = string.Empty;

        public static void Init(string rootDir)
        {
            _rootDir = rootDir;
        }

        public static Sound LoadSound(string path)
        {
            return new Sound(Resolve(path));
        }

        public static Sound LoadStreamedSound(string path)
        {
            return new Sound(Resolve(path));
        }

        /// <summary>
        /// Backslash paths are taken relative to the program's folder and the root.
        /// </summary>
        private static string Resolve(string path)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _rootDir, path.Replace('\\', Path.DirectorySeparatorChar));
        }
    }

    public class Sound
    {
        private readonly double _lengthMs;

        internal Sound(string path)
        {
            if (path.EndsWith(".ogg", StringComparison.OrdinalIgnoreCase))
            {
                using (var reader = new VorbisReader(path))
                {
                    _lengthMs = reader.TotalTime.TotalMilliseconds;
                }
            }
            else
            {
                _lengthMs = ReadWavLength(path);
            }
        }

        private static double ReadWavLength(string path)
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF")
                {
                    throw new InvalidDataException(path + " is not a WAV file");
                }
                reader.ReadBytes(8);
                var byteRate = 0;
                while (true)
                {
                    var chunk = Encoding.ASCII.GetString(reader.ReadBytes(4));
                    var size = reader.ReadInt32();
                    if (chunk == "data")
                    {
                        return size * 1000.0 / byteRate;
                    }
                    var body = reader.ReadBytes(size + size % 2);
                    if (chunk == "fmt ")
                    {
                        byteRate = BitConverter.ToInt32(body, 8);
                    }
                }
            }
        }

        public SoundChannel Play(bool paused = false)
        {
            return new SoundChannel(_lengthMs, paused);
        }
    }

    public class SoundChannel
    {
        private readonly double _lengthMs;
        private readonly Stopwatch _clock = new Stopwatch();
        private double _startMs;
        private bool _stopped;

        public float Volume { get; set; } = 1f;

        public bool Looping { get; set; }

        internal SoundChannel(double lengthMs, bool paused)
        {
            _lengthMs = lengthMs;
            if (!paused)
            {
                _clock.Start();
            }
        }

        private double PlayedMs => _startMs + _clock.Elapsed.TotalMilliseconds;

        /// <summary>
        /// In milliseconds.
        /// </summary>
        public uint TrackPosition
        {
            get
            {
                if (Looping && _lengthMs > 0)
                {
                    return (uint)(PlayedMs % _lengthMs);
                }
                return (uint)Math.Min(PlayedMs, _lengthMs);
            }
            set
            {
                _startMs = value;
                if (_clock.IsRunning)
                {
                    _clock.Restart();
                }
                else
                {
                    _clock.Reset();
                }
            }
        }

        public bool IsPlaying => !_stopped && (Looping || PlayedMs < _lengthMs);

        public void Pause()
        {
            _clock.Stop();
        }

        public void Resume()
        {
            _clock.Start();
        }

        public void Stop()
        {
            _stopped = true;
            _clock.Stop();
        }
    }
}
