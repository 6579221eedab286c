/*
 * Completes immediately after the base start and does no work of its own.
 */
using BookPlayer.Components;
using UnityEngine;

#region

#endregion

namespace BookPlayer.Actions
{
    public class TunnelAction : BaseAction
    {
        public override void Start()
        {
            base.Start();

            Complete();
        }

    }
}
