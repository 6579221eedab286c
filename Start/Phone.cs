using System;
using System.Collections.Generic;
using System.Linq;
using BookPlayer;
using BookPlayer.Misc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Start
{
	/// <summary>
	/// The phone the start stands in for: its touch screen, back key, camera and home button, driven
	/// by lines (Program reads them from the console; tests type them too):
	///   tap NAME|TEXT   taps the shown object called NAME, else the one whose label (Text) reads
	///                   TEXT; a book's node is tapped where a finger would, at its point on the
	///                   screen, and the tap goes to what the raycast finds there first
	///   back            presses the back key
	///   show NAME       the camera sees the image target NAME of the loaded AR data; hide NAME: no more
	///   pause, resume   the app goes to the background and comes back
	/// The start's --camera denied (Camera) takes the camera permission away.
	/// </summary>
	public static class Phone
	{
		/// <summary>
		/// Does one line; returns what it did, for the log.
		/// </summary>
		public static string Type(string line)
		{
			int space = line.IndexOf(' ');
			string command = space < 0 ? line : line.Substring(0, space), name = space < 0 ? "" : line.Substring(space + 1);
			switch (command)
			{
				case "tap":
					return line + (Tap(name) ? "" : ": nothing to tap");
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
			return line + ": lines are tap NAME|TEXT, back, show NAME, hide NAME, pause, resume";
		}

		/// <summary>
		/// The start's --camera: "denied" leaves the phone without the camera permission.
		/// </summary>
		public static void Camera(string permission)
		{
			AndroidPermissions.CameraDenied = permission == "denied";
		}

		static bool Tap(string name)
		{
			GameObject[] shown = Array.FindAll(EngineLoop.AllGameObjects(), g => g.activeInHierarchy);
			GameObject target = Array.Find(shown, g => g.name == name);
			if (target == null)
			{
				target = Array.Find(shown, g => g.GetComponent<Text>() != null && g.GetComponent<Text>().text == name);
			}
			if (target == null)
			{
				return false;
			}
			Node node = target.GetComponent<Node>();
			if (node == null)
			{
				return Press(target, null);
			}
			PhysicsRaycaster2D eye = shown.Select(g => g.GetComponent<PhysicsRaycaster2D>()).FirstOrDefault(r => r != null && r.isActiveAndEnabled && r.scene == node.scene);
			if (eye == null || EventSystem.current == null)
			{
				return false;
			}
			var data = new PointerEventData(EventSystem.current) { position = eye.eventCamera.WorldToScreenPoint(Middle(target)) };
			var hits = new List<RaycastResult>();
			EventSystem.current.RaycastAll(data, hits);
			if (hits.Count == 0)
			{
				return false;
			}
			data.pointerCurrentRaycast = hits[0];
			data.pressEventCamera = hits[0].module.eventCamera;
			return Press(hits[0].gameObject, data);
		}

		// A finger's tap: down, up, click.
		static bool Press(GameObject go, PointerEventData data)
		{
			PointerInput.Down(go, data);
			PointerInput.Up(go, data);
			return PointerInput.Click(go, data) != null;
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
	}
}
