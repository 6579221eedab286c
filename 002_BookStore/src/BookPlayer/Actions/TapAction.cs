/*
 * Makes target nodes tappable. Each tap plays an optional sound, spawns floating text and can
 * bounce the node, then fires the Start and Complete relations. Initialize reads the settings,
 * resolves the localized text and the font, and registers for the audio clip and for audio tag
 * changes. Start attaches a PointerClick listener to each target node's EventTrigger and raises
 * its collider reference count; RemoveEvent detaches the listener and lowers the count. Objects
 * created per tap go into tempGameObjects, so StopPlaying can stop their tweens and destroy them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using BookPlayer.Components;

namespace BookPlayer.Actions
{
	/// <summary>
	/// Tap action checks for a touch event.
	/// </summary>
	public class TapAction : BaseAction
	{
		private AudioSource audioSource;
		private AudioClip audioClip;
		private bool animate;
		private string text;
		private string fontName;
		private float textSize;
		private float strokeSize;
		private Color32 textColor;
		private Color32 strokeColor;
		private Vector2 scale;
		private bool eventAssigned;
		
		private bool audioIsPlaying;
		private string audioTag;

		private Font font;

		/// <summary>
		/// Holds the audio object and the floating texts. A text leaves the list when its fade ends
		/// or when StopPlaying clears the list.
		/// </summary>
		private List<GameObject> tempGameObjects = new List<GameObject>();

		public TapAction() { }

		public override void Initialize()
		{
			base.Initialize();
			animate = data.Get("animate", false);
			fontName = data.Get<string>("font", null);
			text = data.Get<string>("text", null);
			textSize = data.GetFloat("text_size", 10f);
			textColor = data.GetColor32("text_color", Color.white);
			scale = data.Get<Vector2>("scale", new Vector2(0.9f, 1.1f));
			audioTag = data.Get<string>("tag");
			strokeSize = data.GetFloat("stroke_size", 0f);
			strokeColor = data.GetColor32("stroke_color", Color.white);
			var locales = data.Get<Hashtable>("locales");
			if(locales != null)
			{
				// Text for the player's locale overrides the default text. A locale entry without
				// a "text" key keeps the default.
				var localeData = locales.Get<Hashtable>(player.locale);
				if(localeData != null)
					text = localeData.Get("text", text);
			}

			// The font is looked up only when text will be shown. If no font has that name, font
			// stays null.
			if(!string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(fontName))
			{
				font = Array.Find(player.fonts, f => f.name == fontName);
			}

			Hashtable audio = data["audio"] as Hashtable;
			if(audio != null)
			{
				// The clip arrives through a callback, so a tap before it loads plays no sound. An
				// existing audio source receives the new clip.
				scene.player.assetsManager.Register<AudioClip>(scene, audio.Get<string>("key"), delegate(AudioClip clip)
				{
					audioClip = clip;
					if(audioSource != null)
						audioSource.clip = clip;
				});
			}

			// Removed first, so an Initialize again leaves one handler.
			player.audioManager.onChange -= OnTagStateChange;
			player.audioManager.onChange += OnTagStateChange;
		}

		public override void Start()
		{
			// StopPlaying detaches the earlier listeners and clears eventAssigned, so the block
			// below attaches them again with no per-tap objects left over.
			StopPlaying();

			// Register touch events only once. For the case when the action is multi launchable.
			if(!eventAssigned)
			{
				foreach(var node in targetNodes)
				{
					// Nodes without a mesh component are skipped here and in RemoveEvent, so each
					// increment of the reference count is paired with a decrement.
					if(node == null || node.meshComponent == null) continue;

					EventTrigger eventTriggers = node.gameObject.GetComponent<EventTrigger>();
					if(!eventTriggers)
					{
						eventTriggers = node.gameObject.AddComponent<EventTrigger>();
					}

					EventTrigger.Entry entry = eventTriggers.triggers.Find(t => t.eventID == EventTriggerType.PointerClick);
					if(entry == null)
					{
						entry = new EventTrigger.Entry();
						entry.eventID = EventTriggerType.PointerClick;
						entry.callback = new EventTrigger.TriggerEvent();
						entry.callback.AddListener(TapEvent);
						eventTriggers.triggers.Add(entry);
					}
					else
					{
						// Removing before adding leaves a single TapEvent listener on an existing
						// PointerClick entry.
						entry.callback.RemoveListener(TapEvent);
						entry.callback.AddListener(TapEvent);
					}

					node.meshComponent.ColliderReferenceCount++;
				}

				eventAssigned = true;
			}
		}

		// Called when the scene get Disable.
		public override void Stop()
		{
			RemoveEvent();
			// Unlike StopPlaying, this fires the Stop relations and leaves the per-tap objects in
			// place.
			InvokeRelations("Stop");
		}

		public override void StopPlaying()
		{
			RemoveEvent();
			audioIsPlaying = false;
			tempGameObjects.ForEach(g => {
				Tween.Stop(g);
				UnityEngine.Object.Destroy(g);
			});
			tempGameObjects.Clear();
		}

		private void RemoveEvent()
		{
			// Halts the tweens targeted at this action before the listeners are removed.
			Tween.Stop(this);

			// Remove the event
			if(targetNodes != null && eventAssigned)
			{
				foreach(var node in targetNodes)
				{
					if(node == null || node.meshComponent == null) continue;

					EventTrigger eventTriggers = node.gameObject.GetComponent<EventTrigger>();
					if(eventTriggers != null)
					{
						EventTrigger.Entry entry = eventTriggers.triggers.Find(t => t.eventID == EventTriggerType.PointerClick);
						if(entry != null)
						{
							entry.callback.RemoveListener(TapEvent);
							// The count drops only on nodes where a PointerClick entry is found.
							node.meshComponent.ColliderReferenceCount--;
						}
					}
				}
				eventAssigned = false;
			}
		}

		// Check for a Tapped object
		private void TapEvent(BaseEventData baseEventData)
		{
			var pointerData = baseEventData as PointerEventData;
			// pointerPress is the object that received the click; only objects that carry a Node
			// are handled.
			var go = pointerData.pointerPress;
			var node = go.GetComponent<Node>();
			if(node != null)
			{
				Tap(node, pointerData.pointerCurrentRaycast.worldPosition);
			}
		}

		public void Tap(Node node, Vector3 position)
		{
			// Taps are ignored while this action's bounce is still running on the node, and while
			// the scene is paused.
			if(Tween.IsRunning(node, "tap-bounce-" + id) || scene.IsPaused) return;

			// Sound plays only when a clip is loaded and the audio manager reports the tag as on.
			// One audio source is reused across taps and restarts the clip each time.
			if(audioClip != null && player.audioManager.Get(audioTag))
			{
				if(audioSource != null)
				{
					audioSource.Stop();
					audioSource.clip = audioClip;
					audioSource.mute = false;
					// Volume is the sound-effects volume times the per-action "volume" value,
					// which defaults to 1.
					audioSource.volume = player.audioManager.SoundFXVolume * data.Get("volume", 1f);
					audioSource.Play();
				}
				else
				{
					var audioGo = new GameObject("audio");
					tempGameObjects.Add(audioGo);
					audioGo.transform.SetParent(scene.transform);
					audioSource = audioGo.AddComponent<AudioSource>();
					audioSource.clip = audioClip;
					audioSource.mute = false;
					audioSource.volume = player.audioManager.SoundFXVolume * data.Get("volume", 1f);
					audioSource.Play();
				}
				audioIsPlaying = true;
				Tween.Stop(audioSource.gameObject);
				// audioIsPlaying clears after the clip's length in real time. Pause, Unpause and
				// OnTagStateChange change the mute state only while this flag is set.
				Tween.Delay(audioClip.length, () => audioIsPlaying = false).RealTime.Target(audioSource.gameObject).Tags(tweenSceneTag).Start();
			}


			if(!string.IsNullOrEmpty(text))
			{
				float meshScale = 1f;
				if(node.scene.type == Scene.Type.Scene3D)
				{
					meshScale = 2f;
				}
				// Text starts half a unit above the tap point, shifted sideways at random by up to
				// one unit.
				var pos = position + new Vector3(UnityEngine.Random.Range(-1f, 1f), 0.5f);

				var go = new GameObject("tap-text-" + node.name);
				go.layer = node.gameObject.layer;
				tempGameObjects.Add(go);
				go.transform.SetParent(scene.transform);
				go.transform.position = pos;
				go.transform.localScale = Vector3.one;

				var textMesh = go.AddComponent<TextMesh>();
				textMesh.text = text;
				textMesh.characterSize = 0.125f;
				// Example: text size 10 in a 3D scene gives a font size of 10 × 1.5 × 2 = 30.
				textMesh.fontSize = (int)(textSize * 1.5f * meshScale);
				textMesh.alignment = TextAlignment.Center;
				textMesh.anchor = TextAnchor.MiddleCenter;
				textMesh.color = textColor;
				textMesh.fontStyle = FontStyle.Normal;
				textMesh.font = font;

				MeshRenderer mr = go.GetComponent<MeshRenderer>();
				// A text with no font found by name keeps the renderer's own material.
				if(font != null)
					mr.sharedMaterial = font.material;
				// Order 32767 draws the text above its outlines, which use 32766.
				mr.sortingOrder = 32767;
				TextMesh[] strokeMeshes = null;

				if(strokeSize > 0)
				{
					strokeMeshes = new TextMesh[8];
					// Eight copies sit on a circle of radius strokeSize/25 at 45° steps. For
					// example, a stroke size of 5 offsets each copy by 0.2 units.
					float strokeDist = strokeSize / 25;

					float angleStep = 2 * Mathf.PI / strokeMeshes.Length;
					for(int i = 0; i < 8; i++)
					{
						// The first copy is cloned from the main text and each later one from the
						// previous copy. Every copy therefore has the same text, font and size
						// before its color and offset are changed.
						var outline = GameObject.Instantiate(i == 0 ? go : strokeMeshes[i - 1].gameObject);
						outline.name = "Outline";
						outline.transform.SetParent(go.transform);
						outline.transform.localPosition = new Vector3(Mathf.Cos(i * angleStep), Mathf.Sin(i * angleStep)) * strokeDist;
						strokeMeshes[i] = outline.GetComponent<TextMesh>();
						strokeMeshes[i].color = strokeColor;
						mr = outline.GetComponent<MeshRenderer>();
						mr.sortingOrder = 32766;
					}
				}

				var normalized = Vector2.zero;
				var leftDist = 1f;
				var rightDist = 1f;
				var topDist = 1f;
				if(node.scene.sceneCamera != null)
				{
					normalized = node.scene.sceneCamera.renderCamera.WorldToViewportPoint(position);
					// Viewport position is mapped to −1..1 from the centre and cubed, so the
					// push-back grows sharply near the edges. For example, x = 0.9 gives 0.8³ =
					// 0.512.
					normalized.x = Mathf.Pow(Mathf.Abs(normalized.x - 0.5f) * 2f, 3f) * Mathf.Sign(normalized.x - 0.5f);
					normalized.y = Mathf.Pow(Mathf.Abs(normalized.y - 0.5f) * 2f, 3f) * Mathf.Sign(normalized.y - 0.5f);
					leftDist = Mathf.Abs(Mathf.Clamp(normalized.x, -1f, 0f));
					rightDist = Mathf.Abs(Mathf.Clamp(normalized.x, 0f, 1f));
					topDist = Mathf.Abs(Mathf.Clamp(normalized.y, 0f, 1f));
				}
				// The random drift range shrinks toward the nearer edge, and normalized.x × 3 is
				// subtracted. At the right edge (x = 1), the range is −3.5..0, minus 3.
				pos.x += UnityEngine.Random.Range(-3.5f * rightDist, 3.5f * leftDist) - normalized.x * 3f;
				// The y offset is +2.25..+4.25 when topDist is below 0.25, and the same amount
				// negative otherwise. That includes the case with no scene camera, where topDist
				// stays 1.
				if(topDist < 0.25f)
				{
					pos.y += 5 + UnityEngine.Random.Range(-2.75f, -0.75f);
				}
				else
				{
					pos.y -= 5 + UnityEngine.Random.Range(-2.75f, -0.75f);
				}

				Tween.Scale(go, 0.75f, 0)
					.To(2f, 2f)
					.Tags(tweenSceneTag).Start();
				Tween.Move(go, 0.75f, 0).To(pos)
					.Tags(tweenSceneTag).Start();
				// After the 0.75 s scale and move, the text fades over 1.25 s. It is then removed
				// from tempGameObjects and destroyed.
				Tween.Delay(0.75f, delegate() {
					Tween.Value(1.25f, 0)
						.From(1f).To(0f)
						.OnUpdate(delegate(float f) {
							Color c = textColor;
							c.a = f;
							textMesh.color = c;
							if(strokeMeshes != null)
							{
								c = strokeColor;
								// Outlines fade twice as fast: at f = 0.5 they are already
								// transparent while the text is at half alpha.
								c.a = 1f - Mathf.Clamp01((1f - f) * 2f);
								for(int i = 0; i < strokeMeshes.Length; i++)
								{
									strokeMeshes[i].color = c;
								}
							}
						})
						.Target(go).Tags(tweenSceneTag)
						.OnComplete(delegate() {
							tempGameObjects.Remove(go);
							UnityEngine.Object.Destroy(go);
						})
						.Start();
					}).Target(go).Tags(tweenSceneTag).Start();
			}

			if(animate && !Tween.IsRunning(node, "tap-bounce-" + id))
			{
				var savedTweens = new List<Tween.TweenScale>();
				// Other scale tweens on the node are paused so the bounce works from a steady
				// scale, and resumed after it.
				Tween.Iterate(node, delegate(Tween.Base t) {
					if(t is Tween.TweenScale)
					{
						savedTweens.Add((Tween.TweenScale)t);
						t.Pause();
					}
				});
				var ls = node.transform.localScale;
				// The node scales to its saved scale times the scale setting and back over the
				// action's time. OnFinal restores the saved scale and resumes the paused tweens,
				// and OnComplete fires the Complete relations.
				Tween.Scale(node, time, 0)
					.To(ls.x * scale.x, ls.y * scale.y)
					.PingPong
					.OnFinal(delegate() {
						node.transform.localScale = ls;
						savedTweens.ForEach(t => t.Unpause());
						savedTweens.Clear();
					})
					.Tags("tap-bounce", "tap-bounce-" + id, tweenSceneTag)
					.OnComplete(delegate() {
						InvokeRelations("Complete");
					})
					.Start();

				// Bounce animation and "Start" relation are called simultaniously, but "Complete" is called after animation.
				InvokeRelations("Start");
			}
			else
			{
				// Without a bounce, Start and Complete fire together.
				InvokeRelations("Start");
				InvokeRelations("Complete");
			}
		}

		public override void Pause()
		{
			base.Pause();
			// Muting rather than stopping lets the sound continue on Unpause if its tag is still
			// on.
			if(audioIsPlaying && audioSource != null)
				audioSource.mute = true;
		}

		public override void Unpause()
		{
			base.Unpause();
			if(audioIsPlaying && audioSource != null && player.audioManager.Get(audioTag))
				audioSource.mute = false;
		}

		private void OnTagStateChange(string tag, bool value)
		{
			// A tag change affects only a sound that is still playing under this action's tag.
			if(audioIsPlaying && audioTag == tag && audioSource != null)
			{
				audioSource.mute = !value;
			}
		}
	}
}
