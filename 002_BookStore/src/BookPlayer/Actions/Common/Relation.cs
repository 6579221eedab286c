namespace BookPlayer.Actions.Common
{
	/// <summary>
	/// A link from an action's exit point to another action's in point.
	/// </summary>
	public class Relation
	{
		public string exitPoint;
		public int actionId;
		public string inPoint;
	}
}
