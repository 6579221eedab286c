/*
 * Inherits all behaviour from BaseAction without adding any members.
 */
#region

using BookPlayer.Components;
using BookPlayer.Extensions;
using UnityEngine;

#endregion

namespace BookPlayer.Actions
{
    public class VideoAction : BaseAction
    {
      
    }
}
