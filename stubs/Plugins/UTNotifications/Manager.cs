// Stand-in for the UTNotifications plugin (UTNotifications.Manager and its bundled SimpleJSON
// JSONNode). Local notifications only, held in memory: ScheduleNotification records their ids
// (Scheduled, stand-in only), CancelAllNotifications clears them, nothing is ever shown.
// Manager.Instance lives on a GameObject of its own, kept across scene loads.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UTNotifications
{
    public class Manager : MonoBehaviour
    {
        static Manager instance;

        public static Manager Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("UTNotificationsManager");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<Manager>();
                }
                return instance;
            }
        }

        // Stand-in only: the ids of the notifications scheduled and not cancelled, and the badge shown.
        public readonly HashSet<int> Scheduled = new HashSet<int>();
        public int Badge { get; private set; }

        bool initialized;

        public bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false)
        {
            initialized = true;
            return true;
        }

        public bool NotificationsEnabled()
        {
            return initialized;
        }

        // A notification with the id of a scheduled one replaces it.
        public void ScheduleNotification(DateTime triggerDateTime, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null, int badgeNumber = -1)
        {
            Scheduled.Add(id);
        }

        public void CancelAllNotifications()
        {
            Scheduled.Clear();
        }

        // Nothing is ever shown, so there is nothing to hide.
        public void HideAllNotifications()
        {
        }

        public void SetBadge(int bandgeNumber)
        {
            Badge = bandgeNumber;
        }
    }

    // SimpleJSON's node as the plugin bundles it: Parse (called by src/UTNotifications/JSON.cs) and reads.
    public class JSONNode
    {
        readonly System.Text.Json.Nodes.JsonNode node;

        JSONNode(System.Text.Json.Nodes.JsonNode node)
        {
            this.node = node;
        }

        public static JSONNode Parse(string aJSON)
        {
            return new JSONNode(System.Text.Json.Nodes.JsonNode.Parse(aJSON));
        }

        // A member of an object (null when missing) and a value's text, as SimpleJSON reads them.
        public JSONNode this[string aKey]
        {
            get { var child = node[aKey]; return child == null ? null : new JSONNode(child); }
        }

        public string Value
        {
            get { return node.ToString(); }
        }
    }
}
