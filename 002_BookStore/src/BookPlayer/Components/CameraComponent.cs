namespace BookPlayer.Components
{
	/// <summary>
	/// Marks the node that carries a scene's camera: the scene camera follows the node's
	/// position, so timelines and actions can move it.
	/// </summary>
	public class CameraComponent : BaseComponent
	{
		void LateUpdate()
		{
			node.scene.sceneCamera.transform.position = transform.position;
		}
	}
}
