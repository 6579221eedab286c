using BookPlayer.Components;

namespace BookPlayer.Actions
{
	/// <summary>
	/// Plays the AudioComponent of its target node (data "loop", and "tag": the audio channel that
	/// must be on) and completes when the sound ends. It pauses with its scene.
	/// </summary>
	public class AudioAction : BaseAction
	{
		AudioComponent audio;
		bool playing;

		public float Volume
		{
			get { return audio != null ? audio.audioSource.volume : 0f; }
			set
			{
				if (audio != null)
					audio.audioSource.volume = value;
			}
		}

		public override void Initialize()
		{
			base.Initialize();
			audio = targetNode != null ? targetNode.GetComponent<AudioComponent>() : null;
		}

		public override void Start()
		{
			StopPlaying();
			base.Start();
			if (audio == null || !player.audioManager.Get(data.Get<string>("tag")))
			{
				Complete();
				return;
			}
			audio.Play(data.Get<bool>("loop"));
			playing = true;
			if (scene.IsPaused)
				audio.Pause();
		}

		public override void Update()
		{
			if (playing && !audio.IsPlaying)
			{
				playing = false;
				Complete();
			}
		}

		public override void StopPlaying()
		{
			base.StopPlaying();
			if (playing)
			{
				playing = false;
				audio.Stop();
			}
		}

		public override void Pause()
		{
			if (playing)
				audio.Pause();
		}

		public override void Unpause()
		{
			if (playing)
				audio.UnPause();
		}
	}
}
