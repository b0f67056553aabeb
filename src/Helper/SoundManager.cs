/*
 * Plays short sound effects by SFX id, limits how often each effect can repeat, delays queued
 * effects and tracks playing channels so their volume follows the master setting. Initialise
 * registers a .wav file and a repeat time for each effect and primes the repeat counters. Refresh
 * must then be called regularly, since it drops finished channels and counts down the queue.
 * Channel volume is always the master/100 times the per-play percent/100; the percent is kept on
 * each SoundChannelInstance so RefreshChannelsVolume can reapply it when SoundVolume changes.
 * ResetSounds stops long effects and empties the queue.
 */
using System.Collections.Generic;
using ChaiFoxes.FMODAudio;

namespace Melkhior.Helper
{
    /// <summary>
    /// Pairs a playing channel with its effect id and its per-play volume percent. The percent is
    /// kept so a master volume change can recompute the channel volume.
    /// </summary>
    public class SoundChannelInstance
    {
        public SoundManager.SFX EffectType { get; set; }

        public SoundChannel Channel { get; set; }

        public int VolumeLevel { get; set; }
    }

    /// <summary>
    /// An effect waiting to play. Its Delay counts down by one on each Refresh call.
    /// </summary>
    public class SoundQueueItem
    {
        public SoundManager.SFX Sound { get; set; }

        public int Delay { get; set; }

        public int VolumePercent { get; set; }

        public SoundQueueItem(SoundManager.SFX sound, int volumePercent, int delay)
        {
            Sound = sound;
            VolumePercent = volumePercent;
            Delay = delay;
        }
    }

    public static class SoundManager
    {
		/// <summary>
		/// SFX id
		/// </summary>
		public enum SFX
		{
			None,
			Step1,
			Step2,
			Door,
			Fire,
			FireRicochet,
			Pickup,
			Drop,
			Pop,
			GateLift,
			GateDrop,
			GateUnlock,
			EnemyAppear,
			Die,
			ShortcutOpen,
			Fall,
			Eat,
			/// <summary>
			/// RoomWarp is pinned at 18, so it and every later member count up from there.
			/// </summary>
			RoomWarp = 18,
			MirrorSmash,
			Generate,
			EnergyDrain,
			PillarRumble,
			Chirp,
			HealthWarning,
			PictureSlide,
			Reject,
			PickupSpecial,
			EatLong,
			RuneMove,
			BeamHit,
			Beam,
			BeamAppear,
			Palette,
			Frank,
			Ghost,
			GhostAttack,
			GenerateLong,
			Clang,
			Devil,
			GrimReaper,
			Shock,
			Slop,
			SlopDrop,
			PortcullisOpen,
			PortcullisClang,
			PortcullisCreek,
			EatLongReverse,
			Quasi1,
			Quasi2,
			Quasi3,
			Quasi4,
			Quasi5,
			OldDoor,
			DeathStamperlot,
			DeathAshby,
			DeathZouch,
			DeathLester,
			Clock,
			DemonDeath,
			CuckooClock,
			Milky,
			Thunder
		}

		#region Static Fields

		private static bool _initialised = false;

        /// <summary>
        /// Minimum time, in Main.UpTime units, between two plays of the same effect; 0 means no
        /// limit.
        /// </summary>
        private static Dictionary<SFX, int> _repeatTime = null;
		/// <summary>
		/// The Main.UpTime at which each effect last started.
		/// </summary>
		private static Dictionary<SFX, int> _repeatCounter = null;
		
		private static Dictionary<SFX, Sound> _sound = null;

		private static int _soundVolume = 0;

		private static List<SoundQueueItem> _soundQueueList = new List<SoundQueueItem>();
		private static List<SoundChannelInstance> _soundChannelInstanceList = new List<SoundChannelInstance>();

		public static int SoundVolume
		{
			get { return _soundVolume; }
        	set
			{
				_soundVolume = value;
				if (_soundVolume > 100)
				{
					_soundVolume = 100;
				}
				if (_soundVolume < 0)
				{
					_soundVolume = 0;
				}

				RefreshChannelsVolume();
			}
		}

		#endregion

		#region Static Methods

		public static void Initialise()
		{
			_soundVolume = ConfigHelper.SoundVolume;

			RegisterSoundEffect(SFX.Step1, "Step1", 5);
			RegisterSoundEffect(SFX.Step2, "Step2", 5);
			RegisterSoundEffect(SFX.Door, "Door", 10);
			RegisterSoundEffect(SFX.Fire, "Fire", 10);
			RegisterSoundEffect(SFX.FireRicochet, "FireRicochet", 2);
			RegisterSoundEffect(SFX.Pickup, "Pickup", 5);
			RegisterSoundEffect(SFX.Drop, "Drop", 5);
			RegisterSoundEffect(SFX.Pop, "Pop", 10);
			RegisterSoundEffect(SFX.GateLift, "GateLift", 10);
			RegisterSoundEffect(SFX.GateDrop, "GateDrop", 10);
			RegisterSoundEffect(SFX.GateUnlock, "GateUnlock", 10);
			RegisterSoundEffect(SFX.EnemyAppear, "EnemyAppear", 10);
			RegisterSoundEffect(SFX.Die, "Die", 10);
			RegisterSoundEffect(SFX.ShortcutOpen, "ShortcutOpen", 60);
			RegisterSoundEffect(SFX.Fall, "Fall", 10);
			RegisterSoundEffect(SFX.Eat, "Eat", 10);
			RegisterSoundEffect(SFX.RoomWarp, "RoomWarp", 10);
			RegisterSoundEffect(SFX.MirrorSmash, "MirrorSmash", 10);
			RegisterSoundEffect(SFX.Generate, "Generate", 10);
			RegisterSoundEffect(SFX.EnergyDrain, "EnergyDrain", 7);
			RegisterSoundEffect(SFX.PillarRumble, "PillarRumble", 100);
			RegisterSoundEffect(SFX.Chirp, "Chirp", 5);
			RegisterSoundEffect(SFX.HealthWarning, "HealthWarning", 5);
			RegisterSoundEffect(SFX.PictureSlide, "PictureSlide", 10);
			RegisterSoundEffect(SFX.Reject, "Reject", 20);
			RegisterSoundEffect(SFX.PickupSpecial, "PickupSpecial", 5);
			RegisterSoundEffect(SFX.EatLong, "EatLong", 5);
			RegisterSoundEffect(SFX.RuneMove, "RuneMove", 45);
			RegisterSoundEffect(SFX.BeamHit, "BeamHit", 20);
			RegisterSoundEffect(SFX.Beam, "Beam", 40);
			RegisterSoundEffect(SFX.BeamAppear, "BeamAppear", 20);
			RegisterSoundEffect(SFX.Palette, "Palette", 10);
			RegisterSoundEffect(SFX.Frank, "Frank", 180);
			RegisterSoundEffect(SFX.Ghost, "Ghost", 840);
			RegisterSoundEffect(SFX.GhostAttack, "GhostAttack", 90);
			RegisterSoundEffect(SFX.GenerateLong, "GenerateLong", 100);
			RegisterSoundEffect(SFX.Clang, "Clang", 100);
			RegisterSoundEffect(SFX.Devil, "Devil", 1080);
			RegisterSoundEffect(SFX.GrimReaper, "GrimReaper", 540);
			RegisterSoundEffect(SFX.Shock, "Shock", 34);
			RegisterSoundEffect(SFX.Slop, "Slop", 15);
			RegisterSoundEffect(SFX.SlopDrop, "SlopDrop", 15);
			RegisterSoundEffect(SFX.PortcullisOpen, "PortcullisOpen", 100);
			RegisterSoundEffect(SFX.PortcullisClang, "PortcullisClang", 10);
			RegisterSoundEffect(SFX.PortcullisCreek, "PortcullisCreek", 100);
			RegisterSoundEffect(SFX.EatLongReverse, "EatLongReverse", 5);
			RegisterSoundEffect(SFX.Quasi1, "Quasi1", 10);
			RegisterSoundEffect(SFX.Quasi2, "Quasi2", 10);
			RegisterSoundEffect(SFX.Quasi3, "Quasi3", 10);
			RegisterSoundEffect(SFX.Quasi4, "Quasi4", 10);
			RegisterSoundEffect(SFX.Quasi5, "Quasi5", 10);
			RegisterSoundEffect(SFX.OldDoor, "OldDoor", 100);
			RegisterSoundEffect(SFX.DeathStamperlot, "DeathStamperlot", 10);
			RegisterSoundEffect(SFX.DeathAshby, "DeathAshby", 10);
			RegisterSoundEffect(SFX.DeathZouch, "DeathZouch", 10);
			RegisterSoundEffect(SFX.DeathLester, "DeathLester", 10);
			RegisterSoundEffect(SFX.Clock, "Clock", 138);
			RegisterSoundEffect(SFX.DemonDeath, "DemonDeath", 200);
			RegisterSoundEffect(SFX.CuckooClock, "CuckooClock", 25);
			RegisterSoundEffect(SFX.Milky, "Milky", 50);
			RegisterSoundEffect(SFX.Thunder, "Thunder", 50);
			
			// Sets each counter one repeat time in the past so every effect can play straight
			// away. Indexing _repeatTime here throws for any SFX member not registered above, so a
			// new member needs a RegisterSoundEffect call.
			foreach (SFX sfx in System.Enum.GetValues(typeof(SFX)))
			{
				if (sfx != SFX.None)
				{
					_repeatCounter[sfx] = Main.UpTime - _repeatTime[sfx];
				}
			}

			_initialised = true;
		}

		public static void Refresh()
		{
            if (_initialised)
            {
                // Channels that have stopped playing are dropped first, so volume updates and
                // ResetSounds only see live channels.
                _soundChannelInstanceList.RemoveAll(c => !c.Channel.IsPlaying);

                foreach (SoundQueueItem item in _soundQueueList)
                {
                    // A delay of 3 plays on the third Refresh. Queued sounds bypass the repeat
                    // limiter.
                    item.Delay--;
                    if (item.Delay <= 0)
                    {
                        PlaySound(item.Sound, item.VolumePercent, true, false);
                    }
                }
                // Played items are removed after the loop, because the list cannot change while it
                // is being enumerated.
                _soundQueueList.RemoveAll(item => item.Delay <= 0);
            }
        }

		public static SoundChannelInstance PlaySound(SFX sound)
		{
			return PlaySound(sound, 100, false, false);
		}

		public static SoundChannelInstance PlaySound(SFX sound, int volumePercent, bool ignoreRepeatLimiter, bool forceCreate)
		{
			// Stays null when the effect is None, when the master volume is 0 without forceCreate,
			// or when the repeat limiter blocks the play, so callers must check the result.
			SoundChannelInstance channelInstance = null;

			// With forceCreate the sound starts even at master volume 0, on a channel with volume
			// 0 that can be raised later.
			if ((sound != SFX.None) && (((_soundVolume > 0)) || forceCreate))
			{
				// For example, Step1 has a repeat time of 5. If it plays at UpTime 100, new
				// requests are refused until UpTime reaches 105.
				if (ignoreRepeatLimiter || ((_repeatTime[sound] == 0) || (Main.UpTime - _repeatCounter[sound] >= _repeatTime[sound])))
				{
					channelInstance = new SoundChannelInstance();

					var volumePercentConverted = volumePercent / 100.0f;
					// A master volume of 80 and a percent of 50 give 0.8 × 0.5 = 0.4 on the
					// channel.
					var volumeConverted = (_soundVolume / 100.0f) * volumePercentConverted;

					// The counter is updated even for plays that ignore the limiter, so they still
					// hold off the next limited play.
					_repeatCounter[sound] = Main.UpTime;

					channelInstance.Channel = _sound[sound].Play(false);
					channelInstance.Channel.Volume = volumeConverted;
					channelInstance.EffectType = sound;
					channelInstance.VolumeLevel = volumePercent;
					
					_soundChannelInstanceList.Add(channelInstance);
				}
			}

			return channelInstance;
		}

		public static void SetSoundChannelInstanceVolume(SoundChannelInstance instance, int volumePercent)
		{
			// Uses the same master × percent formula and stores the percent, so later master
			// volume changes keep this level.
			var volumePercentConverted = volumePercent / 100.0f;
			instance.Channel.Volume = (_soundVolume / 100.0f) * volumePercentConverted;
			instance.VolumeLevel = volumePercent;
		}

		public static void ResetSounds()
		{
			// Effects with a repeat time under 10, such as Step1 or FireRicochet, are left to
			// finish. Stopped channels stay in the list until the next Refresh removes them.
			foreach (SoundChannelInstance channelInstance in _soundChannelInstanceList)
			{
				if (_repeatTime[channelInstance.EffectType] >= 10) // Stop any long sounds
				{
					channelInstance.Channel.Stop();
				}
			}
			_soundQueueList.Clear();
        }

		public static void QueueSound(SFX sound, int volumePercent, int delay)
		{
			// Queued requests are dropped at once when the master volume is 0; there is no
			// forceCreate option as with PlaySound.
			if ((sound != SFX.None) && (_soundVolume > 0))
			{
				_soundQueueList.Add(new SoundQueueItem(sound, volumePercent, delay));
			}
		}
		public static string GetState()
		{
			// Builds a text dump: the master volume, the channel count, and one line per tracked
			// channel with its effect and current channel volume.
			var state = "Sound State\n";

			if (_soundChannelInstanceList != null)
			{
				state += string.Format("Master volume: {0}\n", SoundVolume);
				state += string.Format("Channels: {0}\n", _soundChannelInstanceList.Count);
							
				foreach (SoundChannelInstance channelInstance in _soundChannelInstanceList)
				{
					state += string.Format("   {0} - {1}\n", channelInstance.EffectType, channelInstance.Channel.Volume);
				}
			}

			return state;
		}

		private static void RegisterSoundEffect(SFX id, string name, int repeatTime)
		{
			// The three dictionaries are created together on the first registration. Add throws on
			// a repeated id, so Initialise must run only once.
			if (_sound == null)
			{
				_sound = new Dictionary<SFX, Sound>();
				_repeatTime = new Dictionary<SFX, int>();
				_repeatCounter = new Dictionary<SFX, int>();
			}

            _sound.Add(id, AudioMgr.LoadSound("ContentGame\\Sounds\\" + name + ".wav"));
            _repeatTime.Add(id, repeatTime);
			_repeatCounter.Add(id, 0);
		}
		
		private static void RefreshChannelsVolume()
		{
			foreach (SoundChannelInstance channelInstance in _soundChannelInstanceList)
			{
				// Recomputes every live channel from its stored percent, so with master 50 a
				// channel played at 80% becomes 0.4.
				var volumePercentConverted = channelInstance.VolumeLevel / 100.0f;
				var volumeConverted = (_soundVolume / 100.0f) * volumePercentConverted;

				channelInstance.Channel.Volume = volumeConverted;
			}
		}

		#endregion
	}
}
