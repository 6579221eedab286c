/*
 * Invisible UI graphic that catches pointer presses and rotates a target transform around Y while
 * the pointer is dragged. Each frame the actual rotation eases toward a goal rotation.
 * OnPointerDown records the press point and rotation, Update maps horizontal viewport movement to
 * a goal angle, and OnPointerUp ends the drag. Tutorial plays a hand animation that swings the
 * model +60°, then −60°, then back to the start. It writes each tween value into both rotation
 * fields, so Update's easing stays idle.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LaceTutorial
{
    public class ThreeDViewer : Graphic, IPointerDownHandler, IPointerUpHandler
    {
        public Camera cam;
        public Transform target;
        public Image hand;
        public float rotationSpeed = 1.0f;

        private bool rotate = false;
        private Vector2 position;
        private Vector3 rotation;
        private Vector3 targetRotation;
        private Vector3 pressRotation;

        public void Tutorial()
        {
            // The demo is skipped while the user is dragging.
            if (rotate)
                return;

            float startRotation = rotation.y;

            hand.gameObject.SetActive(true);

            Tween.Value(0.25f, 0.0f).OnUpdate((f) =>
            {
                hand.color = new Color(1.0f, 1.0f, 1.0f, f);

            }).Target(hand).Start();

            Tween.Move(hand, 1.0f, 0.0f).ToX(-600.0f).Start();

            // Each value is copied into both rotation and targetRotation, so Update sees no gap to
            // close while the demo drives the model.
            Tween.Rotate(target, 1.0f, 0.0f).FromY(startRotation).ToY(startRotation + 60.0f).OnUpdate((v) =>
            {
                targetRotation = rotation = v;

            }).OnComplete(() =>
            {
                Tween.Move(hand, 1.0f, 0.0f).ToX(600.0f).Start();

                Tween.Rotate(target, 1.0f, 0.0f).FromY(startRotation + 60.0f).ToY(startRotation - 60.0f).OnUpdate((v) =>
                {
                    targetRotation = rotation = v;

                }).OnComplete(() =>
                {
                    Tween.Move(hand, 1.0f, 0.0f).ToX(0.0f).OnComplete(() =>
                    {
                        Tween.Value(0.25f, 0.0f).From(1.0f).To(0.0f).OnUpdate((f) =>
                        {
                            hand.color = new Color(1.0f, 1.0f, 1.0f, f);

                        }).OnComplete(() =>
                        {
                            hand.gameObject.SetActive(false);

                        }).Target(hand).Start();

                    }).Start();

                    Tween.Rotate(target, 1.0f, 0.0f).FromY(startRotation - 60.0f).ToY(startRotation).OnUpdate((v) =>
                    {
                        targetRotation = rotation = v;

                    }).Start();

                }).Start();

            }).Start();
        }

        protected override void Start()
        {
            // Seeds both the eased and the goal rotation from the model's starting angles.
            rotation = targetRotation = target.localEulerAngles;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!rotate)
            {
                // A press during the demo fades the hand out from its current alpha and then hides
                // it.
                if (hand.gameObject.activeSelf)
                {
                    Tween.Stop(hand);

                    Tween.Value(0.25f, 0.0f).From(hand.color.a).To(0.0f).OnUpdate((f) =>
                    {
                        hand.color = new Color(1.0f, 1.0f, 1.0f, f);

                    }).OnComplete(() =>
                    {
                        hand.gameObject.SetActive(false);

                    }).Target(hand).Start();
                }

                // Stops the demo's rotation tweens so they stop overwriting the drag.
                Tween.Stop(target);

                rotate = true;
                pressRotation = rotation;
                targetRotation = rotation;
                // The drag is measured from Input.mousePosition in viewport units (0–1), not from
                // eventData.
                position = cam.ScreenToViewportPoint(Input.mousePosition);
            }           
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (rotate)
                rotate = false;
        }

        /// <summary>
        /// Clearing the mesh makes this Graphic draw nothing while it still catches the pointer
        /// events handled above.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }

        private void Update()
        {
            if (rotate)
            {
                Vector3 current = cam.ScreenToViewportPoint(Input.mousePosition);
                // Dragging right turns the model by negative Y. For example, moving from x 0.5 to
                // 0.75 at speed 1 gives 0.25 × 180 × 1.34 ≈ 60.3° subtracted from the press angle.
                // X and Z of the goal are set to 0.
                targetRotation = new Vector3(0.0f, pressRotation.y - ((current.x - position.x) * 180.0f * 1.34f * rotationSpeed), 0.0f);
            }

            if (rotation != targetRotation)
            {
                // Each frame moves deltaTime × 10 of the remaining gap, clamped to 1; at 60 fps
                // that is about one sixth. LerpAngle takes the shorter way across the 360° wrap.
                rotation.x = Mathf.LerpAngle(rotation.x, targetRotation.x, Mathf.Clamp01(Time.deltaTime * 10.0f));
                rotation.y = Mathf.LerpAngle(rotation.y, targetRotation.y, Mathf.Clamp01(Time.deltaTime * 10.0f));

                // Snaps to the goal once the squared difference drops below 0.01, so the
                // inequality above ends and writes stop.
                if ((rotation - targetRotation).sqrMagnitude < 0.01f)
                    rotation = targetRotation;

                target.localEulerAngles = rotation;
            }
        }
    }
}
