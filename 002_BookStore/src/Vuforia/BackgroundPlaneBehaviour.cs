namespace Vuforia
{
    /// <summary>
    /// A MonoBehaviour that renders the camera image
    /// </summary>
    public class BackgroundPlaneBehaviour : BackgroundPlaneAbstractBehaviour
    {
    }
}
