// Stand-in for the engine's API: audio sources remember the clips they played (no real engine here).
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
        public readonly List<(AudioClip clip, float volume)> playedOneShots = new List<(AudioClip clip, float volume)>();

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) => playedOneShots.Add((clip, volumeScale));
    }
}
