/*
 * Plays a looping loading animation built from timeline data in Resources. Awake creates one
 * mesh-drawing UI child per timeline. Play fades the overlay in and then loops one segment of the
 * frames, reshaping and reordering the children on every frame. The animations array gives frame
 * counts of consecutive segments, and Play picks one by index or moves on to the next. Stop fades
 * out, restores input and unloads the texture, which Play loads again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SWF : MonoBehaviour
{
	public static SWF instance;

	public CanvasGroup canvasGroup;

	[SerializeField]
	Transform swfParent;
	/// <summary>
	/// Frame counts per segment, laid end to end along the timeline.
	/// </summary>
	public int[] animations;
	
	private BookPlayer.Components.TimelineComponent.SwfData swfData;
	private Texture texture;

	private EventSystem eventSystem;

	private int animationIndex;

	private int startFrame;
	private int endFrame;

	private Dictionary<string, Character> characters = new Dictionary<string, Character>();
	private List<Character> charactersOrder = new List<Character>();
	
	[ContextMenu("Play")]
	public void TestPlay()
	{
		Play ();
	}

	public void Play(int index = -1, bool disableEventSystem = true)
	{
		// Input is blocked while the overlay plays; the EventSystem is remembered so Stop can turn
		// it back on.
		if (disableEventSystem) 
		{
			if (eventSystem == null)
				eventSystem = EventSystem.current;

			if (eventSystem != null && eventSystem.enabled)
				eventSystem.enabled = false;
		}
		canvasGroup.alpha = 0;
		gameObject.SetActive (true);

		startFrame = 0;
		// With animations {30, 45, 20}, index 2 gives start 75 and end 95. Index -1 moves on from
		// the previous segment and wraps past the last.
		animationIndex = (index < 0 ? animationIndex + 1 : index) % animations.Length;

		for (int a = 0; a < animationIndex; ++a) 
			startFrame += animations [a];

		endFrame = startFrame + animations [animationIndex];

		if (texture == null)
			texture = Resources.Load<Texture2D> ("LoadingSWF/0");

		// Reassigned on every call because Stop unloads the texture.
		foreach (KeyValuePair<string, Character> entry in characters)
			entry.Value.texture = texture;

		swfParent.gameObject.SetActive (false);
		Tween.Stop (canvasGroup);
		Tween.Value (0.5f, 0)
			.OnUpdate ((float f) => canvasGroup.alpha = f)
			.Target (canvasGroup)
			.OnComplete (() => {
			Tween.Stop (this);
			swfParent.gameObject.SetActive (true);
			SetFrame (startFrame);

			// After the fade-in, frames loop from startFrame to endFrame - 1. The tween targets
			// this object so that Stop and a later Play can end it.
			Tween.Value ((endFrame - startFrame) / swfData.frameRate, 0).From (startFrame).To (endFrame - 1)
				.OnUpdate ((float frame) => {
					SetFrame (Mathf.RoundToInt (frame));
				})
				.Loop.Target (this).Start ();
		})
			.Start ();
	}

	[ContextMenu("Stop")]
	public void Stop()
	{
		if (eventSystem != null)
			eventSystem.enabled = true;
		eventSystem = null;

		swfParent.gameObject.SetActive (false);
		Tween.Stop (this);
		if (texture != null)
			Resources.UnloadAsset (texture);
		texture = null;

		Tween.Stop (canvasGroup);
		Tween.Value (1f, 0)
			.OnUpdate ((float f) => canvasGroup.alpha = 1f - f)
			.Target (canvasGroup)
			.OnComplete (() => {
			Tween.Stop (this);
			gameObject.SetActive(false);
		})
			.Start ();
	}

	void Awake ()
	{
		instance = this;

		TextAsset atlas = Resources.Load<TextAsset> ("LoadingSWF/atlas.bor");
		ArrayList atlasItems = (ArrayList)BOR.Decode (atlas.bytes);
		Resources.UnloadAsset (atlas);
		atlas = null;

		Dictionary<int, MeshData> meshes = new Dictionary<int, MeshData> ();
		foreach (Hashtable item in atlasItems) {
			int name = item.Get<int>("name");
			Vector3[] vertices = item.Get<Vector3[]>("vertices");
			Vector2[] uv = item.Get<Vector2[]>("uv");
			int[] indices = item.Get<int[]>("indices");

			meshes[name] = new MeshData() {
				vertices = vertices,
				uv = uv,
				indices = indices
			};
		}

		TextAsset data = Resources.Load<TextAsset> ("LoadingSWF/data.bor");

		swfData = new BookPlayer.Components.TimelineComponent.SwfData (((Hashtable)BOR.Decode (data.bytes)));
		Resources.UnloadAsset (data);
		data = null;

		foreach (var timeline in swfData.timelines) {
			int index;
			// The mesh key is the number before the first underscore: "12_3" uses mesh 12 and "7"
			// uses mesh 7. A non-numeric prefix throws, and a timeline without a mesh gets no
			// child.
			int splitIndex = timeline.name.IndexOf ("_");

			if (splitIndex > 0) {
				index = int.Parse (timeline.name.Substring (0, splitIndex));
			} else {
				index = int.Parse (timeline.name);
			}
			if (!meshes.ContainsKey (index))
				continue;

			MeshData mesh = meshes [index];
			// Copied because SetSWFProperties rewrites these vertices every frame, while meshData
			// keeps the source shape.
			Vector3[] vertices = new Vector3[mesh.vertices.Length];
			System.Array.Copy (mesh.vertices, vertices, mesh.vertices.Length);

			GameObject go = new GameObject (timeline.name);
			go.transform.SetParent (swfParent);
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			go.transform.localEulerAngles = Vector3.zero;

			Character c = go.AddComponent<Character> ();
			c.vertices = vertices;
			c.meshData = mesh;
			// Fully transparent until the first frame sets a colour.
			c.color = new Color (0, 0, 0, 0);

			characters [timeline.name] = c;
		}
	}

	private void SetFrame (int frame)
	{
		// Frame -1 is allowed, and setting the current frame again does nothing.
		frame = Mathf.Clamp (frame, -1, swfData.framesCount - 1);
		if (swfData != null && swfData.currentFrame != frame) {
			swfData.currentFrame = frame;
			charactersOrder.Clear ();

			foreach (var timeline in swfData.timelines) {
				if (!characters.ContainsKey (timeline.name))
					continue;
				Character c = characters [timeline.name];
				BookPlayer.Components.TimelineComponent.SwfData.Frame swfFrame = timeline.frames [frame];

				// A null entry means the character is absent from this frame, so it is disabled.
				c.enabled = (swfFrame != null);
				if (swfFrame == null)
					continue;

				c.depthOrder = swfFrame.depth - swfData.minDepth;
				// Translation uses the same scale of 50 as the pivot.
				c.transform.localPosition = new Vector3 (swfFrame.translateX, swfFrame.translateY) * 50;
				SetSWFProperties (c, timeline.character.pivotX * 50, timeline.character.pivotY * 50, swfFrame.rotate0, swfFrame.rotate1, swfFrame.scaleX, swfFrame.scaleY, swfFrame.color);

				c.SetAllDirty ();
				charactersOrder.Add (c);
			}

			// Sorting by depth and then setting sibling indices puts deeper characters later, so
			// UI drawing order places them on top.
			charactersOrder.Sort ((Character l, Character r) => {
				return l.depthOrder.CompareTo(r.depthOrder);
			});
			int index = 0;
			charactersOrder.ForEach (c => {
				c.transform.SetSiblingIndex (index++);
			});
		}
	}

	private void SetSWFProperties (Character c, float pivotX, float pivotY, float rotate0, float rotate1, float scaleX, float scaleY, Color32 color)
	{
		Vector3[] v = c.vertices;
		Vector3[] s = c.meshData.vertices;
		for (int i = 0; i < v.Length; i++) {
			// Source vertices are doubled, flipped in y, shifted by the pivot, then passed through
			// the scale and rotate terms. With scale 1, rotate 0 and a zero pivot, (1, 1) ends as
			// (2, -2).
			var swfVertice = s [i] * 2;
			swfVertice.y = -swfVertice.y;

			var vertice = swfVertice + new Vector3 (pivotX, -pivotY);

			var x = vertice.x * scaleX - vertice.y * rotate1;
			var y = vertice.x * rotate0 - vertice.y * scaleY;

			v [i] = new Vector3 (x, -y);
		}

		c.vertices = v;
		c.color = color;
	}

	private class MeshData
	{
		public Vector3[] vertices;
		public Vector2[] uv;
		public int[] indices;
	}

	private class Character : Graphic
	{
		public MeshData meshData;
		public Texture texture;
		public int depthOrder;

		public Vector3[] vertices;

		public override Texture mainTexture {
			get {
				return texture;
			}
		}
		protected override void OnPopulateMesh (VertexHelper toFill)
		{
			toFill.Clear ();
			var uv = meshData.uv;
			for (int i = 0; i < vertices.Length; i++) {
				toFill.AddVert(vertices[i], Color.white, uv[i]);
			}
			var indices = meshData.indices;
			// Indices are read in triples, one triangle each, and uv needs one entry per vertex.
			for (int i = 0; i < indices.Length; i += 3)
				toFill.AddTriangle(indices[i], indices[i + 1], indices[i + 2]);
		}
	}
}
