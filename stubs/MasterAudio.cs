// Stand-in for the MasterAudio audio engine (DarkTonic.MasterAudio). Nothing is heard: it tracks
// which sound groups play, on which transform, until their clips end, and the mute and pause state.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class MasterAudio
    {
        public class Sound
        {
            public string group;
            public Transform transform;
            internal float end;
        }

        static readonly List<Sound> sounds = new List<Sound>();
        static float pausedAt;

        // The clip length of each sound group in seconds; other groups last defaultLength.
        public static readonly Dictionary<string, float> groupLengths = new Dictionary<string, float>();
        public static float defaultLength = 1f;

        public static bool muted { get; private set; }
        public static bool paused { get; private set; }

        // The sounds still playing; paused sounds keep their place.
        public static List<Sound> playing
        {
            get
            {
                var now = paused ? pausedAt : Time.time;
                sounds.RemoveAll(s => now >= s.end);
                return new List<Sound>(sounds);
            }
        }

        static Sound Play(string soundGroup, Transform transform)
        {
            float length;
            var sound = new Sound { group = soundGroup, transform = transform };
            // A sound ends after its group's length in groupLengths, or else defaultLength, so
            // with defaultLength 1 a group with no entry started at time 5 ends at 6; MasterAudio
            // ends a sound when its clip stops playing.
            sound.end = (paused ? pausedAt : Time.time) + (groupLengths.TryGetValue(soundGroup, out length) ? length : defaultLength);
            sounds.Add(sound);
            return sound;
        }

        public static void PlaySound(string soundGroup) { Play(soundGroup, null); }

        public static void PlaySound3DFollowTransform(string soundGroup, Transform sourceTrans) { Play(soundGroup, sourceTrans); }

        public static IEnumerator PlaySoundAndWaitUntilFinished(string soundGroup)
        {
            var sound = Play(soundGroup, null);
            while (playing.Contains(sound))
                yield return null;
        }

        public static void StopAllSoundsOfTransform(Transform sourceTrans) { sounds.RemoveAll(s => s.transform == sourceTrans); }
        public static void StopAllOfSound(string soundGroup) { sounds.RemoveAll(s => s.group == soundGroup); }
        public static void StopEverything() { sounds.Clear(); }
        public static void MuteEverything() { muted = true; }
        public static void UnmuteEverything() { muted = false; }

        public static void PauseEverything()
        {
            if (paused)
                return;
            paused = true;
            pausedAt = Time.time;
        }

        public static void UnpauseEverything()
        {
            if (!paused)
                return;
            paused = false;
            foreach (var sound in sounds)
                sound.end += Time.time - pausedAt;
        }

        internal static void Reset()
        {
            sounds.Clear();
            groupLengths.Clear();
            defaultLength = 1f;
            muted = paused = false;
        }
    }
}
