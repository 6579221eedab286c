using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The project's helpers on engine types, global so that store and player code both see them.
/// </summary>
public static class UnityExtensions
{
	static readonly ConditionalWeakTable<GameObject, AudioSource> soundSources = new ConditionalWeakTable<GameObject, AudioSource>();

	/// <summary>
	/// Plays the clip at the given volume (callers apply the sound setting themselves) through an
	/// AudioSource of its own on the object, added on first use, so other sources on the object
	/// keep their clips. A new sound on the same object replaces the one playing.
	/// </summary>
	public static void PlaySound(this MonoBehaviour behaviour, AudioClip clip, float volume = 1f)
	{
		AudioSource source;
		if (!soundSources.TryGetValue(behaviour.gameObject, out source) || source == null)
		{
			soundSources.Remove(behaviour.gameObject);
			source = behaviour.gameObject.AddComponent<AudioSource>();
			source.playOnAwake = false;
			soundSources.Add(behaviour.gameObject, source);
		}
		source.clip = clip;
		source.volume = volume;
		source.Play();
	}

	/// <summary>
	/// Sets the height, keeping the width and the anchors.
	/// </summary>
	public static void SetHeight(this RectTransform rect, float height)
	{
		rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
	}

	/// <summary>
	/// The toggle of the group that is on, or null when none is.
	/// </summary>
	public static Toggle GetActive(this ToggleGroup group)
	{
		return group.ActiveToggles().FirstOrDefault();
	}
}
