using System;
using UnityEngine;
using BookPlayer.Components;

namespace BookPlayer
{
	/// <summary>
	/// One object of a scene, with the components that show and drive it.
	/// </summary>
	public class Node : BaseBehaviour
	{
		public int id;
		public Node parent;
		public Node[] children;

		public MeshComponent meshComponent;
		public ButtonComponent buttonComponent;
		public KaraokeComponent karaokeComponent;
		public CameraComponent cameraComponent;

		public bool Visible
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public float Opacity
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public float DefaultOpacity
		{
			set { throw new NotImplementedException(); }
		}

		/// <summary>
		/// Local rotation as Euler angles in degrees.
		/// </summary>
		public Vector3 localRotation
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}
	}
}
