using UnityEngine;

namespace Vuforia
{
    /// <summary>
    /// A MonoBehaviour that applies a mask to hide the area outside the screen
    /// image so that objects do not render on top of it.
    /// </summary>
    public class HideExcessAreaBehaviour : HideExcessAreaAbstractBehaviour
    {

    }
}
