namespace Vuforia
{
    /// <summary>
    /// A MonoBehaviour that implements the Image Target concept.
    /// 
    /// An Image Target is a target that you can detect and track.
    /// These come from Image Target Source assets that you import into Unity3D.
    /// They can be both loaded at runtime through an XML configuration, or
    /// during design time via the Inspector.
    ///</summary>
    public class ImageTargetBehaviour : ImageTargetAbstractBehaviour
    {
    }
}
