namespace Vuforia
{
    /// <summary>
    /// A MonoBehaviour that implements cylinder target tracking
    /// behaviour.
    /// </summary>
	public class CylinderTargetBehaviour : CylinderTargetAbstractBehaviour
    {
     
    }
}
