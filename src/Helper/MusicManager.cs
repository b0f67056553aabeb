/*
 * Plays one background song at a time through the audio library. Initialise starts the library and
 * registers each Music value except None against an .ogg file, after which PlaySong swaps the
 * single current channel. MusicVolume is a 0–100 setting that maps to channel volume 0–1 and is
 * reapplied to the playing song whenever it changes. Fading needs two kinds of call: ClearSongFade
 * resets the shared fader, then IncreaseSongFade is called repeatedly until it returns true, by
 * which point the song has been stopped.
 */
using System.Collections.Generic;
using ChaiFoxes.FMODAudio;
using Microsoft.Xna.Framework.Content;

namespace Melkhior.Helper
{
	public static class MusicManager
	{
		public enum Music
		{
			None,
			Intro,
			Title,
			CharSelection,
			InGameCastle,
			InGameAttic,
			InGameCaverns,
			InGameStairs,
			GameOver,
			HighScore,
			Ending
		}

		#region Static Fields

		/// <summary>
		/// Loaded sounds by song id. The dictionary is created on the first RegisterMusic call, so
		/// PlaySong needs Initialise to have run.
		/// </summary>
		private static Dictionary<Music, Sound> _music;
		private static int _musicVolume;
		private static SoundChannel _currentSong;
		/// <summary>
		/// Amount of volume the current fade has already removed, on the same 0–100 scale as
		/// _musicVolume. Only ClearSongFade resets it.
		/// </summary>
		private static float _musicFader;

		public static ContentManager ContentObject { get; set; }

		public static int MusicVolume
		{
			get => _musicVolume;
			set
			{
				// Clamps the value to 0–100 before applying value/100 to the live channel, so 130
				// becomes 100 and -5 becomes 0.
				_musicVolume = value;
				if (_musicVolume > 100)
				{
					_musicVolume = 100;
				}

				if (_musicVolume < 0)
				{
					_musicVolume = 0;
				}

				if (_currentSong != null)
				{
					_currentSong.Volume = _musicVolume / 100.0f;
				}
			}
		}

		public static Music CurrentSongType { get;private set; }

		public static uint SongPosition => _currentSong?.TrackPosition ?? 0;

		public static bool SongEnded
		{
			get
			{
				// Reports the song as ended when no channel exists, so this is also true after
				// StopSong or before any song has played.
				if (_currentSong == null)
				{
					return true;
				}
				else
				{
					return !_currentSong.IsPlaying;
				}
			}
		}

		#endregion

		#region Static Methods

		public static void Initialise()
		{
            AudioMgr.Init("");
            _musicVolume = ConfigHelper.MusicVolume;
			RegisterMusic(Music.Title, "Title");
			RegisterMusic(Music.Intro, "Intro");
			RegisterMusic(Music.CharSelection, "CharSelection");
			RegisterMusic(Music.InGameCastle, "InGameCastle");
			RegisterMusic(Music.InGameAttic, "InGameAttic");
			RegisterMusic(Music.InGameCaverns, "InGameCaverns");
			RegisterMusic(Music.InGameStairs, "InGameStairs");
			RegisterMusic(Music.GameOver, "GameOver");
			RegisterMusic(Music.HighScore, "HighScore");
			RegisterMusic(Music.Ending, "Ending");
		}

		public static void Terminate()
		{
		}

		public static void PlaySong(Music song, bool loop)
		{
			PlaySong(song, loop, 0);
		}

		public static void PlaySong(Music song, bool loop, uint position)
		{
			// Asking for None, or for the song already current, does nothing. A playing song is
			// therefore not restarted, and its loop flag and position stay as they were; use
			// StopSong to silence it.
			if (song != Music.None && song != CurrentSongType)
			{
				StopSong();
				_currentSong = _music[song].Play(false);
				// Each song gets a new channel, so volume, start position and looping are applied
				// to it here.
				_currentSong.Volume = _musicVolume / 100.0f;
				_currentSong.TrackPosition = position;
				_currentSong.Looping = loop;
				CurrentSongType = song;
			}
		}

		public static void PauseSong()
		{
			_currentSong?.Pause();
		}

		public static void ResumeSong()
		{
			_currentSong?.Resume();
		}

		public static void StopSong()
		{
			if (_currentSong != null)
			{
				_currentSong.Stop();
				_currentSong = null;
				// Clearing the type lets PlaySong start the same song again later.
				CurrentSongType = Music.None;
			}
		}

		/// <summary>
		/// Returns true as soon as the song is completely faded
		/// </summary>
		public static bool IncreaseSongFade()
		{
			var complete = false;
			// Each call removes a fiftieth of the current volume, so the fade always takes about
			// 50 calls: at volume 80 each step is 1.6 and the song is silent after 50 calls.
			var perStep = _musicVolume / 50.0f;

			if (perStep <= 0)
			{
				perStep = 100;
			}

			if (_musicFader < _musicVolume)
			{
				_musicFader += perStep;

				if (_musicFader >= _musicVolume)
				{
					StopSong();
					complete = true;
				}
				else
				{
					// The remaining volume is the setting minus the fader. At volume 80, after 10
					// calls the fader is 16, so the song plays at 64, which is 0.64 on the
					// channel.
					var volume = _musicVolume - _musicFader;
					if (volume < 0)
					{
						volume = 0;
					}

					if (_currentSong != null)
					{
						_currentSong.Volume = volume / 100.0f;
					}
				}
			}
			else
			{
				// This branch runs when the fader is already at or past the volume, including a
				// volume setting of 0. Later calls keep returning true until ClearSongFade.
				if (_currentSong != null)
				{
					StopSong();
				}

				complete = true;
			}

			return complete;
		}

		/// <summary>
		/// Must be called before a new fade starts; otherwise the fader stays at the volume and the next
		/// fade stops the song on the first call.
		/// </summary>
		public static void ClearSongFade()
		{
			_musicFader = 0;

			if (_currentSong != null)
			{
				_currentSong.Volume = _musicVolume / 100.0f;
			}
		}

		private static void RegisterMusic(Music id, string name)
		{
			if (_music == null)
			{
				_music = new Dictionary<Music, Sound>();
			}

			// Dictionary.Add throws on a repeated id, so each song is registered once and
			// Initialise must not run twice.
			_music.Add(id, AudioMgr.LoadStreamedSound("ContentGame\\Music\\" + name + ".ogg"));
		}

		#endregion
	}
}
