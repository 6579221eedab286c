/*
 * Drives camera-based page painting. When Vuforia reports an image target, the target names a
 * project and a scene, and that scene is looked up in the player's project. The scene is then
 * either switched to directly or prepared for painting by downloading its index image. Once the
 * view frames the whole marker, OnTrackablesUpdated copies a camera frame and releases a
 * semaphore. A thread-pool loop then passes the frame to native extract and generate calls, which
 * fill shared texture buffers and set readyToUpload. Update uploads those buffers to textures and
 * switches the player to the scene, and Unload waits for the worker before clearing anything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;
using BookPlayer.Misc;

namespace BookPlayer {

    /// <summary>
    /// Expects player, markerPlaceImage, arCam, backgroundPlane and vuforiaBehaviour to be set. The
    /// found, current and saved id pairs below track three targets: the one being processed, the
    /// one whose textures are loaded, and the one last reported visible.
    /// </summary>
    public class AugmentedReality : MonoBehaviour {

        /// <summary>
        /// Reported through onRecognitionState as a target moves from detection to a loaded scene
        /// and back again.
        /// </summary>
        public enum RecognitionState {
            TargetFound,
            SceneNotFound,
            RecognitionReady,
            RecognitionStarted,
            RecognitionComplete,
            SceneLoaded,
            SceneUnloaded,
            TargetLost
        }

        /// <summary>
        /// Added to each dynamically created image target. Forwards Vuforia status changes to the
        /// owning AugmentedReality, with the project id, trackable name and size stored when the
        /// handler was created.
        /// </summary>
        public class TrackableEventHandler : MonoBehaviour, ITrackableEventHandler {
            public AugmentedReality augmentedReality;
            public string projectId;
            public string sceneName;
            public Vector2 markerSize;

            public void OnTrackableStateChanged (
                TrackableBehaviour.Status previousStatus,
                TrackableBehaviour.Status newStatus) {
                if (
                    newStatus == TrackableBehaviour.Status.DETECTED ||
                    newStatus == TrackableBehaviour.Status.TRACKED ||
                    newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED) {
                    // The found call is delayed 0.1 s and tagged with the AugmentedReality as
                    // tween target, so a loss reported within that window cancels it through
                    // Tween.Stop below.
                    Tween.Delay(0.1f, () => augmentedReality.OnTargetFound(projectId, sceneName, markerSize)).Target(augmentedReality).Start();
                } else {
                    // Stops every tween targeted at the AugmentedReality, which also cancels the
                    // delayed scene load that LoadFoundScene schedules with the same target.
                    Tween.Stop(augmentedReality);
                    augmentedReality.OnTargetLost(projectId, sceneName);
                }
            }
        }

        /// <summary>
        /// Floor for the match-point threshold handed to ARGenerate. A fresh search starts at this
        /// value, and a reopened page halves the previous best without going below it: 30 becomes
        /// 15, 12 becomes 10.
        /// </summary>
        private const int MIN_MATCH_POINTS = 10;
        /// <summary>
        /// Largest deviation in degrees of the camera parent's X rotation from 90 that
        /// IsCorrectView accepts, so X must lie between 40 and 140.
        /// </summary>
        private const float MAX_VIEW_ANGLE = 50f;
        private const float MAX_VIEW_DISTANCE = 150f;

        /// <summary>
        /// When set, replaces the built-in '-N' / '-NN' suffix stripping in GetSceneByARName.
        /// </summary>
        public Func<string, string> convertSceneName;
        /// <summary>
        /// Called by OnTargetFound with project id and scene name when the found project is not the
        /// one the player has loaded. Without it, only an error is logged.
        /// </summary>
        public Action<string, string> onProjectLoadCallback;

        public Action onTargetFound;
        public Action<RecognitionState> onRecognitionState;
        public Action onTargetLost;

        public Player player;

        public Transform vuforiaBehaviour;
        public Transform backgroundPlane;

        public Camera arCam;

        public PhysicsRaycaster2D cameraRaycaster;

        public UnityEngine.UI.Image markerPlaceImage;

        /// <summary>
        /// Outline tint while the view does not yet frame the whole marker. markerFoundColor
        /// replaces it once IsCorrectView holds, and markerFoundState records which tint is
        /// showing.
        /// </summary>
        private readonly Color markerDefaultColor = new Color(1f, 0.92f, 0.15f, 0.5f);
        private readonly Color markerFoundColor = new Color(0.38f, 0.99f, 0.39f, 0.5f);

        private bool markerFoundState = false;

        /// <summary>
        /// Native marker handle from ARCreateMarker. It is created lazily in OnTrackablesUpdated
        /// and released by ARFreeMarker in Unload; zero means none.
        /// </summary>
        private UIntPtr marker = UIntPtr.Zero;

        /// <summary>
        /// Earliest realtimeSinceStartup at which the next camera frame may be taken.
        /// imageTakeTimeDelta is the gap added after each capture, and sceneOpenTime is the base
        /// for widening that gap.
        /// </summary>
        private float imageTakeTime;
        private float imageTakeTimeDelta = 0.25f;
        private float sceneOpenTime;

        /// <summary>
        /// Created with count 0 and maximum 1 in OnEnable. Each Release hands one captured frame to
        /// GenerateThread, and nulling the field ends the worker loop.
        /// </summary>
        private Semaphore semaphore;

        /// <summary>
        /// Set when a camera frame format was registered. imagePixelFormat and imageBpp (3 for
        /// RGB888, 4 for RGBA8888) describe the pixels passed to ARExtract.
        /// </summary>
        private bool imageFormatRegistered;
        private Vuforia.Image.PIXEL_FORMAT imagePixelFormat;
        private int imageBpp = 3;

        /// <summary>
        /// Set by the worker when the buffers hold a better result, and cleared by Update after
        /// uploading. While it is set, the worker and OnTrackablesUpdated both skip work, so the
        /// buffers are not overwritten before upload.
        /// </summary>
        private bool readyToUpload;

        /// <summary>
        /// Guards Unload against reentry, and makes Update, OnTrackablesUpdated and OnTargetFound
        /// skip work while it runs.
        /// </summary>
        private bool unloading;

        /// <summary>
        /// Best match count accepted so far for the current page. ARGenerate receives it as the bar
        /// a new result must exceed.
        /// </summary>
        private int foundMatchPoints;

        /// <summary>
        /// sceneLoaded is set once the player has been asked to switch to scene. scene is the page
        /// being painted; the worker reads it, so Unload nulls it first.
        /// </summary>
        private bool sceneLoaded;
        private Scene scene;

        private Vector2 markerSize;

        /// <summary>
        /// Sized from the downloaded index image in Update. textureBuffer and indexesBuffer are the
        /// raw byte arrays the native calls read and write, and Update copies textureBuffer back
        /// into texture.
        /// </summary>
        private int textureWidth;
        private int textureHeight;
        private Texture2D texture;
        private byte[] textureBuffer;

        private Texture2D indexesTexture;
        private byte[] indexesBuffer;

        /// <summary>
        /// Fixed 256x256 RGBA32 texture created in OnEnable, so colorsBuffer holds 256*256*4 =
        /// 262144 bytes, which ARGenerate fills.
        /// </summary>
        private Texture2D colorsTexture;
        private byte[] colorsBuffer;

        /// <summary>
        /// isPaused stops only the object tracker, while clearing isActive also stops the camera
        /// and disables this component. prevZoomFarther and prevZoomCloser keep the last hint from
        /// GetEditorArrows so its thresholds have hysteresis.
        /// </summary>
        private bool isActive = true;
        private bool isPaused = false;
        private bool prevZoomFarther = false;
        private bool prevZoomCloser = false;

        public bool IsActive {
            get {
                return isActive;
            }
            // Changing the value toggles the component's enabled state (and with it Update), the
            // camera device and the marker outline. On reactivation, the target last reported
            // visible, still held in savedProjectId, is replayed through OnTargetFound.
            set {
                if (isActive != value) {
                    isActive = value;
                    enabled = isActive;
                    if (isActive) isPaused = false;
                    if (!isActive) {
                        CameraDevice.Instance.Stop();
                        markerPlaceImage.gameObject.SetActive(false);
                    } else {
                        CameraDevice.Instance.Start();
                    }
                    if (isActive && savedProjectId != null) {
                        OnTargetFound(savedProjectId, savedSceneName, savedMarkerSize);
                    }
                }
            }
        }

        public bool IsPaused {
            get {
                return isPaused;
            }
            // Pausing stops only the Vuforia object tracker. Unpausing restarts it and, if the
            // component is active, replays the last visible target as the IsActive setter does.
            set {
                if (isPaused != value) {
                    isPaused = value;
                    if (isPaused) {
                        TrackerManager.Instance.GetTracker<ObjectTracker>().Stop();
                    } else {
                        TrackerManager.Instance.GetTracker<ObjectTracker>().Start();
                    }
                    if (isActive && !isPaused && savedProjectId != null) {
                        OnTargetFound(savedProjectId, savedSceneName, savedMarkerSize);
                    }
                }
            }
        }

        /// <summary>
        /// Painted result uploaded by Update from the worker's textureBuffer. It is null until an
        /// index image has been downloaded.
        /// </summary>
        public Texture GetRegionTexture() {
            return texture;
        }

        public Texture GetIndexesTexture() {
            return indexesTexture;
        }

        public Texture GetColorsTexture() {
            return colorsTexture;
        }

        /// <summary>
        /// Captured with each frame in OnTrackablesUpdated and read by the worker in ARExtract,
        /// together with imagePixels and its size fields.
        /// </summary>
        private float screenRatio;
        private float flip;
        private Matrix4x4 matrix;

        private byte[] imagePixels;

        private int imageWidth;
        private int imageHeight;
        private int imageStride;

        /// <summary>
        /// True while GenerateThread is inside its checks and native calls. Read on the main thread
        /// by Unload, OnTargetFound and OnTrackablesUpdated.
        /// </summary>
        private bool generating;

        /// <summary>
        /// Pending download of the page's index image, started by LoadFoundScene and consumed in
        /// Update.
        /// </summary>
        private WWW indexesWWW;

        /// <summary>
        /// found ids: the target being recognised now, cleared by Unload. current ids: the target
        /// whose textures are in memory, kept by Unload(false) so the same page can be reopened
        /// without a download. saved ids: the last target reported visible, cleared on loss.
        /// </summary>
        private string foundProjectId;
        private string foundSceneName;
        private string currentProjectId;
        private string currentSceneName;

        private string savedProjectId;
        private string savedSceneName;
        private Vector2 savedMarkerSize;

        /// <summary>
        /// True when three things hold: the camera tilt is within MAX_VIEW_ANGLE, all four marker
        /// corners project inside the viewport with a 0.05 margin, and the diagonal between
        /// opposite corners is large enough on screen.
        /// </summary>
        public bool IsCorrectView {
            get {
                if (scene == null || arCam == null || Mathf.Abs(arCam.transform.parent.localEulerAngles.x - 90) > MAX_VIEW_ANGLE)
                    return false;
                Vector2 halfMarkerSize = markerSize / 2;
                // A non-zero X rotation (the -90 applied for 2D scenes) puts the marker in the XY
                // plane; otherwise it lies in XZ. position is one corner, the next two projections
                // are the adjacent corners, and -position is the opposite corner.
                Vector3 position = (transform.localEulerAngles.x != 0f) ? new Vector3(halfMarkerSize.x, halfMarkerSize.y, 0f) : new Vector3(halfMarkerSize.x, 0f, halfMarkerSize.y);
                Vector3 vp = arCam.WorldToViewportPoint(position);
                if (vp.x < -0.05f || vp.x >= 1.05f || vp.y < -0.05f || vp.y >= 1.05f)
                    return false;
                Vector3 firstCorner = vp;
                vp = arCam.WorldToViewportPoint(new Vector3(-position.x, position.y, position.z));
                if (vp.x < -0.05f || vp.x >= 1.05f || vp.y < -0.05f || vp.y >= 1.05f)
                    return false;
                vp = arCam.WorldToViewportPoint(new Vector3(position.x, -position.y, -position.z));
                if (vp.x < -0.05f || vp.x >= 1.05f || vp.y < -0.05f || vp.y >= 1.05f)
                    return false;
                vp = arCam.WorldToViewportPoint(-position);
                if (vp.x < -0.05f || vp.x >= 1.05f || vp.y < -0.05f || vp.y >= 1.05f)
                    return false;
                // Squared viewport length of the diagonal. It must reach 0.5 (about 0.71 of the
                // viewport), or 0.6 while a zoom-closer hint is showing. Corners at (0.2,0.2) and
                // (0.8,0.8) give 0.36+0.36 = 0.72 and pass.
                float dst = ((Vector2)firstCorner - (Vector2)vp).sqrMagnitude;
                return dst >= 0.5f + ((prevZoomCloser) ? 0.1f : 0f);
            }
        }

        /// <summary>
        /// Computes the on-screen hint while the marker outline is visible. angle points from the
        /// viewport centre toward the projected marker origin; zoomCloser means all corners are in
        /// view but the marker is too small; zoomFarther means every corner is off screen. Returns
        /// false when no hint is needed.
        /// </summary>
        public bool GetEditorArrows(out bool zoomCloser, out bool zoomFarther, out float angle) {
            zoomCloser = zoomFarther = false;
            angle = 0;
            if (!markerPlaceImage.gameObject.activeSelf)
                return false;
            // Example: an origin projected at (1.0, 0.5) gives direction (1, 0) and angle 0; at
            // (0.5, 1.0) it gives 90.
            Vector2 pos = ((Vector2)arCam.WorldToViewportPoint(Vector3.zero)-new Vector2(0.5f,0.5f)).normalized;
            angle = Mathf.Atan2(pos.y, pos.x) * Mathf.Rad2Deg;
            Vector2 halfMarkerSize = markerSize / 2;
            Vector3 position = (transform.localEulerAngles.x != 0f) ? new Vector3(halfMarkerSize.x, halfMarkerSize.y, 0f) : new Vector3(halfMarkerSize.x, 0f, halfMarkerSize.y);
            Vector3 vp = arCam.WorldToViewportPoint(position);
            if (vp.x >= -0.05f && vp.x < 1.05f && vp.y >= -0.05f && vp.y < 1.05f) {
                Vector3 firstCorner = vp;
                vp = arCam.WorldToViewportPoint(new Vector3(-position.x, position.y, position.z));
                if (vp.x >= -0.05f && vp.x < 1.05f && vp.y >= -0.05f && vp.y < 1.05f) {
                    vp = arCam.WorldToViewportPoint(new Vector3(position.x, -position.y, -position.z));
                    if (vp.x >= -0.05f && vp.x < 1.05f && vp.y >= -0.05f && vp.y < 1.05f) {
                        vp = arCam.WorldToViewportPoint(-position);
                        if (vp.x >= -0.05f && vp.x < 1.05f && vp.y >= -0.05f && vp.y < 1.05f) {
                            float dst = ((Vector2)firstCorner - (Vector2)vp).sqrMagnitude;
                            // Same size test as IsCorrectView. When it passes, both remembered
                            // hints are reset to false before returning.
                            if (dst >= 0.5f + ((prevZoomCloser) ? 0.1f : 0f)) {
                                prevZoomFarther = zoomFarther;
                                prevZoomCloser = zoomCloser;
                                return false;
                            } else {
                                zoomCloser = true;
                            }
                        }
                    }
                }
            } else {
                // The first corner is off screen. zoomFarther is raised only when all four corners
                // are outside; any corner in view leaves both flags false and only the angle is
                // shown.
                vp = arCam.WorldToViewportPoint(new Vector3(-position.x, position.y, position.z));
                if (vp.x >= -0.05f && vp.x < 1.05f && vp.y >= -0.05f && vp.y < 1.05f) {

                } else {
                    Vector2 thirdCorner = arCam.WorldToViewportPoint(new Vector3(position.x, -position.y, -position.z));
                    if (thirdCorner.x >= -0.05f && thirdCorner.x < 1.05f && thirdCorner.y >= -0.05f && thirdCorner.y < 1.05f) {

                    } else {
                        Vector2 lastCorner = arCam.WorldToViewportPoint(-position);
                        if (!prevZoomFarther) {
                            if (lastCorner.x >= -0.05f && lastCorner.x < 1.05f && lastCorner.y >= -0.05f && lastCorner.y < 1.05f) {

                            } else {
                                zoomFarther = true;
                            }
                        }
                        // Once zoomFarther is showing, the last corner must come inside a tighter
                        // 0.05 to 0.95 box to clear it, so the hint does not flicker at the
                        // border.
                        if (prevZoomFarther) {
                            if (lastCorner.x >= 0.05f && lastCorner.x < 0.95f && lastCorner.y >= 0.05f && lastCorner.y < 0.95f) {

                            } else {
                                zoomFarther = true;
                            }
                        }
                    }
                }
            }
            prevZoomFarther = zoomFarther;
            prevZoomCloser = zoomCloser;
            return true;
        }

        /// <summary>
        /// Initialises Vuforia and gives the player a back-reference, which LoadFoundScene later
        /// reads as player.augmentedReality.
        /// </summary>
        private void Awake() {
            VuforiaRuntime.Instance.InitVuforia();
            if (player != null)
                player.augmentedReality = this;
        }

        private void OnEnable() {
            VuforiaARController.Instance.RegisterVuforiaStartedCallback(OnVuforiaStarted);
            VuforiaARController.Instance.RegisterOnPauseCallback(OnPause);
            VuforiaARController.Instance.RegisterTrackablesUpdatedCallback(OnTrackablesUpdated);

            // A worker is started on each enable. It blocks on this semaphore and exits once
            // OnDisable nulls the field and releases it.
            semaphore = new Semaphore(0, 1);
            ThreadPool.QueueUserWorkItem(GenerateThread);

            // Point filtering stops neighbouring colour texels from being blended when the table
            // is sampled.
            colorsTexture = new Texture2D(256, 256, TextureFormat.RGBA32, false);
            colorsTexture.filterMode = FilterMode.Point;
            colorsBuffer = colorsTexture.GetRawTextureData();

            markerFoundState = false;
            markerPlaceImage.color = markerDefaultColor;
        }

        private void OnDisable() {
            ClearAll();
            markerPlaceImage.gameObject.SetActive(false);

            VuforiaARController.Instance.UnregisterVuforiaStartedCallback(OnVuforiaStarted);
            VuforiaARController.Instance.UnregisterOnPauseCallback(OnPause);
            VuforiaARController.Instance.UnregisterTrackablesUpdatedCallback(OnTrackablesUpdated);

            // The field is nulled first so the worker's loop condition fails. Unload then clears
            // scene, and Release wakes a worker waiting in WaitOne so it skips the frame and exits
            // instead of waiting out its timeout.
            Semaphore sem = semaphore;
            semaphore = null;

            Unload(true);
            sem.Release();

            imagePixels = null;

            Destroy(colorsTexture);
            colorsTexture = null;
            colorsBuffer = null;

            currentProjectId = null;
            currentSceneName = null;
        }

        /// <summary>
        /// Releases recognition state. With unloadTexture false, the index image, painted textures
        /// and current ids are kept so LoadFoundScene can reopen the same page. A call made while
        /// another unload is running returns at once without calling onComplete.
        /// </summary>
        public void Unload(bool unloadTexture = true, Action onComplete = null) {
            if (unloading) return;
            unloading = true;
            if (indexesWWW != null) {
                indexesWWW.Dispose();
                indexesWWW = null;
            }
            // scene is nulled and published before generating is tested. A worker that has not yet
            // read scene then skips the frame, while one already inside the native calls makes
            // this unload retry every 0.03 s until it finishes.
            scene = null;
            Thread.MemoryBarrier();
            if (generating) {
                Tween.Delay(0.03f, () => {
                    unloading = false;
                    Unload(unloadTexture, onComplete);
                }).Start();
                return;
            }

            // Clearing the flag keeps Update from uploading a result for the page being dropped.
            readyToUpload = false;

            // Cancels delayed tweens targeted at this component, such as the pending page load
            // from LoadFoundScene.
            Tween.Stop(this);

            sceneLoaded = false;

            imagePixels = null;

            foundProjectId = null;
            foundSceneName = null;

            if (unloadTexture) {

                textureBuffer = null;
                indexesBuffer = null;

                if (texture != null) {
                    Destroy(texture);
                    texture = null;
                }

                if (indexesTexture != null) {
                    Destroy(indexesTexture);
                    indexesTexture = null;
                }

                currentProjectId = null;
                currentSceneName = null;

            }

            if (marker != UIntPtr.Zero) {
                AugmentedRealityPaint.ARFreeMarker(marker);
                marker = UIntPtr.Zero;
            }

            // Removes marker.png plus the ar.xml and ar.dat files, the two that
            // LoadProjectMarkersCoroutine writes to persistentDataPath for http projects.
            if (File.Exists(Application.persistentDataPath + "/marker.png"))
                File.Delete(Application.persistentDataPath + "/marker.png");
            if (File.Exists(Application.persistentDataPath + "/ar.xml"))
                File.Delete(Application.persistentDataPath + "/ar.xml");
            if (File.Exists(Application.persistentDataPath + "/ar.dat"))
                File.Delete(Application.persistentDataPath + "/ar.dat");

            unloading = false;

            if (onComplete != null)
                onComplete();
        }

        /// <summary>
        /// Full unload followed by the player's scene unload. Recognition is reactivated and
        /// unpaused only after the player reports completion.
        /// </summary>
        public void UnloadScene() {
            Unload();
            player.UnloadScene(() => {
                IsActive = true;
                IsPaused = false;
                if (onRecognitionState != null)
                    onRecognitionState(RecognitionState.SceneUnloaded);
            });
        }

        public void LoadProjectMarkers() {
            StartCoroutine(LoadProjectMarkersCoroutine());
        }

        /// <summary>
        /// Waits one frame and, if the player has a project loaded, replaces all Vuforia data sets
        /// with the project's ar.xml. It adds ar1.xml too when the assets manager lists it, then
        /// wires handlers to the targets these create.
        /// </summary>
        private IEnumerator LoadProjectMarkersCoroutine() {
            yield return null;
            if (player.Loaded) {
                ObjectTracker objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
                objectTracker.DestroyAllDataSets(true);
                DataSet dataSet = objectTracker.CreateDataSet();
                bool loaded = false;
                // Three path forms are handled. jar:file: paths load as app resources relative to
                // the streaming assets root; http paths are downloaded (xml, then dat) into
                // persistentDataPath and loaded from there; anything else loads as an absolute
                // path. A failed download leaves loaded false.
                if (player.path.StartsWith("jar:file:")) {
                    loaded = dataSet.Load(player.path.Replace(Application.streamingAssetsPath + "/", string.Empty) + "/ar.xml", VuforiaUnity.StorageType.STORAGE_APPRESOURCE);
                } else if (player.path.StartsWith("http")) {
                    WWW www = new WWW(player.path + "/ar.xml");
                    yield return www;
                    if (www.error == null) {
                        File.WriteAllBytes(Application.persistentDataPath + "/ar.xml", www.bytes);
                        www = new WWW(player.path + "/ar.dat");
                        yield return www;
                        if (www.error == null) {
                            File.WriteAllBytes(Application.persistentDataPath + "/ar.dat", www.bytes);
                            loaded = dataSet.Load(Application.persistentDataPath + "/ar.xml", VuforiaUnity.StorageType.STORAGE_ABSOLUTE);
                        }
                    }
                } else {
                    loaded = dataSet.Load(player.path + "/ar.xml", VuforiaUnity.StorageType.STORAGE_ABSOLUTE);
                }
                if (loaded) {
                    // The tracker is stopped while data sets are activated and started again once
                    // both are in.
                    objectTracker.Stop();

                    objectTracker.ActivateDataSet(dataSet);

                    if (player.assetsManager.HasFileName("ar1.xml")) {
                        dataSet = objectTracker.CreateDataSet();

                        if (player.path.StartsWith("jar:file:")) {
                            dataSet.Load(player.path.Replace(Application.streamingAssetsPath + "/", string.Empty) + "/ar1.xml", VuforiaUnity.StorageType.STORAGE_APPRESOURCE);
                        } else if (player.path.StartsWith("http")) {
                            WWW www = new WWW(player.path + "/ar1.xml");
                            yield return www;
                            if (www.error == null) {
                                File.WriteAllBytes(Application.persistentDataPath + "/ar1.xml", www.bytes);
                                www = new WWW(player.path + "/ar1.dat");
                                yield return www;
                                if (www.error == null) {
                                    File.WriteAllBytes(Application.persistentDataPath + "/ar1.dat", www.bytes);
                                    dataSet.Load(Application.persistentDataPath + "/ar1.xml", VuforiaUnity.StorageType.STORAGE_ABSOLUTE);
                                }
                            }
                        } else {
                            dataSet.Load(player.path + "/ar1.xml", VuforiaUnity.StorageType.STORAGE_ABSOLUTE);
                        }

                        objectTracker.ActivateDataSet(dataSet);
                    }

                    objectTracker.Start();

                    // Targets just created by the data sets carry the generic name, which tells
                    // them apart from ones already wired. Each is parented under this object with
                    // zero rotation and given a handler carrying the project id, the trackable
                    // name as scene name, and the target size.
                    IEnumerable<TrackableBehaviour> tbs = TrackerManager.Instance.GetStateManager().GetTrackableBehaviours();
                    foreach (TrackableBehaviour tb in tbs) {
                        if (tb.name == "New Game Object") {
                            // change generic name to include trackable name
                            tb.gameObject.name = "DynamicImageTarget-" + tb.TrackableName;
                            tb.transform.SetParent(transform);
                            tb.transform.localEulerAngles = Vector3.zero;
                            TrackableEventHandler eh = tb.gameObject.AddComponent<TrackableEventHandler>();
                            eh.augmentedReality = this;
                            eh.projectId = player.projectId;
                            eh.sceneName = tb.TrackableName;
                            ImageTargetBehaviour targetBehaviour = tb.GetComponent<ImageTargetBehaviour>();
                            if (targetBehaviour != null) {
                                eh.markerSize = targetBehaviour.GetSize();
                            }
                            tb.RegisterTrackableEventHandler(eh);
                        }
                    }

                } else {
                    Debug.LogError("Not an AR project!");
                }
            }
        }

        /// <summary>
        /// Sets continuous autofocus, then unregisters every frame format before requesting one.
        /// RGB888 (3 bytes per pixel) is tried first, then RGBA8888 (4). If neither succeeds,
        /// imageFormatRegistered is not set here.
        /// </summary>
        private void OnVuforiaStarted() {
            CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO);
            CameraDevice.Instance.SetFrameFormat(Vuforia.Image.PIXEL_FORMAT.RGBA8888, false);
            CameraDevice.Instance.SetFrameFormat(Vuforia.Image.PIXEL_FORMAT.RGB888, false);
            CameraDevice.Instance.SetFrameFormat(Vuforia.Image.PIXEL_FORMAT.RGB565, false);
            CameraDevice.Instance.SetFrameFormat(Vuforia.Image.PIXEL_FORMAT.GRAYSCALE, false);
            if (CameraDevice.Instance.SetFrameFormat(Vuforia.Image.PIXEL_FORMAT.RGB888, true)) {
                imagePixelFormat = Vuforia.Image.PIXEL_FORMAT.RGB888;
                imageBpp = 3;
                imageFormatRegistered = true;
            } else if (CameraDevice.Instance.SetFrameFormat(Vuforia.Image.PIXEL_FORMAT.RGBA8888, true)) {
                imagePixelFormat = Vuforia.Image.PIXEL_FORMAT.RGBA8888;
                imageBpp = 4;
                imageFormatRegistered = true;
            }
        }

        /// <summary>
        /// Pending tweens are cancelled on any pause change. The frame format is unregistered while
        /// paused and registered again on resume with the format chosen at start.
        /// </summary>
        private void OnPause(bool paused) {
            Tween.Stop(this);
            if (paused) {
                if (imageFormatRegistered) {
                    CameraDevice.Instance.SetFrameFormat(imagePixelFormat, false);
                    imageFormatRegistered = false;
                }
            } else {
                imageFormatRegistered = CameraDevice.Instance.SetFrameFormat(imagePixelFormat, true);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread for as long as semaphore is non-null. WaitOne times out
        /// after 1000 ms, so the loop also rechecks its conditions about once a second without a
        /// new frame.
        /// </summary>
        private void GenerateThread(object o) {
            while (semaphore != null) {
                // generating is true only while the checks and native calls run. Unload polls it and
                // defers itself, so buffers are never freed during extraction.
                generating = false;
                semaphore.WaitOne(1000);
                // Set before the checks, so an Unload that passed them sees it and waits. The
                // scene is read once: Unload nulls it at any time.
                generating = true;
                Thread.MemoryBarrier();
                Scene found = scene;
                // A frame is processed only when a marker, a captured frame, a scene and both
                // buffers exist, and no earlier result is waiting for upload.
                if (marker == UIntPtr.Zero || imagePixels == null || found == null || readyToUpload || textureBuffer == null || indexesBuffer == null) {
                    generating = false;
                    continue;
                }
                // The page id is kept so a result can be dropped if scene changed during the
                // native calls.
                int id = found.id;
                // Passes the captured frame with the view-projection matrix and marker size to the
                // native extractor. A non-zero result discards the frame so a new one can be
                // captured.
                int result = AugmentedRealityPaint.ARExtract(
                    marker, textureWidth, textureHeight, imagePixels, imageBpp, 0,
                    imageWidth, imageHeight, imageStride, markerSize.x, markerSize.y,
                    screenRatio, flip, matrix.m00, matrix.m01, matrix.m02, matrix.m03,
                    matrix.m10, matrix.m11, matrix.m12, matrix.m13, matrix.m20, matrix.m21,
                    matrix.m22, matrix.m23, matrix.m30, matrix.m31, matrix.m32, matrix.m33
                );
                if (result != 0) {
                    imagePixels = null;
                    generating = false;
                    continue;
                }
                if (!readyToUpload && textureBuffer != null && indexesBuffer != null && colorsBuffer != null) {
                    // ARGenerate gets the current best match count as the bar. Its result is
                    // accepted only if it is positive, beats that count, and scene still holds the
                    // same page. Example: with foundMatchPoints 10, a result of 14 is stored and
                    // marked for upload, and the next frame must exceed 14.
                    result = AugmentedRealityPaint.ARGenerate(
                        marker, foundMatchPoints, indexesBuffer, colorsBuffer, textureBuffer, textureWidth, textureHeight, 1
                    );
                    if (result > 0 && result > foundMatchPoints && (found = scene) != null && found.id == id) {
                        foundMatchPoints = result;
                        readyToUpload = true;
                    }
                }
                // Clearing imagePixels lets OnTrackablesUpdated capture the next frame.
                imagePixels = null;
                generating = false;
            }
        }

        /// <summary>
        /// Runs on the main thread. It first turns a finished index download into texture buffers,
        /// then uploads any result the worker marked ready. For the first result of a page, it also
        /// switches the player to that page.
        /// </summary>
        private void Update() {
            if (!isActive || isPaused || unloading) return;
            if (!object.ReferenceEquals(indexesWWW, null) && indexesWWW.isDone) {
                if (indexesWWW.error != null) {
                    Debug.LogError(indexesWWW.error);
                    indexesWWW.Dispose();
                    indexesWWW = null;
                    return;
                }
                if (indexesTexture != null) {
                    Destroy(indexesTexture);
                }
                indexesTexture = indexesWWW.texture;
                indexesWWW.Dispose();
                indexesWWW = null;
                indexesBuffer = indexesTexture.GetRawTextureData();
                if (texture != null) {
                    Destroy(texture);
                }
                // The painted texture is recreated at the index image's size in ARGB32, so
                // textureBuffer holds width*height*4 bytes; 512x512 gives 1048576.
                texture = new Texture2D(indexesTexture.width, indexesTexture.height, TextureFormat.ARGB32, false);
                textureWidth = indexesTexture.width;
                textureHeight = indexesTexture.height;
                textureBuffer = texture.GetRawTextureData();
            }
            if (readyToUpload) {
                // textureBuffer is null after an unload with unloadTexture true; the flag is then
                // just dropped.
                if (textureBuffer == null) {
                    readyToUpload = false;
                    return;
                }
                if (texture != null) {
                    texture.LoadRawTextureData(textureBuffer);
                    texture.Apply();
                }
                if (colorsTexture != null) {
                    colorsTexture.LoadRawTextureData(colorsBuffer);
                    colorsTexture.Apply();
                }
                readyToUpload = false;
                // The found target becomes the current one, which lets LoadFoundScene reopen it
                // later without another download.
                currentProjectId = foundProjectId;
                currentSceneName = foundSceneName;
                // Only the first uploaded result switches the scene; later, better results just
                // refresh the textures.
                if (!sceneLoaded && scene != null && foundProjectId != null) {
                    if (onRecognitionState != null)
                        onRecognitionState(RecognitionState.RecognitionComplete);
                    markerPlaceImage.gameObject.SetActive(false);
                    sceneLoaded = true;
                    // Capture timing restarts with 0.5 s gaps once the scene is shown. If the
                    // target was lost during the switch (foundProjectId cleared), the scene is
                    // unloaded again while the textures are kept.
                    player.SwitchToScene(scene, () => {
                        sceneOpenTime = Time.realtimeSinceStartup;
                        imageTakeTime = Time.realtimeSinceStartup;
                        imageTakeTimeDelta = 0.5f;
                        if (onRecognitionState != null)
                            onRecognitionState(RecognitionState.SceneLoaded);
                        if (foundProjectId == null) {
                            Unload(false);
                            player.UnloadScene(() => {
                                if (onRecognitionState != null)
                                    onRecognitionState(RecognitionState.SceneUnloaded);
                            });
                        }
                    }, false);
                    // 2D scenes tilt this object by -90 about X, which IsCorrectView and
                    // GetEditorArrows read to place the marker in the XY plane.
                    transform.localEulerAngles = new Vector3(scene.type == Scene.Type.Scene2D ? -90 : 0, 0, 0);
                }
                return;
            }
        }

    /// <summary>
    /// Called by Vuforia after each tracking update; decides when to capture a camera frame for the
    /// worker. Nothing happens without a scene and a painted texture, or while the worker, an
    /// upload, an unload or the native marker is busy.
    /// </summary>
    private void OnTrackablesUpdated() {
        if (scene == null || texture == null || generating || readyToUpload || unloading || (marker != UIntPtr.Zero && (AugmentedRealityPaint.ARIsGenerating(marker) || AugmentedRealityPaint.ARIsReadyToGenerate(marker)))) {
            return;
        }
        // The outline colour follows IsCorrectView, and RecognitionReady fires once each time the
        // view becomes acceptable.
        if (!IsCorrectView) {
            if (markerFoundState) {
                markerFoundState = false;
                markerPlaceImage.color = markerDefaultColor;
            }
            return;
        } else if (!markerFoundState) {
            markerPlaceImage.color = markerFoundColor;
            markerFoundState = true;
            if (onRecognitionState != null)
                onRecognitionState(RecognitionState.RecognitionReady);
        }
        // A non-null imagePixels means the worker has not consumed the last frame yet.
        if (imagePixels != null || imageTakeTime > Time.realtimeSinceStartup) {
            return;
        }
        // The native marker is created only after the index image has arrived, and the first
        // capture then waits another 0.1 s.
        if (marker == UIntPtr.Zero) {
            if (indexesBuffer == null) {
                return;
            }
            marker = AugmentedRealityPaint.ARCreateMarker();
            imageTakeTime = Time.realtimeSinceStartup + 0.1f;
            return;
        }
        Vuforia.Image image = CameraDevice.Instance.GetCameraImage(imagePixelFormat);
        if (image == null) {
            return;
        }
        float now = Time.realtimeSinceStartup;
        // The next capture uses the current gap, and the gap for later captures widens with time
        // since the page opened. Above 5 s it becomes 1 s, above 15 s 2 s, above 30 s 5 s, and
        // above 60 s 999 s; a frame taken 20 s in sets it to 2 s.
        imageTakeTime = now + imageTakeTimeDelta;
        float timeFromOpen = now - sceneOpenTime;
        if (timeFromOpen > 60) {
            imageTakeTimeDelta = 999f;
        }
        else if (timeFromOpen > 30) {
            imageTakeTimeDelta = 5f;
        }
        else if (timeFromOpen > 15) {
            imageTakeTimeDelta = 2f;
        }
        else if (timeFromOpen > 5) {
            imageTakeTimeDelta = 1f;
        }
        // flip is 1 only when the background plane's X rotation is exactly 270, otherwise -1.
        flip = (backgroundPlane.localEulerAngles.x != 270.0) ? -1 : 1;
        // Ratio of screen aspect to camera image aspect: a 1920x1080 screen with a 1280x720 image
        // gives 1.778 * 0.5625 = 1.0.
        screenRatio = ((float)Screen.width / (float)Screen.height) * ((float)image.Height / (float)image.Width);
        // This object's rotation is zeroed only while the matrix is read and restored right after,
        // so the -90 tilt of 2D scenes is kept out of the matrix handed to the worker.
        Vector3 oldEuler = transform.localEulerAngles;
        transform.localEulerAngles = Vector3.zero;
        matrix = arCam.projectionMatrix * arCam.worldToCameraMatrix;
        transform.localEulerAngles = oldEuler;
        // The image's pixel array goes to the worker by reference, together with its size and
        // stride. Release wakes the worker for this one frame.
        imagePixels = image.Pixels;
        imageWidth = image.Width;
        imageHeight = image.Height;
        imageStride = image.Stride;
        semaphore.Release();
        if (!sceneLoaded) {
            if (onRecognitionState != null)
                onRecognitionState(RecognitionState.RecognitionStarted);
        }
    }

        /// <summary>
        /// Stops the object tracker, destroys all its data sets, and destroys the trackable
        /// behaviours of every known trackable.
        /// </summary>
        public void ClearAll() {
            ObjectTracker objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
            if (objectTracker != null) {
                objectTracker.Stop();
                objectTracker.DestroyAllDataSets(false);
            }
            StateManager stateManager = TrackerManager.Instance.GetStateManager();
            IEnumerable<TrackableBehaviour> tbs = stateManager.GetTrackableBehaviours();
            foreach (TrackableBehaviour tb in tbs) {
                stateManager.DestroyTrackableBehavioursForTrackable(tb.Trackable, true);
            }
        }

        /// <summary>
        /// Loads a project's targets from arFilesPath plus '.xml' and '1.xml' as two data sets,
        /// without removing those already active. Uses the same jar:file: and absolute path rules
        /// as LoadProjectMarkersCoroutine and tags new targets with the given id.
        /// </summary>
        public void AddProject(string arFilesPath, string id) {
            ObjectTracker objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
            DataSet dataSet = objectTracker.CreateDataSet();

            bool loaded = false;
            if (arFilesPath.StartsWith("jar:file:")) {
                loaded = dataSet.Load(arFilesPath.Replace(Application.streamingAssetsPath + "/", string.Empty) + ".xml", VuforiaUnity.StorageType.STORAGE_APPRESOURCE);
            } else {
                loaded = dataSet.Load(arFilesPath + ".xml", VuforiaUnity.StorageType.STORAGE_ABSOLUTE);
            }
            if (loaded) {
                objectTracker.Stop();
                objectTracker.Stop();

                objectTracker.ActivateDataSet(dataSet);

                dataSet = objectTracker.CreateDataSet();
                if (arFilesPath.StartsWith("jar:file:")) {
                    dataSet.Load(arFilesPath.Replace(Application.streamingAssetsPath + "/", string.Empty) + "1.xml", VuforiaUnity.StorageType.STORAGE_APPRESOURCE);
                } else {
                    dataSet.Load(arFilesPath + "1.xml", VuforiaUnity.StorageType.STORAGE_ABSOLUTE);
                }
                objectTracker.ActivateDataSet(dataSet);

                objectTracker.Start();

                IEnumerable<TrackableBehaviour> tbs = TrackerManager.Instance.GetStateManager().GetTrackableBehaviours();
                foreach (TrackableBehaviour tb in tbs) {
                    if (tb.name == "New Game Object") {
                        // change generic name to include trackable name
                        tb.gameObject.name = "DynamicImageTarget-" + tb.TrackableName;
                        tb.transform.SetParent(transform);
                        tb.transform.localEulerAngles = Vector3.zero;
                        TrackableEventHandler eh = tb.gameObject.AddComponent<TrackableEventHandler>();
                        eh.projectId = id;
                        eh.augmentedReality = this;
                        eh.sceneName = tb.TrackableName;
                        ImageTargetBehaviour targetBehaviour = tb.GetComponent<ImageTargetBehaviour>();
                        if (targetBehaviour != null) {
                            eh.markerSize = targetBehaviour.GetSize();
                        }
                        tb.RegisterTrackableEventHandler(eh);
                    }
                }

            } else {
                Debug.LogError("Not an AR project!");
            }
        }

        /// <summary>
        /// Maps a trackable name to a page of the loaded project, using convertSceneName if set.
        /// Otherwise a trailing '-N' or '-NN' is stripped, so 'cover-3' and 'cover-12' both become
        /// 'cover' while 'cover12' stays. Returns null when no page's data name matches.
        /// </summary>
        public Scene GetSceneByARName(string name) {
            if (convertSceneName != null) {
                name = convertSceneName(name);
            } else if (name.Length > 2) {
                char c = name[name.Length - 1];
                if (c >= '0' && c <= '9') {
                    if (name[name.Length - 2] == '-') {
                        name = name.Substring(0, name.Length - 2);
                    } else if (name[name.Length - 3] == '-') {
                        c = name[name.Length - 2];
                        if (c >= '0' && c <= '9') {
                            name = name.Substring(0, name.Length - 3);
                        }
                    }
                }
            }
            return Array.Find(player.project.pages, (Scene p) => { return (string) p.data["name"] == name; });
        }

        /// <summary>
        /// Acts on the found target in one of three ways. ar_free pages are shown at once without
        /// painting; a page whose textures are already loaded is reopened directly; any other page
        /// is prepared after a 0.2 s delay that a loss can cancel.
        /// </summary>
        public void LoadFoundScene() {
            Scene scene = GetSceneByARName(foundSceneName);
            if (scene == null) return;
            // ar_free pages clear the found ids and pause the tracker before switching. The
            // callback then resets this object's rotation and moves vuforiaBehaviour toward (0,
            // MAX_VIEW_ANGLE, -110), keeping it aimed at (0, 0, MAX_VIEW_ANGLE) on each update.
            if (scene.data.Get("ar_free", false)) {
                this.scene = scene;

                foundProjectId = null;
                foundSceneName = null;

                IsPaused = true;

                player.SwitchToScene(scene, () => {
                    if (onRecognitionState != null)
                        onRecognitionState(RecognitionState.SceneLoaded);
                    transform.localEulerAngles = Vector3.zero;
                    Tween.Move(player.augmentedReality.vuforiaBehaviour, 1f, 0f).To(0, MAX_VIEW_ANGLE, -110).OnUpdate(() => {
                        player.augmentedReality.vuforiaBehaviour.transform.LookAt(new Vector3(0,0,MAX_VIEW_ANGLE));
                    }).Start();
                }, false);

            } else {
                // If the last visible target is no longer the found one, the target changed or was
                // lost, and the attempt is dropped.
                if (savedProjectId != foundProjectId || savedSceneName != foundSceneName) {
                    Unload();
                    return;
                }

                // Same page as the loaded textures, so no download is needed. The match threshold
                // is halved with MIN_MATCH_POINTS as floor, so a new result can replace the old
                // one with fewer matches; 40 becomes 20.
                if (foundProjectId == currentProjectId && foundSceneName == currentSceneName) {
                    transform.localEulerAngles = Vector3.zero;
                    this.scene = scene;

                    foundMatchPoints = Mathf.Max(MIN_MATCH_POINTS, foundMatchPoints/2);

                    sceneOpenTime = Time.realtimeSinceStartup;
                    imageTakeTime = Time.realtimeSinceStartup;
                    imageTakeTimeDelta = 0.5f;

                    sceneLoaded = true;
                    player.SwitchToScene(scene, () => {
                        if (onRecognitionState != null)
                            onRecognitionState(RecognitionState.SceneLoaded);
                        if (foundProjectId == null) {
                            Unload(false);
                            player.UnloadScene(() => {
                                if (onRecognitionState != null)
                                    onRecognitionState(RecognitionState.SceneUnloaded);
                            });
                        }
                    }, false);
                    transform.localEulerAngles = new Vector3(scene.type == Scene.Type.Scene2D ? -90 : 0, 0);
                    return;
                }

                // Other pages: any earlier pending load is cancelled, and a new one runs after 0.2
                // s if the found project is still the player's loaded project.
                Tween.Stop(this);
                Tween.Delay(0.2f, () => {
                    if (foundProjectId == null || !player.Loaded || foundProjectId != player.projectId)
                        return;
                    string projectId = foundProjectId;
                    string sceneName = foundSceneName;
                    // Unload clears the found ids, so they are restored from locals afterwards,
                    // but only if the target is still the last one reported visible.
                    Unload();

                    if (savedProjectId == projectId && savedSceneName == sceneName) {

                        // A new page starts from the minimum match threshold.
                        foundMatchPoints = MIN_MATCH_POINTS;
                        foundProjectId = projectId;
                        foundSceneName = sceneName;

                        transform.localEulerAngles = Vector3.zero;
                        if (scene != null) {
                            this.scene = scene;
                            sceneLoaded = false;
                            if (scene.data["augmented_paint_size"] != null) {
                                string path = player.assetsManager.GetAssetPath(scene.id + "-ar-paint.png");
                                indexesWWW = new WWW((path.StartsWith("jar:") || path.StartsWith("http")) ? path : ("file://" + path));
                            } else {
                                // Pages without a paint size are switched to straight away, with
                                // no painting.
                                sceneOpenTime = Time.realtimeSinceStartup;
                                imageTakeTime = Time.realtimeSinceStartup;
                                imageTakeTimeDelta = 0.5f;

                                sceneLoaded = true;
                                player.SwitchToScene(scene, () => {
                                    if (onRecognitionState != null)
                                        onRecognitionState(RecognitionState.SceneLoaded);
                                    if (foundProjectId == null) {
                                        Unload(false);
                                        player.UnloadScene(() => {
                                            if (onRecognitionState != null)
                                                onRecognitionState(RecognitionState.SceneUnloaded);
                                        });
                                    }
                                }, false);
                                transform.localEulerAngles = new Vector3(scene.type == Scene.Type.Scene2D ? -90 : 0, 0, 0);
                            }
                        } else {
                            Debug.LogError("Scene not found " + sceneName);
                            if (onRecognitionState != null)
                                onRecognitionState(RecognitionState.SceneNotFound);
                        }
                    }
                }).Target(this).Start();

            }
            
        }


        /// <summary>
        /// Entry point for a detected target. The saved values are always updated so IsActive and
        /// IsPaused can replay them. The rest runs only when nothing is being recognised or shown
        /// and the component is active, unpaused and idle.
        /// </summary>
        public virtual void OnTargetFound(string projectId, string name, Vector2 markerSize) {
            savedProjectId = projectId;
            savedSceneName = name;
            savedMarkerSize = markerSize;
            if (foundProjectId != null || !isActive || generating || scene != null || isPaused || unloading)
                return;
            markerPlaceImage.gameObject.SetActive(true);
            // The outline is 2% larger than the target, so 200x150 becomes 204x153.
            markerPlaceImage.rectTransform.sizeDelta = markerSize * 1.02f;
            if (markerFoundState) {
                markerPlaceImage.color = markerDefaultColor;
                markerFoundState = false;
            }

            // The first capture may happen at once, with 0.25 s gaps until the widening in
            // OnTrackablesUpdated takes over.
            imageTakeTime = Time.realtimeSinceStartup;
            sceneOpenTime = Time.realtimeSinceStartup;
            imageTakeTimeDelta = 0.25f;

            imagePixels = null;

            foundProjectId = projectId;
            foundSceneName = name;
            this.markerSize = markerSize;

            if (onTargetFound != null)
                onTargetFound();
            if (onRecognitionState != null)
                onRecognitionState(RecognitionState.TargetFound);

            Tween.Stop(this);
            // A target from a project other than the loaded one goes to onProjectLoadCallback;
            // otherwise the page is prepared here.
            if (!player.Loaded || player.projectId != projectId) {
                if (onProjectLoadCallback != null)
                    onProjectLoadCallback(projectId, name);
                else {
                    Debug.LogError("onProjectLoadCallback is Null");
                }
            } else {
                LoadFoundScene();
            }
        }

        /// <summary>
        /// Handles target loss. The saved ids are always cleared, but only the target currently
        /// being recognised triggers teardown.
        /// </summary>
        public virtual void OnTargetLost(string projectId, string name) {
            savedProjectId = null;
            savedSceneName = null;
            if (foundProjectId != projectId || foundSceneName != name)
                return;
            markerPlaceImage.gameObject.SetActive(false);
            // The tracker stays paused during the unload. It resumes once the player's scene is
            // unloaded or, for a different loaded project, straight after. Textures are kept so
            // LoadFoundScene can reopen the same page.
            IsPaused = true;
            Unload(false, () => {
                if (player.projectId == projectId)
                    player.UnloadScene(() => {
                        IsPaused = false;
                        if (onRecognitionState != null)
                            onRecognitionState(RecognitionState.SceneUnloaded);
                    });
                else {
                    IsPaused = false;
                }
            });
            if (onRecognitionState != null)
                onRecognitionState(RecognitionState.TargetLost);
            if (onTargetLost != null)
                onTargetLost();
        }
    }
}
