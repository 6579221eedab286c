/*
 * Builds an invisible hit area: no renderer is created, and the mesh step only adds a 10×10 box
 * collider, disabled, as meshCollider.
 */
using UnityEngine;



namespace BookPlayer.Components
{
	public class TapZoneComponent : MeshComponent
	{		
		#region Constructor
		public TapZoneComponent()
		{}
	    #endregion
	    
	    protected override void CreateMesh()
	    {
	        BoxCollider collider = gameObject.AddComponent<BoxCollider>();
	        collider.size = new Vector3(10.0f, 10.0f, 0.001f);
			collider.enabled = false;
	        meshCollider = collider;
	    }
	
	    protected override void CreateRenderer() {
	    }
	}
}
