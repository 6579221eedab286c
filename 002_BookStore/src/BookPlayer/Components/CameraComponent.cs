namespace BookPlayer.Components
{
	/// <summary>
	/// Marks the node that carries a scene's camera.
	/// </summary>
	public class CameraComponent : BaseComponent
	{
	}
}
