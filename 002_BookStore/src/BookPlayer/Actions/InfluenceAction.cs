using UnityEngine;

namespace BookPlayer.Actions
{
	/// <summary>
	/// Makes its target node a dial turned by dragging (through InfluenceRotator), which fires
	/// "Start" when pressed and "Stop" when the spin settles. progress is the dial's turn, 0..1.
	/// </summary>
	public class InfluenceAction : BaseAction
	{
		public float progress;
		InfluenceRotator rotator;

		public override void Start()
		{
			StopPlaying();
			base.Start();
			if (targetNode == null)
				return;
			rotator = targetNode.gameObject.AddComponent<InfluenceRotator>();
			rotator.node = targetNode;
			rotator.action = this;
			rotator.friction = data.GetFloat("friction", 0.95f);
			rotator.maxVelocity = data.GetFloat("max_velocity", 1f);
			rotator.minVelocity = data.GetFloat("min_velocity", 0f);
			rotator.sleepVelocity = data.GetFloat("sleep_velocity", 0f);
			rotator.minForStop = data.GetFloat("min_for_stop", 0.001f);
			if (targetNode.meshComponent != null)
				targetNode.meshComponent.ColliderReferenceCount++;
		}

		public override void StopPlaying()
		{
			base.StopPlaying();
			if (rotator != null)
			{
				if (targetNode.meshComponent != null)
					targetNode.meshComponent.ColliderReferenceCount--;
				Object.Destroy(rotator);
				rotator = null;
			}
		}

		public void UpdateSpinProgress(float progress)
		{
			this.progress = progress;
		}
	}
}
