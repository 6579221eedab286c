/*
 * Places a node relative to a screen side by shifting it from its stored position. The shift
 * depends on the screen's aspect ratio and orientation and is scaled by the configured zoom. The
 * node is repositioned on Reset using the scene camera's orientation. While the component is
 * enabled, it also follows orientation changes from the player's screen orientation manager. All
 * of this applies only when the scene has a camera.
 */
#region

using System.Collections;
using UnityEngine;
using Hashtable = System.Collections.Hashtable;

#endregion

namespace BookPlayer.Components
{
    public class AnchorComponent : BaseComponent
    {
        public override void Reset()
        {
            base.Reset();

            if (node.scene.sceneCamera != null)
            {
                UpdatePosition(node.scene.sceneCamera.screenOrientation);
            }
        }

        private void OnEnable()
        {
            if (node.scene.sceneCamera != null)
            {
                node.player.screenOrientationManager.onOrientationChange += UpdatePosition;
                UpdatePosition(node.player.screenOrientationManager.Orientation);
            }
        }

        private void OnDisable()
        {
            if (node.scene.sceneCamera != null)
            {
                node.player.screenOrientationManager.onOrientationChange -= UpdatePosition;
            }
        }

        private void UpdatePosition(ScreenOrientationManager.ScreenOrientation orientation)
        {
            if (data == null)
                return;

            string side = data.Get<string>("side");
            float zoom = data.GetFloat("zoom");

            // Both a side and a non-zero zoom are required; otherwise the node's position is left
            // untouched.
            if (side != null && zoom != 0)
            {
                Vector3 wPosition = Vector3.zero;

                if (orientation == ScreenOrientationManager.ScreenOrientation.Landscape)
                {
                    float maxSize = Mathf.Max(Screen.width, Screen.height);
                    float minSize = Mathf.Min(Screen.width, Screen.height);
                    // On a 16:9 screen the ratio term is 1, so the offset is 0. On a 4:3 screen,
                    // 1.333 / 1.778 = 0.75, so the offset is 26 * 0.25 = 6.5, scaled by the
                    // parent's x scale.
                    float centralOffset = 26.0f * (1 - maxSize / minSize / (16.0f / 9.0f));

                    wPosition.x += centralOffset * transform.parent.lossyScale.x;
                } else
                {
                    float maxSize = Mathf.Max(Screen.width, Screen.height);
                    float minSize = Mathf.Min(Screen.width, Screen.height);
                    // Portrait applies the offset to y with the opposite sign, and leaves x at
                    // zero.
                    float centralOffset = -26.0f * (1 - maxSize / minSize / (16.0f / 9.0f));

                    wPosition.y += centralOffset * transform.parent.lossyScale.x;
                }

                // "right" mirrors x and "bottom" mirrors y. Because only one axis carries an
                // offset, a side on the other axis gets no shift: for example, "top" in landscape.
                // An unlisted side keeps the offset unchanged.
                switch (side)
                {
                    case "left":
                        wPosition.y = 0;
                        break;
                    case "right":
                        wPosition.y = 0;
                        wPosition.x = -wPosition.x;
                        break;
                    case "top":
                        wPosition.x = 0;
                        break;
                    case "bottom":
                        wPosition.x = 0;
                        wPosition.y = -wPosition.y;
                        break;
                }

                // Restores the stored local position first, so repeated calls do not accumulate
                // offsets.
                node.transform.localPosition = node.data.Get<Vector3>("position", Vector3.zero);
                // The offset is added in world space and multiplied by zoom.
                node.transform.position += wPosition * zoom;
            }
        }
    }
}
