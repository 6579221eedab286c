using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using BookPlayer;
using BookPlayer.Misc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Start
{
	/// <summary>
	/// The phone the start stands in for: its touch screen, keyboard, back key, camera and home
	/// button, driven by lines (Program reads them from the console; tests type them too):
	///   look            prints what the screen shows, one line an item, in the order it is drawn
	///                   (the window on top last): a book's shown scenes with the nodes that take a
	///                   tap there, then texts, buttons, toggles, sliders and input fields
	///   tap NAME|TEXT   taps the shown object called NAME, else the one whose label (Text) reads
	///                   TEXT, the one drawn on top where several do (a store window or popup covers
	///                   what is drawn under it); a book's node is tapped where a finger would, at
	///                   its point on the screen, and the tap goes to what the raycast finds there
	///                   first. The finger stays down a few frames
	///   drag FROM TO    a finger goes down at FROM, moves to TO over a few frames and lifts; each
	///                   is a shown object (its point, as tap finds it) or a screen point x,y
	///   set NAME VALUE  the shown input field NAME gets VALUE from the keyboard, or the shown
	///                   slider NAME is moved to VALUE
	///   back            presses the back key
	///   show NAME       the camera sees the image target NAME of the loaded AR data; hide NAME: no more
	///   pause, resume   the app goes to the background and comes back
	/// No touch lands while the EventSystem is off. The start's --camera denied (Camera) takes the
	/// camera permission away.
	/// </summary>
	public static class Phone
	{
		// Frames a tap holds the finger down (0.1 s, a short tap), and frames a drag moves over.
		const int TapFrames = 3, DragFrames = 4;
		const string NoTouch = ": the screen takes no touch now";

		static Finger s_Finger;

		/// <summary>
		/// A finger is on the screen: the line before is still being done.
		/// </summary>
		public static bool Touching
		{
			get { return s_Finger != null && s_Finger.steps.Count > 0; }
		}

		/// <summary>
		/// Does one line; returns what it did, for the log.
		/// </summary>
		public static string Type(string line)
		{
			int space = line.IndexOf(' ');
			string command = space < 0 ? line : line.Substring(0, space), name = space < 0 ? "" : line.Substring(space + 1);
			switch (command)
			{
				case "look":
					return Look();
				case "tap":
					return line + Tap(name);
				case "drag":
					return line + Drag(name);
				case "set":
					return line + Set(name);
				case "back":
					Input.PressKey(KeyCode.Escape);
					return line;
				case "show":
					return line + (Vuforia.StandInCamera.Find(name) ? "" : ": no such target");
				case "hide":
					return line + (Vuforia.StandInCamera.Lose(name) ? "" : ": no such target");
				case "pause":
				case "resume":
					EngineLoop.SendApplicationPause(command == "pause");
					return line;
			}
			return line + ": lines are look, tap NAME|TEXT, drag FROM TO, set NAME VALUE, back, show NAME, hide NAME, pause, resume";
		}

		/// <summary>
		/// The start's --camera: "denied" leaves the phone without the camera permission.
		/// </summary>
		public static void Camera(string permission)
		{
			AndroidPermissions.CameraDenied = permission == "denied";
		}

		static string Look()
		{
			var screen = new StringBuilder();
			List<GameObject> shown = Shown();
			// A book's shown scenes, the one drawn on top (its meshes' highest sorting order) last.
			foreach (PhysicsRaycaster2D eye in Eyes(shown).Where(r => r.scene != null && r.scene.gameObject.activeInHierarchy)
				.OrderBy(r => r.scene.GetComponentsInChildren<BookPlayer.Components.MeshComponent>().Select(m => m.GetSortingOrder()).DefaultIfEmpty(0).Max()))
			{
				if (eye.eventCamera == null || !eye.eventCamera.isActiveAndEnabled)
				{
					continue;
				}
				screen.AppendLine("scene " + eye.scene.data.Get<string>("name"));
				foreach (Node node in eye.scene.GetComponentsInChildren<Node>())
				{
					if (TakesTap(node.gameObject, shown))
					{
						screen.AppendLine("node " + node.name);
					}
				}
			}
			var labelled = new HashSet<Text>();
			foreach (GameObject go in shown)
			{
				Text text = go.GetComponent<Text>();
				if (go.GetComponent<Toggle>() != null)
					screen.AppendLine("toggle " + go.name + (go.GetComponent<Toggle>().isOn ? " on" : " off"));
				else if (go.GetComponent<Slider>() != null)
					screen.AppendLine("slider " + go.name + " " + go.GetComponent<Slider>().value.ToString("0.##", CultureInfo.InvariantCulture));
				else if (go.GetComponent<InputField>() != null)
					screen.AppendLine("field " + go.name + " \"" + go.GetComponent<InputField>().text + "\"");
				else if (go.GetComponent<Node>() == null && go.GetComponent<IEventSystemHandler>() != null)
				{
					Text label = go.GetComponentsInChildren<Text>().FirstOrDefault(t => t.text != "");
					labelled.UnionWith(go.GetComponentsInChildren<Text>());
					screen.AppendLine("button " + go.name + (label != null ? " \"" + label.text + "\"" : ""));
				}
				else if (text != null && text.text != "" && !labelled.Contains(text))
					screen.AppendLine("text \"" + text.text + "\"");
			}
			return screen.ToString().TrimEnd('\n');
		}

		static string Tap(string name)
		{
			List<GameObject> shown = Shown();
			GameObject target = Find(name, shown);
			if (target == null || Covered(target, shown) || (target.GetComponent<Node>() == null && Handler<IEventSystemHandler>(target) == null))
			{
				return ": nothing to tap";
			}
			if (EventSystem.current == null)
			{
				return NoTouch;
			}
			Vector2? point = ScreenPoint(target, shown);
			var data = new PointerEventData(EventSystem.current) { position = point ?? Vector2.zero };
			if (target.GetComponent<Node>() != null)
			{
				RaycastResult? hit = Raycast(point);
				if (hit == null || Handler<IEventSystemHandler>(hit.Value.gameObject) == null)
				{
					return ": nothing to tap";
				}
				target = Aim(data, hit.Value);
			}
			Finger finger = Down(data.position);
			PointerInput.Down(target, data);
			for (int i = 1; i < TapFrames; i++)
			{
				finger.steps.Enqueue(delegate { });
			}
			finger.steps.Enqueue(delegate
			{
				finger.Lift();
				PointerInput.Up(target, data);
				PointerInput.Click(target, data);
			});
			return "";
		}

		// A finger's drag as Unity's input module sends it: down where the raycast finds the point
		// (or on the named object), begin drag and drag on what takes the drag (a press elsewhere
		// lifts then, else when the finger does), up, a click when it lifts over what it pressed,
		// end drag.
		static string Drag(string line)
		{
			List<GameObject> shown = Shown();
			for (int space = line.IndexOf(' '); space > 0; space = line.IndexOf(' ', space + 1))
			{
				GameObject fromObject = Find(line.Substring(0, space), shown), toObject = Find(line.Substring(space + 1), shown);
				Vector2? from = Point(line.Substring(0, space), fromObject, shown), to = Point(line.Substring(space + 1), toObject, shown);
				if (from == null || to == null)
				{
					continue;
				}
				if (fromObject != null && Covered(fromObject, shown))
				{
					return ": FROM is covered";
				}
				if (EventSystem.current == null)
				{
					return NoTouch;
				}
				var data = new PointerEventData(EventSystem.current) { position = from.Value };
				GameObject target = fromObject != null && fromObject.GetComponent<Node>() == null ? fromObject : null;
				RaycastResult? hit = target == null ? Raycast(from) : null;
				if (hit != null)
				{
					target = Aim(data, hit.Value);
				}
				Finger finger = Down(from.Value);
				GameObject press = PointerInput.Down(target, data) ?? Handler<IPointerClickHandler>(target), dragged = null;
				finger.steps.Enqueue(delegate { });
				for (int i = 1; i <= DragFrames; i++)
				{
					Vector2 point = from.Value + (to.Value - from.Value) * ((float)i / DragFrames);
					bool first = i == 1;
					finger.steps.Enqueue(delegate
					{
						Move(data, point);
						if (first)
						{
							dragged = PointerInput.BeginDrag(target, data);
							if (dragged != null && press != dragged)
							{
								PointerInput.Up(press, data);
								press = null;
							}
						}
						PointerInput.Drag(dragged, data);
					});
				}
				finger.steps.Enqueue(delegate
				{
					finger.Lift();
					if (press != null)
					{
						PointerInput.Up(press, data);
						if (Handler<IPointerClickHandler>(data.pointerCurrentRaycast.gameObject ?? (toObject != null && toObject.GetComponent<Node>() == null ? toObject : null)) == press)
						{
							PointerInput.Click(press, data);
						}
					}
					PointerInput.EndDrag(dragged, data);
				});
				return "";
			}
			return ": nothing at FROM or TO";
		}

		static string Set(string line)
		{
			int space = line.IndexOf(' ');
			string name = space < 0 ? line : line.Substring(0, space), value = space < 0 ? "" : line.Substring(space + 1);
			List<GameObject> shown = Shown();
			GameObject target = shown.LastOrDefault(g => g.name == name && (g.GetComponent<InputField>() != null || g.GetComponent<Slider>() != null));
			float number;
			if (target == null || Covered(target, shown) || !target.GetComponent<Selectable>().IsInteractable())
			{
				return ": nothing to set";
			}
			if (EventSystem.current == null)
			{
				return NoTouch;
			}
			InputField field = target.GetComponent<InputField>();
			if (field != null)
			{
				field.text = value;
				field.onEndEdit.Invoke(value);
				return "";
			}
			if (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
			{
				return ": a slider takes a number";
			}
			target.GetComponent<Slider>().value = number;
			return "";
		}

		// The shown objects in the order the screen draws them, the last on top: canvases by their
		// sorting order, then the objects without a parent in the order they were made, each one's
		// children after it, later siblings over earlier ones.
		static List<GameObject> Shown()
		{
			var shown = new List<GameObject>();
			foreach (GameObject root in EngineLoop.AllGameObjects().Where(g => g.transform.parent == null && g.activeInHierarchy).OrderBy(g => g.GetComponent<Canvas>() != null ? g.GetComponent<Canvas>().sortingOrder : 0))
			{
				AddShown(root.transform, shown);
			}
			return shown;
		}

		static void AddShown(Transform t, List<GameObject> shown)
		{
			shown.Add(t.gameObject);
			for (int i = 0; i < t.childCount; i++)
			{
				if (t.GetChild(i).gameObject.activeSelf)
				{
					AddShown(t.GetChild(i), shown);
				}
			}
		}

		// The shown object called name, else the one whose label reads name; the one on top, a
		// book's node that takes a tap at its point before one that does not.
		static GameObject Find(string name, List<GameObject> shown)
		{
			List<GameObject> found = shown.Where(g => g.name == name).ToList();
			if (found.Count == 0)
			{
				found = shown.Where(g => g.GetComponent<Text>() != null && g.GetComponent<Text>().text == name).ToList();
			}
			return found.LastOrDefault(g => g.GetComponent<Node>() == null || TakesTap(g, shown)) ?? found.LastOrDefault();
		}

		// The raycast at the node's point finds the node first.
		static bool TakesTap(GameObject node, List<GameObject> shown)
		{
			RaycastResult? hit = Raycast(ScreenPoint(node, shown));
			return hit != null && hit.Value.gameObject == node;
		}

		// A shown store window or popup drawn over the object covers it with its fade screen (a
		// book's nodes are drawn under every window).
		static bool Covered(GameObject go, List<GameObject> shown)
		{
			foreach (GameObject window in shown.Skip(shown.IndexOf(go) + 1).Where(g => g.GetComponent<global::BookStore.EVMETOR.WindowBase>() != null || g.GetComponent<global::BookStore.BasePopupM4>() != null))
			{
				Transform t = go.transform;
				while (t != null && t != window.transform)
				{
					t = t.parent;
				}
				if (t == null)
				{
					return true;
				}
			}
			return false;
		}

		// A drag's end: a shown object's point, else a screen point "x,y".
		static Vector2? Point(string name, GameObject go, List<GameObject> shown)
		{
			if (go != null)
			{
				return ScreenPoint(go, shown);
			}
			string[] xy = name.Split(',');
			float x, y;
			if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
			{
				return new Vector2(x, y);
			}
			return null;
		}

		// Where the object is on the screen: a book's node where its scene's camera shows the middle
		// of its mesh (none while its scene has no raycaster on), a screen object at its position.
		static Vector2? ScreenPoint(GameObject go, List<GameObject> shown)
		{
			Node node = go.GetComponent<Node>();
			if (node == null)
			{
				return go.transform.position;
			}
			PhysicsRaycaster2D eye = Eyes(shown).FirstOrDefault(r => r.scene == node.scene);
			if (eye == null)
			{
				return null;
			}
			return eye.eventCamera.WorldToScreenPoint(Middle(go));
		}

		// The shown raycasters that are on, each a book scene's camera.
		static IEnumerable<PhysicsRaycaster2D> Eyes(List<GameObject> shown)
		{
			return shown.Select(g => g.GetComponent<PhysicsRaycaster2D>()).Where(r => r != null && r.isActiveAndEnabled);
		}

		// What the raycast finds first at the point, if anything.
		static RaycastResult? Raycast(Vector2? point)
		{
			if (point == null || EventSystem.current == null)
			{
				return null;
			}
			var hits = new List<RaycastResult>();
			EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = point.Value }, hits);
			return hits.Count > 0 ? hits[0] : (RaycastResult?)null;
		}

		static GameObject Aim(PointerEventData data, RaycastResult hit)
		{
			data.pointerCurrentRaycast = hit;
			data.pressEventCamera = hit.module.eventCamera;
			return hit.gameObject;
		}

		static void Move(PointerEventData data, Vector2 point)
		{
			data.position = point;
			Input.SetMousePosition(point);
			RaycastResult? hit = Raycast(point);
			data.pointerCurrentRaycast = hit ?? new RaycastResult();
		}

		// The first object from go up its parents that has an active handler of that kind.
		static GameObject Handler<T>(GameObject go) where T : class
		{
			for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
			{
				if (t.gameObject.GetComponents<T>().Any(h => !(h is Behaviour) || ((Behaviour)(object)h).isActiveAndEnabled))
				{
					return t.gameObject;
				}
			}
			return null;
		}

		// Puts the finger down at the point: Input's mouse follows it.
		static Finger Down(Vector2 point)
		{
			if (s_Finger == null)
			{
				s_Finger = new GameObject("Finger").AddComponent<Finger>();
				UnityEngine.Object.DontDestroyOnLoad(s_Finger.gameObject);
			}
			Input.SetMousePosition(point);
			Input.SetMouseButton(0, true);
			return s_Finger;
		}

		// The middle of the object's mesh in the world, or its position when it has none.
		static Vector3 Middle(GameObject go)
		{
			MeshFilter filter = go.GetComponent<MeshFilter>();
			Vector3[] vertices = filter != null && filter.sharedMesh != null ? filter.sharedMesh.vertices : new Vector3[0];
			if (vertices.Length == 0)
			{
				return go.transform.position;
			}
			Vector3 sum = Vector3.zero;
			foreach (Vector3 v in vertices)
			{
				sum += v;
			}
			return go.transform.TransformPoint(sum / vertices.Length);
		}

		/// <summary>
		/// The finger on the screen: does a gesture's steps, one each frame.
		/// </summary>
		class Finger : MonoBehaviour
		{
			internal readonly Queue<Action> steps = new Queue<Action>();

			void Update()
			{
				if (steps.Count > 0)
				{
					steps.Dequeue()();
				}
			}

			internal void Lift()
			{
				Input.SetMouseButton(0, false);
			}
		}
	}
}
