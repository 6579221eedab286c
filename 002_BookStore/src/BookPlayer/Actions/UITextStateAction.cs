/*
 * Relays a target node's UITextComponent collapse, expand and animation-complete events as the
 * "Collapsed", "Expanded" and "Complete" relations. Start subscribes before running the base
 * start, and StopPlaying unsubscribes before running the base stop, so the handlers are attached
 * only between those calls.
 */
#region

using BookPlayer.Components;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace BookPlayer.Actions
{
    public class UITextStateAction : BaseAction
    {
        public override void Start()
        {
            if (targetNode != null)
            {
                // The target node is expected to carry a UITextComponent, and its events are
                // subscribed to directly.
                UITextComponent component = targetNode.GetComponent<UITextComponent>();
                component.onCollapse += OnCollapse;
                component.onExpand += OnExpand;
                component.onCompleteAnimation += OnComplete;
            }

            base.Start();
        }

        public override void StopPlaying()
        {
            if (targetNode != null)
            {
                // Removes the same handlers that Start added, so a Start/StopPlaying pair leaves
                // the component's events as they were.
                UITextComponent component = targetNode.GetComponent<UITextComponent>();
                component.onCollapse -= OnCollapse;
                component.onExpand -= OnExpand;
                component.onCompleteAnimation -= OnComplete;
            }

            base.StopPlaying();
        }

        private void OnCollapse()
        {
            InvokeRelations("Collapsed");
        }

        private void OnExpand()
        {
            InvokeRelations("Expanded");
        }

        private void OnComplete()
        {
            InvokeRelations("Complete");
        }
    }
}
