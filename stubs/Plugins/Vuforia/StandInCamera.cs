// Stand-in only (no such type in Vuforia): what the camera sees, told by the start's console
// (show / hide NAME). Find(name) makes the image target of that name report TRACKED to its event
// handlers, Lose(name) NOT_FOUND. A target can be found only while the object tracker runs and its
// data set is active.
using UnityEngine;

namespace Vuforia
{
    public static class StandInCamera
    {
        // True when a tracked target of that name exists and now reports TRACKED.
        public static bool Find(string targetName)
        {
            TrackableBehaviour tb = Target(targetName);
            if (tb == null || !TrackerManager.Instance.GetTracker<ObjectTracker>().IsActive) return false;
            tb.SetStatus(TrackableBehaviour.Status.TRACKED);
            return true;
        }

        public static bool Lose(string targetName)
        {
            TrackableBehaviour tb = Target(targetName);
            if (tb == null) return false;
            tb.SetStatus(TrackableBehaviour.Status.NOT_FOUND);
            return true;
        }

        static TrackableBehaviour Target(string name)
        {
            foreach (TrackableBehaviour tb in TrackerManager.Instance.GetStateManager().GetTrackableBehaviours())
                if (tb.TrackableName == name && tb.Trackable.dataSet.active && tb.enabled && tb.gameObject.activeInHierarchy)
                    return tb;
            return null;
        }
    }
}
