/*
 * Plays sound effects and music for the game, caching loaded audio by its relative path. Effects
 * go from an ELegacySound value through _Effects to a path, and then to PlaySound, which parses
 * each file on first use and caches the result in _Sounds. Music requests go from PlayMusicGame to
 * PlayMusicExact to PlayMusic. That chain picks a soundtrack folder from the settings and the game
 * ID, caches MusicInstance objects in _Music, and tracks one current track under the _MusicRoot
 * lock. Update must be called regularly to push the volume into the current track and advance it,
 * and it clears the track once it stops. UnloadAll stops everything and disposes every cached
 * sound.
 */
using System.Collections.Generic;
using BELRIRA.Core;
using BELRIRA.Core.Audio;
using BELRIRA.Core.Audio.FMSynthesis;
using BELRIRA.Core.Utilities;
using Microsoft.Xna.Framework;
using BELRIRA.Legacy.Runtime;
using BELRIRA.Legacy.Assets;
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Systems;

namespace BELRIRA
{
    public class AudioService
    {
        /// <summary>
        /// Maps each legacy sound to a relative wav path. A value missing from this table is not an
        /// error: PlaySoundEffect only logs a warning and plays nothing.
        /// </summary>
        private readonly Dictionary<ELegacySound, string> _Effects = new Dictionary<ELegacySound, string>()
        {
            // UI
            { ELegacySound.UI_Button_Big,                   @"Audio\Sound\UI\button big.wav" },
            { ELegacySound.UI_Button_Yes,                   @"Audio\Sound\UI\button yes.wav" },
            { ELegacySound.UI_Button_No,                    @"Audio\Sound\UI\button no.wav" },
            { ELegacySound.UI_Sheet_Open,                   @"Audio\Sound\UI\sheet-open.wav" },
            { ELegacySound.UI_Sheet_Close,                  @"Audio\Sound\UI\sheet-close.wav" },
            { ELegacySound.UI_Box_Open,                     @"Audio\Sound\UI\box-open.wav" },
            { ELegacySound.UI_Box_Close,                    @"Audio\Sound\UI\box-close.wav" },
            { ELegacySound.UI_Stinger_LevelUp,              @"Audio\Sound\UI\stinger-level-up.wav" },
            // Explore
            { ELegacySound.Move_Blocked,                    @"Audio\Sound\movement\blocked.wav" },
            { ELegacySound.Move_Door,                       @"Audio\Sound\movement\door-open.wav" },
            { ELegacySound.Move_Change_Map,                 @"Audio\Sound\movement\change-map.wav" },
            // Items
            { ELegacySound.Items_Inv_Pickup,                @"Audio\Sound\Items\inv-pickup.wav" },
            { ELegacySound.Items_Inv_Drop,                  @"Audio\Sound\Items\inv-drop.wav" },
            { ELegacySound.Items_Potion_Use,                @"Audio\Sound\Items\potion-use.wav" },
            // Combat (Spells)
            { ELegacySound.Combat_Hit1,                     @"Audio\Sound\Combat\Hit1.wav" },
            { ELegacySound.Combat_Hit2,                     @"Audio\Sound\Combat\Hit2.wav" },
            { ELegacySound.Combat_Bow2,                     @"Audio\Sound\Combat\Bow2.wav" },
            { ELegacySound.Spells_Attack_Blast1,            @"Audio\Sound\Spells\Attack-Blast1.wav" },
            { ELegacySound.Spells_Attack_Blast2,            @"Audio\Sound\Spells\Attack-Blast2.wav" },
            { ELegacySound.Spells_Attack_Blast3,            @"Audio\Sound\Spells\Attack-Blast3.wav" },
            { ELegacySound.Spells_Attack_Curse1,            @"Audio\Sound\Spells\Attack-Curse1.wav" },
            { ELegacySound.Spells_Attack_Curse2,            @"Audio\Sound\Spells\Attack-Curse2.wav" },
            { ELegacySound.Spells_Attack_Curse3,            @"Audio\Sound\Spells\Attack-Curse3.wav" },
            { ELegacySound.Spells_Attack_Curse4,            @"Audio\Sound\Spells\Attack-Curse4.wav" },
            { ELegacySound.Spells_Attack_Curse5,            @"Audio\Sound\Spells\Attack-Curse5.wav" },
            { ELegacySound.Spells_Attack_Lightning,         @"Audio\Sound\Spells\Attack-Lightning.wav" },
            { ELegacySound.Spells_Attack_StormWind,         @"Audio\Sound\Spells\Attack-StormWind.wav" },
            { ELegacySound.Spells_Defense_Aura,             @"Audio\Sound\Spells\Defense-Aura.wav" },
            { ELegacySound.Spells_Defense_EnergyField,      @"Audio\Sound\Spells\Defense-EnergyField.wav" },
            { ELegacySound.Spells_Defense_LightShroud,      @"Audio\Sound\Spells\Defense-LightShroud.wav" },
            { ELegacySound.Spells_Defense_Shield,           @"Audio\Sound\Spells\Defense-Shield.wav" },
            { ELegacySound.Spells_Effect_Deflect,           @"Audio\Sound\Spells\Effect-Deflect.wav" },
            { ELegacySound.Spells_Explore_Teleport,         @"Audio\Sound\Spells\Explore-Teleport.wav" },
            { ELegacySound.Spells_Explore_TrueSeeing,       @"Audio\Sound\Spells\Explore-TrueSeeing.wav" },
            { ELegacySound.Spells_Mod_Bless,                @"Audio\Sound\Spells\Mod-Bless.wav" },
            { ELegacySound.Spells_Mod_Cure,                 @"Audio\Sound\Spells\Mod-Cure.wav" },
            { ELegacySound.Spells_Mod_Heal,                 @"Audio\Sound\Spells\Mod-Heal.wav" },
            { ELegacySound.Spells_Mod_Refresh,              @"Audio\Sound\Spells\Mod-Refresh.wav" },
            { ELegacySound.Spells_Mod_Resist,               @"Audio\Sound\Spells\Mod-Resist.wav" },
            { ELegacySound.Spells_Mod_Resuscitate,          @"Audio\Sound\Spells\Mod-Resuscitate.wav" },
            { ELegacySound.Spells_Mod_Revive,               @"Audio\Sound\Spells\Mod-Revive.wav" },

            // Class skills
            { ELegacySound.Skills_Lockpick_Fail,            @"Audio\Sound\Skills\lockpick-fail.wav" },
            { ELegacySound.Skills_Lockpick_Success,         @"Audio\Sound\Skills\lockpick-success.wav" },

            // Shop boxes
            { ELegacySound.UI_Coins_Bag_1,                  @"Audio\Sound\UI\coins-bag-1.wav" },
            { ELegacySound.UI_Coins_Bag_2,                  @"Audio\Sound\UI\coins-bag-2.wav" },
        };
        /// <summary>
        /// Cache of parsed effects keyed by path, filled by PlaySound only when parsing returns a
        /// sound. A file that fails to parse is therefore parsed again on every request.
        /// </summary>
        private readonly Dictionary<string, ASound> _Sounds = new Dictionary<string, ASound>();

        /// <summary>
        /// Music instances keyed by path, added by PlayMusic and kept until UnloadAll disposes
        /// them.
        /// </summary>
        private readonly Dictionary<string, ASound> _Music = new Dictionary<string, ASound>();
        /// <summary>
        /// The single track treated as playing. It is set by PlayMusic or PlayMusicFM and cleared
        /// by StopMusic, or by Update once the track reports it is no longer playing.
        /// </summary>
        private ASound _MusicCurrentlyPlaying = null;
        /// <summary>
        /// Guards _MusicCurrentlyPlaying. C# locks are reentrant on the same thread, so PlayMusic
        /// can call StopMusic, which takes this same lock, without blocking itself.
        /// </summary>
        private readonly object _MusicRoot = new object(); // Prevent deadlocks when detecting change music

        internal void PlaySoundEffect(ELegacySound sfxIndex)
        {
            string sfxName;

            if (_Effects.TryGetValue(sfxIndex, out sfxName))
            {
                PlaySound(sfxName);
            }
            else
            {
                // Logs the numeric enum value, because the sound has no path to report.
                Tracer.Warn($"Missing sfx with index {(int)sfxIndex}.");
            }
        }

        internal void PlayRandomStep()
        {
            // New footsteps
            int Step = Randoms.Next(3) + 1;

            // The step number picks one of the numbered stone-step files. PitchVariation is passed
            // through to ASound.Play with every step.
            PlaySound($@"Audio\Sound\movement\Step (stone) {Step}.wav", AudioEffects.PitchVariation);
        }
        internal void PlayRandomCombat()
        {
            int songOffset = Randoms.Next(2) + 1;
            // Only a file name is built here; PlayMusicGame resolves it against the active
            // soundtrack folder and asks for looping.
            PlayMusicGame($@"128-Combat{songOffset}.mp3", true);
        }
        internal void PlayExplore(int mapIndex)
        {
            // Wraps the index onto the four explore tracks: 5 becomes 1 and 4 becomes 0. A
            // negative index keeps its sign in C#, so -1 produces "128-Explore-1.mp3".
            mapIndex = mapIndex % 4;

            PlayMusicGame($"128-Explore{mapIndex}.mp3", true);
        }
        internal bool PlayMusicGame(string path, bool repeats)
        {
            // Both paths start empty. If the path is empty or the game ID matches no case, newPath
            // stays empty, and PlayMusic treats an empty name as a request to stop the music and
            // return false.
            string newPath = string.Empty, legacyPath = string.Empty;

            // Look for different songs in different directories
            if (!string.IsNullOrEmpty(path))
            {
                // The new-soundtrack setting overrides the game ID and always reads from the
                // Legacy folder.
                if (Settings.UseNewSoundtrack)
                {
                    // Need to distinguish mp3s for uncertainty.
                    newPath = $@"Audio\Legacy\{path}";
                }
                // Old soundtrack
                else
                {
                    switch (GameSafe.GameID)
                    {
                        // Yserbius
                        case 1:
                            {
                                newPath = $@"Audio\Yserbius\{path}";
                            }
                            break;
                        // Twinion, legacy doesn't exist
                        case 2:
                            {
                                newPath = $@"Audio\Twinion\{path}";
                                // Twinion also gets a Yserbius path, which is tried only if the
                                // Twinion track does not start.
                                legacyPath = $@"Audio\Yserbius\{path}";
                            }
                            break;

                        // Legacy
                        case 0:
                        // Game IDs 0 and 7 share the Legacy folder.
                        case 7:
                            {
                                newPath = $@"Audio\Legacy\{path}";
                            }
                            break;
                    }
                }
            }

            bool success = PlayMusicExact(newPath, repeats);
            // The fallback runs only after a false result, and only when one was set. If music is
            // switched off, both attempts return false.
            if (!success && !string.IsNullOrEmpty(legacyPath))
            {
                success = PlayMusicExact(legacyPath, repeats);
            }

            return success;
        }
        internal bool PlayMusicExact(string path, bool repeats)
        {
            // Settings.MusicVolume is on the same 0 to 100 scale that PlayMusic divides by 100.
            return PlayMusic(path, repeats, Settings.MusicVolume);
        }

        internal void Update(float musicVolume)
        {
            lock (_MusicRoot)
            {
                if (_MusicCurrentlyPlaying != null)
                {
                    // musicVolume is a percentage: 50 becomes 0.5. It is reapplied on every call,
                    // so changes to the setting take effect while a track plays.
                    _MusicCurrentlyPlaying.Volume = musicVolume / 100f;
                    _MusicCurrentlyPlaying.Update();

                    // Clearing the finished track lets a later PlayMusic call for the same name
                    // restart it. Otherwise the identity check in PlayMusic would report it as
                    // already playing.
                    if (!_MusicCurrentlyPlaying.IsPlaying)
                    {
                        _MusicCurrentlyPlaying = null;
                    }
                }
            }
        }
        internal void UnloadAll()
        {
            // The current track is stopped first, under _MusicRoot, before the loops below stop
            // and dispose the cached instances.
            StopMusic();

            lock (_Sounds)
            {
                // Stop and Dispose do not change the dictionary, so indexing by key while
                // enumerating is fine. The entries are removed afterwards by Clear.
                foreach (string key in _Sounds.Keys)
                {
                    _Sounds[key].Stop();
                    _Sounds[key].Dispose();
                }

                _Sounds.Clear();
            }

            lock (_Music)
            {
                foreach (string key in _Music.Keys)
                {
                    _Music[key].Stop();
                    _Music[key].Dispose();
                }

                _Music.Clear();
            }
        }
        internal void PlaySound(string name, AudioEffects effect = AudioEffects.None, float volume = 1, bool spamCheck = false)
        {
            // The per-call volume is scaled by the effects setting: volume 1 at a setting of 50
            // gives 0.5. A setting of 0 gives 0, which the check below rejects.
            volume = volume * Settings.SoundEffectsVolume / 100f;

            // Min check
            if (volume < 0.01f) return;

            if (Settings.SoundEffectsOn)
            {
                ASound sound;

                // If we already know about an effect...
                if (_Sounds.TryGetValue(name, out sound))
                {
                    if (sound != null)
                    {
                        sound.Play(true, effect, volume, spamCheck);
                    }
                }
                else
                {
                    // First request for this path: only a non-null parse result is played and
                    // cached.
                    sound = WaveSound.Parse(name);

                    // Build the effect.
                    if (sound != null)
                    {
                        sound.Play(true, effect, volume, spamCheck);
                        _Sounds[name] = sound;
                    }
                }
            }
        }

        internal bool PlayMusic(string name, bool loops, float musicVolume)
        {
            lock (_MusicRoot)
            {
                bool isProperlyPlaying;

                if (Settings.MusicOn)
                {
                    // Cut off the Music.
                    if (string.IsNullOrEmpty(name))
                    {
                        StopMusic();
                        isProperlyPlaying = false;
                    }
                    else
                    {
                        // The loop flag given at creation is overwritten below on every call, so a
                        // later call with a different flag still takes effect.
                        if (!_Music.ContainsKey(name))
                        {
                            _Music.Add(name, new MusicInstance(name, loops));
                        }

                        // The as cast yields null for a cached entry of another ASound type. In
                        // that case the call returns false and leaves the current music alone.
                        MusicInstance sound = _Music[name] as MusicInstance;
                        if (sound == null)
                        {
                            isProperlyPlaying = false;
                        }
                        else
                        {
                            sound.Repeat = loops;

                            // Play the song once, or repeatedly.
                            if ((object)sound != (object)_MusicCurrentlyPlaying)
                            {
                                float vol = musicVolume / 100f;

                                // Stops the old track before replacing it. This takes _MusicRoot
                                // again, which is allowed because the lock is reentrant.
                                StopMusic();
                                _MusicCurrentlyPlaying = sound;
                                // The result of Play becomes the return value, so a track that
                                // fails to start reports false but still stays current until
                                // Update or StopMusic clears it.
                                isProperlyPlaying = _MusicCurrentlyPlaying.Play(false, AudioEffects.None, vol);
                            }
                            else
                            {
                                isProperlyPlaying = true;
                            }
                        }
                    }
                }
                else
                {
                    // With music switched off, nothing is stopped or started; whatever is current
                    // is left as it is.
                    isProperlyPlaying = false;
                }

                return isProperlyPlaying;
            }
        }

        internal void StopMusic()
        {
            lock (_MusicRoot)
            {
                if (_MusicCurrentlyPlaying != null)
                {
                    try
                    {
                        // A failing Stop is logged and swallowed, so the reference below is still
                        // cleared and the next track can start.
                        _MusicCurrentlyPlaying.Stop();
                    }
                    catch (System.Exception e)
                    {
                        Tracer.Warn($"Error stopping music: {e.Message} at {e.TargetSite}");
                    }
                    _MusicCurrentlyPlaying = null;
                }
            }
        }

        internal void PlayMusicFM(FmSound sound)
        {
            // Stops the old track before taking the lock. The FM sound then becomes the current
            // track, which Update drives and which the next PlayMusic or StopMusic will stop.
            StopMusic();
            lock (_MusicRoot)
            {
                _MusicCurrentlyPlaying = sound;
                // Unlike PlayMusic, this does not add the sound to _Music. UnloadAll stops it
                // through StopMusic but does not dispose it.
                sound.Play(false);
            }
        }
    }
}
