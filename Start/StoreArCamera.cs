using BookStore;
using UnityEngine;

namespace Start
{
	public static partial class StoreScene
	{
		/// <summary>
		/// The store's AR camera: "ArPartnersManager" with its button "BtnArCamera" (on the store
		/// canvas; it opens the camera mode, SwitchToEmptyPlayer), the partner overlay "ArCanvas"
		/// (hidden) and the partner's picture in it. The button's glow comes in AddUserViews.
		/// </summary>
		static partial void AddViews(Parts s)
		{
			var manager = Add<ArPartnersManager>("ArPartnersManager", s.canvas);
			manager.ARButton = Button("BtnArCamera", s.canvas, manager.SwitchToEmptyPlayer).gameObject;
			manager.arCanvas = Hidden(Node("ArCanvas", s.popups));
			manager.partners = new[] { Hidden(Node("Partner", manager.arCanvas.transform)) };
		}
	}
}
