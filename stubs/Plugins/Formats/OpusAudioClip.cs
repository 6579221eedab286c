// Stand-in for the OpusAudioClip loader the player uses for .opus (Ogg Opus) book audio. It
// decodes NO sound: audioClip is a silent clip whose length, channels and 48 kHz rate are read
// from the Ogg Opus headers (OpusHead channel count and pre-skip, last page's granule position).
// A file that cannot be read or is not Ogg Opus gives a clip of length 0. Unload destroys the clip.
using System;
using System.IO;
using System.Text;
using UnityEngine;

public class OpusAudioClip
{
    const int Rate = 48000;

    public AudioClip audioClip { get; private set; }

    public OpusAudioClip(string path)
    {
        int channels = 1;
        long samples = 0;
        if (File.Exists(path))
        {
            byte[] data = File.ReadAllBytes(path);
            int head = IndexOf(data, "OpusHead", 0, false);
            int page = IndexOf(data, "OggS", data.Length - 4, true);
            if (head >= 0 && head + 12 <= data.Length && page >= 0 && page + 14 <= data.Length)
            {
                channels = Math.Max(1, (int)data[head + 9]);
                long granule = BitConverter.ToInt64(data, page + 6);
                samples = Math.Max(0, granule - BitConverter.ToUInt16(data, head + 10));
            }
        }
        audioClip = AudioClip.Create(Path.GetFileNameWithoutExtension(path), (int)Math.Min(samples, int.MaxValue), channels, Rate, false);
    }

    public void Unload()
    {
        if (audioClip != null) UnityEngine.Object.Destroy(audioClip);
        audioClip = null;
    }

    static int IndexOf(byte[] data, string text, int start, bool backwards)
    {
        byte[] pattern = Encoding.ASCII.GetBytes(text);
        for (int i = start; i >= 0 && i + pattern.Length <= data.Length; i += backwards ? -1 : 1)
        {
            int k = 0;
            while (k < pattern.Length && data[i + k] == pattern[k]) k++;
            if (k == pattern.Length) return i;
        }
        return -1;
    }
}
