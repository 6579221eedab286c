/*
 * A MeshComponent subclass that adds nothing to its base.
 */
using UnityEngine;

namespace BookPlayer.Components {
	public class VideoComponent : MeshComponent {
		public VideoComponent() : base() {
		}
	}
}
