// Stand-in for the sound middleware and the device's audio output: nothing sounds, each call is logged and recorded.
using System.Collections.Generic;
using UnityEngine;

namespace Sound
{
    public static class SoundDevice
    {
        /// <summary>What each channel ("BGM", "SE", "Voice") plays now, as "cueSheet/cue"; a stopped channel has no entry.</summary>
        public static readonly Dictionary<string, string> Playing = new Dictionary<string, string>();
        /// <summary>Every cue started since the program began, in order, as "channel:cueSheet/cue".</summary>
        public static readonly List<string> History = new List<string>();

        public static void Play(string channel, string cueSheet, string cue, bool loop)
        {
            Playing[channel] = cueSheet + "/" + cue;
            History.Add(channel + ":" + cueSheet + "/" + cue);
            Debug.Log($"[sound] {channel} play {cueSheet}/{cue}{(loop ? " (loop)" : "")}");
        }

        public static void Stop(string channel)
        {
            if (Playing.Remove(channel)) Debug.Log($"[sound] {channel} stop");
        }
    }
}
