/*
 * Loads a fixed list of WAV files into a name-keyed dictionary and plays them on request.
 * Initialize must run before any play call, and an unknown name throws from the dictionary
 * indexer. Each PlaySound call creates its own instance, so sounds can overlap, and records the
 * caller's volume factor so UpdateSettings can rescale sounds that are still playing. Update
 * disposes the instances that have stopped. Music is a single looped instance that each PlayMusic
 * replaces, and UnloadContent stops and disposes everything.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Pinball360
{
    public static class AudioService
    {
        /// <summary>
        /// Each name is both the key for PlaySound and PlayMusic and the file
        /// Content/Sounds/&lt;name&gt;.wav, so a name added here needs its file.
        /// </summary>
        private static readonly string[] names =
        {
            "MenuMove", "MenuChange", "MenuSelect", "MenuError", "Plunger", "LoadBall", "BallDown", "DropTarget",
            "DropTargetComplete", "MushroomBumper", "BounceBoxLeft", "BounceBoxRight", "SideDrain", "FlipperLane",
            "Subway", "SideLane", "LeftRamp", "RightRamp", "Skyscraper", "GunHole", "HoleEject", "BonusLetter",
            "BonusLetterComplete", "Skillshot",
            "Noir_Menu", "Noir_Join", "Noir_Invite", "Noir_Plunger", "Noir_Game", "Noir_BallDown"
        };

        private static Dictionary<string, SoundEffect> sounds;
        /// <summary>
        /// Maps each live effect instance to the factor its caller asked for, not to the final
        /// volume, so a settings change can recompute the volume.
        /// </summary>
        private static Dictionary<SoundEffectInstance, float> playing = new Dictionary<SoundEffectInstance, float>();
        private static SoundEffectInstance music;

        /// <summary>
        /// Settings levels are divided by 5, so level 5 gives volume 1 and level 3 gives 0.6.
        /// </summary>
        private static float SfxVolume { get { return Settings.SfxVolume / 5f; } }
        private static float MusicVolume { get { return Settings.MusicVolume / 5f; } }

        public static void Initialize()
        {
            sounds = new Dictionary<string, SoundEffect>();
            foreach (var name in names)
            {
                using (var stream = TitleContainer.OpenStream("Content/Sounds/" + name + ".wav"))
                    sounds[name] = SoundEffect.FromStream(stream);
            }
        }

        public static void PlaySound(string name)
        {
            PlaySound(name, 1f);
        }

        public static void PlaySound(string name, float volume)
        {
            var instance = sounds[name].CreateInstance();
            // The factor scales the settings volume and is clamped to the 0..1 an instance
            // accepts: 0.8 × 1.5 = 1.2 plays at 1.
            instance.Volume = MathHelper.Clamp(SfxVolume * volume, 0f, 1f);
            instance.Play();
            playing[instance] = volume;
        }

        public static void PlayMusic(string name)
        {
            // Stopping first disposes the previous track, so at most one music instance exists at
            // a time.
            StopMusic();
            music = sounds[name].CreateInstance();
            music.IsLooped = true;
            music.Volume = MusicVolume;
            music.Play();
        }

        public static void StopMusic()
        {
            if (music == null)
                return;
            music.Stop();
            music.Dispose();
            music = null;
        }

        public static void UpdateSettings()
        {
            if (music != null)
                music.Volume = MusicVolume;
            foreach (var sound in playing)
                sound.Key.Volume = MathHelper.Clamp(SfxVolume * sound.Value, 0f, 1f);
        }

        // Releases the sounds that have finished playing.
        public static void Update()
        {
            // Iterates a copy of the keys, because removing from the dictionary while enumerating
            // it would throw.
            foreach (var instance in new List<SoundEffectInstance>(playing.Keys))
            {
                if (instance.State == SoundState.Stopped)
                {
                    playing.Remove(instance);
                    instance.Dispose();
                }
            }
        }

        public static void UnloadContent()
        {
            StopMusic();
            foreach (var instance in playing.Keys)
                instance.Dispose();
            playing.Clear();
            foreach (var sound in sounds.Values)
                sound.Dispose();
        }
    }
}
