// Part of the Unity engine stand-in: UnityEngine.Audio mixer assets (data only; nothing is mixed).
namespace UnityEngine.Audio
{
    public class AudioMixer : Object { }
    public class AudioMixerGroup : Object { }
}
