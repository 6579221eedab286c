using BookPlayer;
using BookPlayer.Addons;
using BookPlayer.Misc;
using FlipBook;
using LaceTutorial;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Start
{
	/// <summary>
	/// The player scene's 3D and AR parts: the flip book prefab that 3D books open in, the AR
	/// camera rig prefab of AR books and the store's camera mode, the AR floor prefab, and the
	/// additive Unity scene "LaceTutorial-addon" that a book scene listing the addon
	/// "LaceTutorial" loads.
	/// </summary>
	public static partial class PlayerScene
	{
		public const string LaceTutorialAddon = "LaceTutorial-addon";

		static partial void AddPrefabs(Parts parts)
		{
			parts.player.flipBookPrefab = FlipBookPrefab();
			parts.player.augmentedRealityPrefab = AugmentedRealityPrefab();
			var floor = new GameObject("ARFloor");
			EngineLoop.MakePrefab(floor);
			parts.player.arFloorPrefab = floor;
		}

		/// <summary>
		/// FlipBook (Book) with CameraControl (Rotator / CameraWrapper / Camera, the ray camera) and
		/// Cover, whose mesh objects get their renderers from the Cover itself.
		/// </summary>
		static Book FlipBookPrefab()
		{
			var root = new GameObject("FlipBook");
			var book = root.AddComponent<Book>();
			var control = book.cameraControl = Child("CameraControl", root).AddComponent<CameraControl>();
			control.rotator = Child("Rotator", control.gameObject).transform;
			control.cameraWrapper = Child("CameraWrapper", control.rotator.gameObject).transform;
			// At the top view, as the prefab holds it: Awake's CameraView.Top is already the view and moves nothing.
			control.cameraWrapper.position = new Vector3(0, 71.7f, -2.9f);
			control.cameraWrapper.LookAt(new Vector3(0, 1.7f, -2.9f));
			var camera = Child("Camera", control.cameraWrapper.gameObject);
			control.cameraTransform = camera.transform;
			control.rayCamera = camera.AddComponent<Camera>();
			camera.AddComponent<PhysicsRaycaster2D>();

			var cover = control.cover = Child("Cover", root).AddComponent<Cover>();
			cover.coverMaterials = Materials(5);
			cover.pagesMaterials = Materials(3);
			cover.flippingPageMaterials = Materials(2);
			cover.coverShadow = Shadow("CoverShadow", cover.gameObject);
			cover.shadow = Shadow("Shadow", cover.gameObject);
			cover.coverGameObject = Child("CoverMesh", cover.gameObject);
			cover.leftPageGo = Child("LeftPage", cover.gameObject);
			cover.rightPageGo = Child("RightPage", cover.gameObject);
			cover.pagesGo = Child("Pages", cover.gameObject);
			cover.flippingPageGo = Child("FlippingPage", cover.gameObject);
			EngineLoop.MakePrefab(root);
			return book;
		}

		static Material[] Materials(int count)
		{
			var materials = new Material[count];
			for (int i = 0; i < count; i++)
			{
				materials[i] = new Material(Shader.Find("BookPlayer/Default"));
			}
			return materials;
		}

		static Transform Shadow(string name, GameObject parent)
		{
			var go = Child(name, parent);
			go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("BookPlayer/Shadow"));
			return go.transform;
		}

		/// <summary>
		/// AugmentedReality with ARCamera (vuforiaBehaviour, 150 units above the marker looking
		/// down) holding the Camera (arCam, with the raycaster) and its BackgroundPlane, and the
		/// marker frame (an Image on a canvas, hidden).
		/// </summary>
		static AugmentedReality AugmentedRealityPrefab()
		{
			var root = new GameObject("AugmentedReality");
			var ar = root.AddComponent<AugmentedReality>();
			ar.vuforiaBehaviour = Child("ARCamera", root).transform;
			ar.vuforiaBehaviour.localPosition = new Vector3(0, 150, 0);
			ar.vuforiaBehaviour.localEulerAngles = new Vector3(90, 0, 0);
			var camera = Child("Camera", ar.vuforiaBehaviour.gameObject);
			ar.arCam = camera.AddComponent<Camera>();
			ar.cameraRaycaster = camera.AddComponent<PhysicsRaycaster2D>();
			ar.backgroundPlane = Child("BackgroundPlane", camera).transform;
			ar.backgroundPlane.localEulerAngles = new Vector3(270, 0, 0);
			var canvas = Child("Canvas", root);
			canvas.AddComponent<Canvas>();
			ar.markerPlaceImage = Child("MarkerPlace", canvas).AddComponent<Image>();
			ar.markerPlaceImage.gameObject.SetActive(false);
			EngineLoop.MakePrefab(root);
			return ar;
		}

		/// <summary>
		/// The lace tutorial: the boot and ship models (animated by ThreeDViewerAnimation), the
		/// window with the model viewer, its hand hint and the forward, backward and close
		/// buttons, the fade screen and the narration.
		/// </summary>
		internal static void BuildLaceTutorial()
		{
			var addon = new GameObject("LaceTutorial").AddComponent<LaceTutorialAddon>();
			GameObject go = addon.gameObject;
			addon.audioSource = go.AddComponent<AudioSource>();
			addon.stepsAudio = Clip("steps");
			addon.forwardAudio = Clip("forward");
			addon.backwardAudio = Clip("backward");
			addon.lookAudio = Clip("look");
			addon.bootMaterial = new Material(Shader.Find("Standard"));
			addon.shipMaterial = new Material(Shader.Find("Standard"));
			addon.bootTextures = new[] { Texture("boot1"), Texture("boot2") };
			addon.shipTextures = new[] { Texture("ship1"), Texture("ship2") };

			var models = Child("Models", go);
			models.AddComponent<Animator>();
			addon.animator = models.AddComponent<ThreeDViewerAnimation>();
			addon.animator.animator = models.GetComponent<Animator>();
			addon.bootGo = Child("Boot", models);
			addon.bootGo.AddComponent<MeshRenderer>().sharedMaterial = addon.bootMaterial;
			addon.shipGo = Child("Ship", models);
			addon.shipGo.AddComponent<MeshRenderer>().sharedMaterial = addon.shipMaterial;

			addon.window = Child("Window", go);
			addon.window.AddComponent<Canvas>();
			addon.viewer = Child("Viewer", addon.window).AddComponent<ThreeDViewer>();
			addon.viewer.cam = Child("ModelCamera", go).AddComponent<Camera>();
			addon.viewer.target = models.transform;
			addon.viewer.hand = Child("Hand", addon.viewer.gameObject).AddComponent<Image>();
			addon.viewer.hand.gameObject.SetActive(false);
			addon.forwardButton = HoldButton("BtnForward", addon.window, () => addon.animator.Play(1f), addon.animator.StopForward);
			addon.backwardButton = HoldButton("BtnBackward", addon.window, () => addon.animator.Play(-1f), addon.animator.StopBackward);
			Child("BtnClose", addon.window).AddComponent<Button>().onClick.AddListener(addon.Close);
			addon.window.SetActive(false);

			var fade = Child("Fade", go);
			fade.AddComponent<Canvas>();
			addon.fadeScreen = fade.AddComponent<CanvasGroup>();
			fade.SetActive(false);
		}

		// 0.5 s of silence.
		internal static AudioClip Clip(string name)
		{
			return AudioClip.Create(name, 22050, 1, 44100, false);
		}

		static Texture2D Texture(string name)
		{
			return new Texture2D(4, 4) { name = name };
		}

		// Plays while held: press calls down, release calls up.
		static Transform HoldButton(string name, GameObject parent, UnityEngine.Events.UnityAction down, UnityEngine.Events.UnityAction up)
		{
			var trigger = Child(name, parent).AddComponent<EventTrigger>();
			var press = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown, callback = new EventTrigger.TriggerEvent() };
			press.callback.AddListener(e => down());
			var release = new EventTrigger.Entry { eventID = EventTriggerType.PointerUp, callback = new EventTrigger.TriggerEvent() };
			release.callback.AddListener(e => up());
			trigger.triggers.Add(press);
			trigger.triggers.Add(release);
			return trigger.transform;
		}
	}
}
