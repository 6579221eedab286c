// Stand-in for the Vuforia AR SDK (namespace Vuforia, the 6.x/7.x Unity API the player calls):
// the base behaviours the project's src/Vuforia wrappers derive from, trackables with their event
// handlers, the object tracker with data sets, the state manager and the camera device.
// The camera looks at a blank sheet of paper: a white 640x480 picture. InitVuforia starts it;
// while it runs, each started callback is called once at the next frame (again after a restart)
// and the trackables-updated callbacks every frame; RGB888 and RGBA8888 frames can be asked for
// (GetCameraImage gives the picture in an enabled format). When the app goes to the background
// (EngineLoop.SendApplicationPause) the pause callbacks hear it and the camera gives no frames
// until the app comes back. DataSet.Load reads the data set's XML (<ImageTarget name=".."
// size="w h"/>) and makes one image target behaviour per target, on a GameObject named
// "New Game Object" as Vuforia does. A target is found or lost only when the start's console shows
// or hides it, through the stand-in-only StandInCamera.Find / Lose (see StandInCamera.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

namespace Vuforia
{
    public abstract class BackgroundPlaneAbstractBehaviour : MonoBehaviour { }

    public abstract class CloudRecoAbstractBehaviour : MonoBehaviour { }

    public abstract class HideExcessAreaAbstractBehaviour : MonoBehaviour { }

    public interface ITrackableEventHandler
    {
        void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
    }

    // One target of a loaded data set.
    public class Trackable
    {
        internal Trackable(string name, DataSet dataSet)
        {
            this.name = name;
            this.dataSet = dataSet;
        }

        internal readonly DataSet dataSet;
        internal readonly string name;
        internal TrackableBehaviour behaviour;
    }

    public abstract class TrackableBehaviour : MonoBehaviour
    {
        public enum Status { NOT_FOUND, DETECTED, TRACKED, EXTENDED_TRACKED }

        readonly List<ITrackableEventHandler> handlers = new List<ITrackableEventHandler>();
        Status status = Status.NOT_FOUND;

        public string TrackableName { get { return Trackable.name; } }
        public Trackable Trackable { get; internal set; }

        public void RegisterTrackableEventHandler(ITrackableEventHandler trackableEventHandler)
        {
            handlers.Add(trackableEventHandler);
        }

        internal void SetStatus(Status newStatus)
        {
            Status previous = status;
            if (previous == newStatus) return;
            status = newStatus;
            foreach (ITrackableEventHandler h in handlers.ToArray()) h.OnTrackableStateChanged(previous, newStatus);
        }
    }

    public abstract class ImageTargetAbstractBehaviour : TrackableBehaviour
    {
        internal Vector2 size;

        public Vector2 GetSize()
        {
            return size;
        }
    }

    public abstract class CylinderTargetAbstractBehaviour : TrackableBehaviour { }

    public class VuforiaUnity
    {
        public enum StorageType { STORAGE_APP, STORAGE_APPRESOURCE, STORAGE_ABSOLUTE }
    }

    public class VuforiaRuntime
    {
        public static readonly VuforiaRuntime Instance = new VuforiaRuntime();

        public void InitVuforia() { CameraDevice.Instance.Start(); }
    }

    public class VuforiaARController
    {
        public static readonly VuforiaARController Instance = new VuforiaARController();

        readonly List<Action> started = new List<Action>(), updated = new List<Action>();
        readonly List<Action<bool>> pausing = new List<Action<bool>>();
        // Started callbacks already told of the camera's current run.
        internal readonly List<Action> told = new List<Action>();

        VuforiaARController()
        {
            EngineLoop.AfterUpdate += Frame;
            EngineLoop.ApplicationPausing += paused =>
            {
                CameraDevice.Instance.paused = paused;
                foreach (Action<bool> a in pausing.ToArray()) a(paused);
            };
            EngineLoop.Resetting += () => { started.Clear(); updated.Clear(); pausing.Clear(); told.Clear(); };
        }

        void Frame()
        {
            if (!CameraDevice.Instance.running || CameraDevice.Instance.paused) return;
            foreach (Action a in started.ToArray())
                if (!told.Contains(a)) { told.Add(a); a(); }
            foreach (Action a in updated.ToArray()) a();
        }

        public void RegisterVuforiaStartedCallback(Action callback) { started.Add(callback); }
        public void UnregisterVuforiaStartedCallback(Action callback) { started.Remove(callback); told.Remove(callback); }
        public void RegisterOnPauseCallback(Action<bool> callback) { pausing.Add(callback); }
        public void UnregisterOnPauseCallback(Action<bool> callback) { pausing.Remove(callback); }
        public void RegisterTrackablesUpdatedCallback(Action callback) { updated.Add(callback); }
        public void UnregisterTrackablesUpdatedCallback(Action callback) { updated.Remove(callback); }
    }

    public class ObjectTracker
    {
        internal readonly List<DataSet> dataSets = new List<DataSet>();

        public bool IsActive { get; private set; }

        public bool Start()
        {
            IsActive = true;
            return true;
        }

        public void Stop()
        {
            IsActive = false;
        }

        public DataSet CreateDataSet()
        {
            var dataSet = new DataSet();
            dataSets.Add(dataSet);
            return dataSet;
        }

        public bool ActivateDataSet(DataSet dataSet)
        {
            if (!dataSets.Contains(dataSet)) return false;
            dataSet.active = true;
            return true;
        }

        public bool DestroyAllDataSets(bool destroyTrackables)
        {
            foreach (DataSet dataSet in dataSets)
            {
                dataSet.active = false;
                if (destroyTrackables)
                    foreach (Trackable t in dataSet.trackables)
                        TrackerManager.Instance.GetStateManager().DestroyTrackableBehavioursForTrackable(t, true);
            }
            dataSets.Clear();
            return true;
        }
    }

    public class DataSet
    {
        internal readonly List<Trackable> trackables = new List<Trackable>();
        internal bool active;

        // Reads the data set XML; APPRESOURCE paths are relative to the streaming assets folder.
        public bool Load(string path, VuforiaUnity.StorageType storageType)
        {
            if (storageType == VuforiaUnity.StorageType.STORAGE_APPRESOURCE)
                path = Path.Combine(Application.streamingAssetsPath, path);
            if (!File.Exists(path)) return false;
            var doc = new XmlDocument { XmlResolver = null };
            try
            {
                doc.Load(path);
            }
            catch (XmlException)
            {
                return false;
            }
            foreach (XmlElement e in doc.GetElementsByTagName("ImageTarget"))
            {
                var trackable = new Trackable(e.GetAttribute("name"), this);
                string[] size = e.GetAttribute("size").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                var go = new GameObject("New Game Object");
                var tb = (ImageTargetAbstractBehaviour)go.AddComponent(ImageTargetType);
                tb.Trackable = trackable;
                if (size.Length == 2)
                    tb.size = new Vector2(float.Parse(size[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(size[1], System.Globalization.CultureInfo.InvariantCulture));
                trackable.behaviour = tb;
                trackables.Add(trackable);
                TrackerManager.Instance.GetStateManager().behaviours.Add(tb);
            }
            return true;
        }

        // The app's own image target behaviour, in the project's assembly.
        static readonly Type ImageTargetType = Type.GetType("Vuforia.ImageTargetBehaviour, BookStore", true);
    }

    public class StateManager
    {
        internal readonly List<TrackableBehaviour> behaviours = new List<TrackableBehaviour>();

        public IEnumerable<TrackableBehaviour> GetTrackableBehaviours()
        {
            behaviours.RemoveAll(tb => tb == null);
            return behaviours.ToArray();
        }

        public void DestroyTrackableBehavioursForTrackable(Trackable trackable, bool destroyGameObjects = true)
        {
            TrackableBehaviour tb = trackable.behaviour;
            behaviours.Remove(tb);
            trackable.behaviour = null;
            if (tb == null) return;
            if (destroyGameObjects) UnityEngine.Object.Destroy(tb.gameObject);
            else UnityEngine.Object.Destroy(tb);
        }
    }

    public class TrackerManager
    {
        public static readonly TrackerManager Instance = new TrackerManager();

        readonly ObjectTracker objectTracker = new ObjectTracker();
        readonly StateManager stateManager = new StateManager();

        // EngineLoop.Reset destroys every target, so the loaded data sets go too.
        TrackerManager()
        {
            EngineLoop.Resetting += () =>
            {
                objectTracker.Stop();
                objectTracker.dataSets.Clear();
                stateManager.behaviours.Clear();
            };
        }

        public T GetTracker<T>() where T : class
        {
            return objectTracker as T;
        }

        public StateManager GetStateManager()
        {
            return stateManager;
        }
    }

    public class Image
    {
        // UNKNOWN_FORMAT: the default of a format field not yet set.
        public enum PIXEL_FORMAT { UNKNOWN_FORMAT, RGB565, RGB888, GRAYSCALE, RGBA8888 }

        internal Image(int width, int height, int bpp)
        {
            Width = width;
            Height = height;
            Stride = width * bpp;
            Pixels = new byte[Stride * height];
            for (int i = 0; i < Pixels.Length; i++) Pixels[i] = 255;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public int Stride { get; private set; }
        public byte[] Pixels { get; private set; }
    }

    // A camera that sees a blank sheet: a white picture of 640x480. It gives no frames while the app is paused.
    public class CameraDevice
    {
        public enum FocusMode { FOCUS_MODE_CONTINUOUSAUTO }

        public static readonly CameraDevice Instance = new CameraDevice();

        internal bool running, paused;
        readonly List<Image.PIXEL_FORMAT> formats = new List<Image.PIXEL_FORMAT>();

        CameraDevice()
        {
            EngineLoop.Resetting += () => { running = paused = false; formats.Clear(); };
        }

        public bool Start() { running = true; return true; }

        public bool Stop()
        {
            running = false;
            VuforiaARController.Instance.told.Clear();
            return true;
        }

        public bool SetFocusMode(FocusMode mode) { return true; }

        public bool SetFrameFormat(Image.PIXEL_FORMAT format, bool enabled)
        {
            if (format != Image.PIXEL_FORMAT.RGB888 && format != Image.PIXEL_FORMAT.RGBA8888) return false;
            formats.Remove(format);
            if (enabled) formats.Add(format);
            return true;
        }

        public Image GetCameraImage(Image.PIXEL_FORMAT format)
        {
            if (!running || paused || !formats.Contains(format)) return null;
            return new Image(640, 480, format == Image.PIXEL_FORMAT.RGB888 ? 3 : 4);
        }
    }
}
