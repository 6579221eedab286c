/*
 * Base class for node components, holding the owning node and its data table, with empty
 * Initialize and Reset hooks for subclasses.
 */
#region

using System.Collections;
using UnityEngine;
using Hashtable = System.Collections.Hashtable;

#endregion

namespace BookPlayer.Components
{
    public class BaseComponent : MonoBehaviour
    {
        [HideInInspector]
        public Node node;

        [HideInInspector]
        public Hashtable data;

        public virtual void Initialize()
        {
        }

        public virtual void Reset()
        {
        }
    }
}
