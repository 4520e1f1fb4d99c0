// Stand-in for the engine's API: audio sources remember the clips they played until the screen shows them (no real engine here).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private AudioClip() { }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip { name = name };
    }

    public sealed class AudioSource : Behaviour
    {
        public float pitch = 1f;

        // Every clip played by any source since the screen last showed them.
        internal static readonly List<AudioClip> Played = new List<AudioClip>();

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) => Played.Add(clip);
    }
}
