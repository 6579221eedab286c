namespace BookPlayer
{
	/// <summary>
	/// Something RenderOrderManager sorts: its virtual order, the order it was sorted by, and the
	/// sorting order given to its renderer.
	/// </summary>
	public interface IRenderOrder
	{
		int VirtualRenderOrder { get; }
		int SortingOrder { get; set; }
		int RendererSortingOrder { get; set; }
	}
}
