namespace BookPlayer
{
	/// <summary>
	/// Something PhysicsRaycaster2D can hit: its scene, its sorting order and whether it shows.
	/// </summary>
	public interface IPhysicsRaycastable
	{
		Scene GetScene();
		int GetSortingOrder();
		bool VisibleInHierarchy { get; }
	}
}
