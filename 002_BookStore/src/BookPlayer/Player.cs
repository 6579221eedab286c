/*
 * Loads a converted book project from a path, plays its pages and popups, and tears everything
 * down again, and it is reachable by other components through the static instance. Load is
 * asynchronous: assetsManager reads the project data, the converter version and locale are
 * checked, a Project is built, its assets and HUD scene are loaded, and then the start page, main
 * menu or augmented-reality mode is chosen. Two flags order the work: busy covers a whole Load or
 * Unload, and loading covers a single scene or popup transition. Most entry points return early or
 * wait while the relevant flag is set. Page changes go through SwitchToScene, which hands the
 * transition to SceneSwitch and records progress in the state Hashtable so a later Load can resume
 * there.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace BookPlayer
{
	public class Player : SettingsBehaviour
	{
		/// <summary>
		/// The converter_version read from project data must appear in this list; any other value
		/// makes Load unload and report UnsupportedVersion.
		/// </summary>
		public static readonly int[] SUPPORTED_CONVERTER_VERSIONS = { 0, 1, 2 };

		public static Player instance;
		public MaterialPool materialPool;
		public FlipBook.Book flipBookPrefab;
		public AugmentedReality augmentedRealityPrefab;
		public GameObject arFloorPrefab;
		public HUD hud;
		public HUD popupHud;
		public PopupCanvas popupCanvas;
		public SceneSwitch.Effect defaultSceneSwitchEffect;
		public PlayerStoreBinding playerStoreBinding;

		public AudioClip clickSound;
		public UnityEngine.Audio.AudioMixer audioMixer;
		public UnityEngine.Audio.AudioMixerGroup sceneAudioGroup;
		public UnityEngine.Audio.AudioMixerGroup popupAudioGroup;

		public Font[] fonts;

		[NonSerialized]
		public string projectId;
		[NonSerialized]
		public string path;
		[NonSerialized]
		public string locale = "default";

		[NonSerialized]
		public HashSet<BaseAddon> addons;
		[NonSerialized]
		public FlipBook.Book flipBook;
		[NonSerialized]
		public AugmentedReality augmentedReality;
		[NonSerialized]
		public SceneSwitch sceneSwitch;
		[NonSerialized]
		public AssetsManager assetsManager;
		[NonSerialized]
		public AudioManager audioManager;
		[NonSerialized]
		public RenderOrderManager renderOrderManager;
		[NonSerialized]
		public QualityManager qualityManager;
		[NonSerialized]
		public ScreenOrientationManager screenOrientationManager;

		[NonSerialized]
		public DateTime builtTime;
		/// <summary>
		/// Per-book progress keyed by "uuid", "pages", "current-page-index" and "read-pages"; Load
		/// reuses a passed-in table only when its uuid matches the project's.
		/// </summary>
		[NonSerialized]
		public Hashtable state;

		[NonSerialized]
		public bool readMyself;
		/// <summary>
		/// True while a scene switch or popup show/hide runs; Unload polls it through
		/// WaitLoadingToFinish before stopping scenes.
		/// </summary>
		[NonSerialized]
		public bool loading;
		/// <summary>
		/// True for a whole Load, Unload or locale reload; Load refuses to start while it is set,
		/// and Unload defers itself in one-second steps until it clears.
		/// </summary>
		[NonSerialized]
		public bool busy;

		/// <summary>
		/// Set by Load when this project created or reactivated the AR object, so that Unload shuts
		/// AR down; it stays false when AR was already active and is left running.
		/// </summary>
		[NonSerialized]
		public bool disableAugmentedReality = false;

		/// <summary>
		/// When true, SwitchToScene skips the paid-scene purchase check.
		/// </summary>
		[NonSerialized]
		public bool developerMode;

		private Scene currentPopup;
		private Scene currentScene;

		private ScreenOrientationManager.ScreenOrientation initialScreenOrientation;

		/// <summary>
		/// Registers the static instance and adds the helper components that were not assigned
		/// beforehand; the audio and assets managers are added later, in Initialize.
		/// </summary>
		private void Awake()
		{
			addons = new HashSet<BaseAddon>();
			instance = this;

			if (sceneSwitch == null)
			{
				sceneSwitch = this.gameObject.AddComponent<SceneSwitch>();
				sceneSwitch.player = this;
			}

			if (renderOrderManager == null)
			{
				renderOrderManager = this.gameObject.AddComponent<RenderOrderManager>();
			}

			if (qualityManager == null)
			{
				qualityManager = new QualityManager();
			}

			if (screenOrientationManager == null)
			{
				screenOrientationManager = this.gameObject.AddComponent<ScreenOrientationManager>();
			}
		}

		private bool loaded;
		/// <summary>
		/// Stays false whenever project is null, even if the flag was set.
		/// </summary>
		public bool Loaded { get { return project != null && loaded; } set { loaded = value; } }

		public void Load(string id, string path, Action onComplete = null, Action<Error> onFail = null, Hashtable state = null)
		{
			// Only one project is handled at a time: a second Load while one is loaded or loading
			// fails at once with FailedToLoad and changes nothing.
			if (project != null || busy)
			{
				if (onFail != null)
				{
					onFail(Error.FailedToLoad);
				}
				return;
			}

			projectId = id;
			this.path = path;

			busy = true;
			Initialize();

			hud.Loading = true;

			// Remembered so Unload can restore the screen orientation the project may have
			// changed.
			initialScreenOrientation = screenOrientationManager.Orientation;

			// The first callback receives the project's decoded data; the second is the failure
			// path, which only clears the flags because no project exists yet.
			assetsManager.Initialize(path, (data) =>
			{
				if (Array.IndexOf(SUPPORTED_CONVERTER_VERSIONS, data.Get<int>("converter_version")) < 0)
				{
					hud.Loading = false;
					busy = false;
					Unload(() =>
					{
						Debug.LogError("Unsupported converter version");
						if (onFail != null)
						{
							onFail(Error.UnsupportedVersion);
						}
					});
				}
				else
				{
					// The project's "locale" overrides the current one, but it is kept only if
					// listed in "locales"; a missing list or an unlisted value falls back to
					// "default". Example: "fr" with locales ["en","de"] ends as "default".
					locale = data.Get("locale", locale);
					var locales = data.Get<System.Collections.ArrayList>("locales");
					bool found = false;
					if (locales != null)
					{
						foreach (string l in locales)
						{
							if (l == locale)
							{
								found = true;
								break;
							}
						}
					}
					if (!found)
					{
						locale = "default";
					}

					builtTime = data.Get("built_at", new DateTime());

					audioManager.Set("tips", false);

					// A saved state is reused only when no state is missing and its uuid matches
					// this project's; otherwise progress starts fresh with just the uuid recorded.
					if (state == null || state.Get<string>("uuid") != data.Get<string>("uuid"))
					{
						this.state = new Hashtable();
						this.state["uuid"] = data.Get<string>("uuid");
					}
					else
					{
						this.state = state;
					}

					// Ids of the scenes that were enabled when the state was saved; they are
					// applied below only when resuming at a saved page.
					var activeScenes = this.state.Get<int[]>("pages");

					transform = this.gameObject.transform;
					project = CreateChild<Project>(data);

					if (project.pages != null && project.pages.Length > 0)
					{
						// A flip-book is created only for 3D projects that are not augmented
						// reality.
						if (project.Is3D && !project.IsAugmentedReality)
						{
							flipBook = this.CreateInstance<FlipBook.Book>(flipBookPrefab);
							flipBook.player = this;
						}

						sceneSwitch.Initialize();
						hud.Initialize();

						// Project assets load first, then the HUD scene's assets; the HUD scene is
						// started with its camera disabled, and UpdateHudState later enables it
						// per page.
						assetsManager.Load(project, () =>
						{
							assetsManager.Load(project.hudScene, () =>
							{
								hud.Loading = false;

								if (project.hudScene != null)
								{
									project.hudScene.PreparePlaying();

									project.hudScene.gameObject.SetActive(true);
									project.hudScene.sceneCamera.renderCamera.enabled = false;

									project.hudScene.StartPlaying();
								}

								// The start page is the saved index, or -1. A non-empty saved page
								// name wins over it; if no page has that name, FindIndex gives -1
								// and the book opens at the main menu or page 0, like a fresh
								// start.
								int currentIndex = this.state.GetInt("current-page-index", -1);
								if (state != null)
								{
									string pageName = state.Get<string>("current-page-name");
									if (!string.IsNullOrEmpty(pageName))
									{
										currentIndex = Array.FindIndex(project.pages, (p) => p.data.Get<string>("name") == pageName);
									}
								}

								// AR projects switch to no page here; onComplete is called
								// directly once AR is set up.
								if (project.IsAugmentedReality)
								{
									if (augmentedReality == null)
									{
										augmentedReality = this.CreateInstance<AugmentedReality>(augmentedRealityPrefab);
										augmentedReality.player = this;
										augmentedReality.LoadProjectMarkers();

										augmentedReality.transform.SetParent(null);
										DontDestroyOnLoad(augmentedReality.gameObject);
										disableAugmentedReality = true;
									}
									else if (!augmentedReality.IsActive)
									{
										augmentedReality.IsActive = true;
										augmentedReality.IsPaused = false;
										augmentedReality.LoadProjectMarkers();

										disableAugmentedReality = true;
									}
									else
									{
										disableAugmentedReality = false;
									}

									if (onComplete != null)
									{
										onComplete();
									}
								}
								else if (currentIndex < 0)
								{
									if (project.mainMenuScene != null)
									{
										SwitchToMainMenu(onComplete);
									}
									else
									{
										SwitchToPage(0, onComplete);
									}
									
								}
								else
								{
									if (activeScenes != null)
									{
										foreach (Scene s in project.scenes)
										{
											s.isEnabled = Array.IndexOf(activeScenes, s.id) >= 0;
										}
										project.UpdatePages();
									}
									SwitchToPage(currentIndex, onComplete);
								}
								
								// Loaded becomes true only here, after both asset loads have
								// completed.
								this.data = data;

								this.Loaded = true;

								busy = false;

								Resources.UnloadUnusedAssets();
								System.GC.Collect();
							}, null, null);
						});
					}
					else
					{
						// A project with no pages is torn down and reported as InvalidProject.
						hud.Loading = false;
						busy = false;
						Unload(() =>
						{
							if (onFail != null)
							{
								onFail(Error.InvalidProject);
							}
						});
					}
				}
			}, () =>
			{
				hud.Loading = false;
				busy = false;
				if (onFail != null)
				{
					onFail(Error.FailedToLoad);
				}
			});
		}

		/// <summary>
		/// Resets per-project references before each Load; the audio and assets managers are
		/// created once and reused, but re-initialized every time.
		/// </summary>
		protected override void Initialize()
		{
			instance = this;
			player = this;

			currentScene = null;
			currentPopup = null;

			loaded = false;

			if (audioManager == null)
			{
				audioManager = gameObject.AddComponent<AudioManager>();
				audioManager.player = this;
			}

			audioManager.Initialize();

			if (assetsManager == null)
			{
				assetsManager = gameObject.AddComponent<AssetsManager>();
				assetsManager.player = this;
			}

			base.Initialize();
		}

		public void Unload(Action onComplete = null)
		{
			// Unload cannot overlap a Load or another Unload; it re-queues itself after one second
			// until busy clears, so the request is deferred rather than dropped.
			if (busy)
			{
				Tween.Delay(1.0f, () =>
				{
					Unload(onComplete);
				}).Start();
				return;
			}

			// With nothing loaded, the call completes immediately, so repeated Unload calls simply
			// finish.
			if (project == null)
			{
				if (onComplete != null)
				{
					onComplete();
				}
				return;
			}

			busy = true;

			// The order matters: AR is shut down first, any running transition is allowed to
			// finish before scenes are stopped, and a second wait of at least one frame runs
			// before the project objects are destroyed.
			DisableAugmentedReality(() =>
			{
				StartCoroutine(WaitLoadingToFinish(() =>
				{
					if (currentPopup != null)
					{
						currentPopup.StopPlaying();
					}

					if (currentScene != null)
					{
						currentScene.StopPlaying();
					}
					
					StartCoroutine(WaitLoadingToFinish(() =>
					{
						// Managers release their content before the project object is destroyed,
						// and then every per-project field is reset so the next Load starts from
						// scratch.
						project.gameObject.SetActive(false);

						screenOrientationManager.Orientation = initialScreenOrientation;

						Tween.Stop("hud-panel");

						renderOrderManager.RemoveAll();
						materialPool.RemoveAll();
						audioManager.RemoveAll();
						audioManager.RemoveEvents();
						assetsManager.UnloadAll();

						UnityEngine.Object.Destroy(project.gameObject);
						if (flipBook != null)
						{
							UnityEngine.Object.Destroy(flipBook.gameObject);
							flipBook = null;
						}
						project = null;
						currentPopup = null;
						currentScene = null;

						hud.Unload();
						UnloadSettings();

						popupCanvas.canvas.worldCamera = null;
						popupCanvas.gameObject.SetActive(false);
						popupCanvas.fadeCanvas.gameObject.SetActive(false);

						Loaded = false;
						projectId = null;

						addons.Clear();
						state = null;
						Components.MeshComponent.ClearCache();

						System.GC.Collect();
						Resources.UnloadUnusedAssets();

						busy = false;

						if (onComplete != null)
						{
							onComplete();
						}
					}));
				}));
			});
		}

		/// <summary>
		/// Always waits at least one frame, then polls loading every frame and calls onComplete
		/// once it is false.
		/// </summary>
		private IEnumerator WaitLoadingToFinish(Action onComplete)
		{
			yield return null;

			while (loading)
			{
				yield return null;
			}
			
			onComplete();
		}

		private void DisableAugmentedReality(Action onComplete)
		{
			// AR is shut down only when Load marked it and it is still active; otherwise
			// onComplete runs at once.
			if (disableAugmentedReality && augmentedReality != null && augmentedReality.gameObject.activeSelf)
			{
				// Cleared before unloading so that a second call does not unload AR again.
				disableAugmentedReality = false;
				
				augmentedReality.Unload(true, () =>
				{
					augmentedReality.ClearAll();
					augmentedReality.IsActive = false;
					augmentedReality.IsPaused = false;
					if (onComplete != null)
					{
						onComplete();
					}
				});
			}
			else
			{
				if (onComplete != null)
				{
					onComplete();
				}
			}
		}

		public enum Error
		{
			FailedToLoad,
			InvalidProject,
			UnsupportedVersion,
		}

		public int GetCurrentPageIndex()
		{
			// Gives -1 when currentScene is null or not one of project.pages; project must be
			// non-null.
			return Array.IndexOf(project.pages, currentScene);
		}

		public Scene GetCurrentScene()
		{
			return currentScene;
		}

		public void SetCurrentScene(Scene scene)
		{
			if (project == null)
			{
				return;
			}

			// Null is accepted here, as UnloadScene uses it; in that case only the HUD is updated.
			currentScene = scene;

			UpdateHudState();

			int pageIndex = GetCurrentPageIndex();

			if (pageIndex >= 0)
			{
				playerStoreBinding.OpenScene(projectId, pageIndex, project.pages.Length);
				state["current-page-index"] = pageIndex;

				// Read pages grow as a set of scene ids: with [3,5], opening id 7 gives [3,5,7],
				// and reopening 5 leaves it unchanged.
				var readPages = state.Get<int[]>("read-pages");
				if (readPages == null)
				{
					readPages = new int[] { scene.id };
				}
				else if (Array.IndexOf(readPages, scene.id) < 0)
				{
					Array.Resize<int>(ref readPages, readPages.Length + 1);
					readPages[readPages.Length - 1] = scene.id;
				}
				state["read-pages"] = readPages;
			}
		}

		public Scene GetCurrentPage()
		{
			if (project == null)
			{
				return null;
			}
			int index = GetCurrentPageIndex();
			return index < 0 ? null : project.pages[index];
		}

		public Scene GetCurrentPopup()
		{
			if (project == null)
			{
				return null;
			}
			return currentPopup;
		}

		public bool IsFirstPage
		{
			get
			{
				// -1 also counts as the first page, so Previous is hidden when no page is shown.
				return GetCurrentPageIndex() <= 0;
			}
		}

		public bool IsLastPage
		{
			// With 10 pages, index 9 is last; -1 is never last.
			get { return project != null && GetCurrentPageIndex() >= project.pages.Length - 1; }
		}

		public bool HasHudScene
		{
			get
			{
				return project != null && project.hudScene != null;
			}
		}

		public event Action onStartSceneChange;
		public event Action onDoneSceneChange;

		public void PreviousPage()
		{
			// SwitchToPage(int) ignores out-of-range indices, so Previous on page 0 or Next on the
			// last page does nothing.
			SwitchToPage(GetCurrentPageIndex() - 1, null);
		}

		public void NextPage()
		{
			SwitchToPage(GetCurrentPageIndex() + 1, null);
		}

		public void SwitchToMainMenu(System.Action onComplete = null)
		{
			if (project.mainMenuScene != null)
			{
				SwitchToScene(project.mainMenuScene, onComplete);
			}
			else if(playerStoreBinding != null)
			{
				playerStoreBinding.SwitchBackToStore();
			}
		}

		public Scene SwitchToPage(string name, Action onComplete = null)
		{
			if (project != null)
			{
				// Matches the raw "name" entry; if none matches, scene is null, SwitchToScene
				// ignores it, and null is returned.
				var scene = Array.Find<Scene>(project.pages, p => (string)p.data["name"] == name);
				SwitchToScene(scene, onComplete);
				return scene;
			}
			return null;
		}

		public void SwitchToPage(int pageIndex, Action onComplete = null)
		{
			if (project != null && pageIndex >= 0 && pageIndex < project.pages.Length)
			{
				SwitchToScene(project.pages[pageIndex], onComplete);
			}
		}

		public void ShowPopup(Scene popupScene)
		{
			// Ignored during any transition, and the popup scene must have a popup part. The
			// current scene is paused in the first callback; in the second, the popup becomes
			// current and its HUD button is enabled.
			if (project == null || loading || popupScene == null || popupScene.popup == null)
			{
				return;
			}

			loading = true;

			sceneSwitch.ShowPopup(popupScene, () =>
			{
				if (currentScene != null)
				{
					currentScene.IsPaused = true;
				}
			}, () =>
			{
				currentPopup = popupScene;

				player.hud.popupButtons.SetEnabled(currentPopup.id);

				loading = false;
			});
		}

		public void HidePopup()
		{
			HidePopup(null);
		}

		public void HidePopup(Action onComplete, bool complete = false)
		{
			if (project != null && currentPopup != null && !loading)
			{
				loading = true;

				if (complete)
				{
					player.hud.popupButtons.SetPassed(currentPopup.id);
				}

				// Captured because currentPopup is cleared right after the hide is started, before
				// its callbacks run.
				Scene popup = currentPopup;
				sceneSwitch.HidePopup(currentPopup, () =>
				{
					if (currentScene != null)
					{
						currentScene.IsPaused = false;
					}
				}, () =>
				{
					loading = false;

					if (currentScene != null)
					{
						// Finds the first active PopupAction in the current scene that opened this
						// popup, completes or stops it as requested, and fires its "Close"
						// relations; input is then routed back to the page.
						foreach (var action in currentScene.allSceneActions)
						{
							if (action is Actions.PopupAction)
							{
								var popupAction = (Actions.PopupAction)action;
								if (popupAction.sceneId != popup.id)
								{
									continue;
								}

								if (popupAction.isActive)
								{
									if (complete)
									{
										popupAction.Complete();
									}
									else
									{
										popupAction.Stop();
									}
									popupAction.InvokeRelations("Close");
									break;
								}
							}
						}

						SetGlobalRaycasterScene(currentScene);
					}
				});
				currentPopup = null;
			}
		}

		public void UnloadScene(Action onComplete = null)
		{
			// When the transition cannot start, onComplete is still called so that callers are not
			// left waiting.
			if (project == null || loading || currentScene == null || busy)
			{
				if (onComplete != null)
				{
					onComplete();
				}
				return;
			}

			if (flipBook != null && flipBook.processing)
			{
				if (onComplete != null)
				{
					onComplete();
				}
				return;
			}

			if (onStartSceneChange != null)
			{
				onStartSceneChange();
			}

			loading = true;

			if (player.project.hudScene != null)
			{
				player.project.hudScene.HideHUDPanels();
			}

			// Switches from the current scene to none in the backward direction; currentScene is
			// cleared in the first callback.
			sceneSwitch.Switch(currentScene, null, SceneSwitch.Direction.Backward, () =>
			{
				SetCurrentScene(null);
			}, () =>
			{
				loading = false;
				if (onDoneSceneChange != null)
				{
					onDoneSceneChange();
				}
				if (onComplete != null)
				{
					onComplete();
				}
			});
		}

		public void SwitchToScene(Scene scene, Action onComplete = null, bool updatePages = false)
		{
			// Requests made during another transition, for the current scene, or while
			// flipBook.processing is set are dropped without calling onComplete.
			if (project == null || scene == null || scene == currentScene || loading)
			{
				return;
			}

			if (flipBook != null && flipBook.processing)
			{
				return;
			}

			if (!developerMode)
			{
				// A paid scene opens only after purchase; otherwise the purchase popup is shown
				// instead. If the project has no purchase popup, the page opens anyway.
				if (scene.paidScene && !player.playerStoreBinding.IsBookPurchased() && project.purchasePopup != null)
				{
					this.ShowPopup(project.purchasePopup);
					return;
				}
			}

			// A pending locale change is applied only when the target is a page: the whole project
			// is reloaded under the new locale, with the saved state and the target page index,
			// behind a screen fade.
			if (Actions.ChangeLocaleAction.Locale != null)
			{
				if (Actions.ChangeLocaleAction.Locale != locale)
				{
					int index = Array.IndexOf(project.pages, scene);
					if (index >= 0)
					{
						locale = Actions.ChangeLocaleAction.Locale;
						Actions.ChangeLocaleAction.Locale = null;

						state["current-page-index"] = index;

						var effect = sceneSwitch.GetEffect<SceneSwitchEffects.ScreenFadeEffect>();
						effect.newScene = scene;

						busy = true;

						Action afterLoad = () =>
						{
							busy = true;
							effect.PostProcess(() =>
							{
								busy = false;
								if (onComplete != null)
								{
									onComplete();
								}
							});
						};

						effect.PreProcess(() =>
						{
							effect.Process(() =>
							{
								// busy is cleared before Unload, which would otherwise keep
								// deferring itself; afterLoad runs on both success and failure so
								// the fade's PostProcess still finishes.
								busy = false;
								string id = projectId;
								Hashtable savedState = state;
								Unload(() =>
								{
									Load(id, path, afterLoad, (error) =>
									{
										afterLoad();
									}, savedState);
								});
							});
						});
						return;
					}
				}
			}

			if (onStartSceneChange != null)
			{
				onStartSceneChange();
			}

			loading = true;

			if (player.project.hudScene != null)
			{
				player.project.hudScene.HideHUDPanels();
			}

			// The direction comes from order in project.scenes: if the target appears before the
			// current scene, it is Backward, otherwise Forward. Example: with [A,B,C], going from
			// C to A is Backward, and going from A to C is Forward.
			var dir = SceneSwitch.Direction.Forward;
			if (currentScene != null)
			{
				for (int i = 0; i < project.scenes.Length; ++i)
				{
					if (project.scenes[i] == scene)
					{
						dir = SceneSwitch.Direction.Backward;
						break;
					}
					else if (project.scenes[i] == currentScene)
					{
						break;
					}
				}
			}

			sceneSwitch.Switch(currentScene, scene, dir, () =>
			{
				SetCurrentScene(scene);

				// When asked, the page list is rebuilt after the new scene has become current.
				if (updatePages)
				{
					project.UpdatePages();
				}

			}, () =>
			{
				loading = false;

				if (onDoneSceneChange != null)
				{
					onDoneSceneChange();
				}

				if (onComplete != null)
				{
					onComplete();
				}
			});
		}

		/// <summary>
		/// The HUD camera renders only over scenes whose type is neither HUD nor MainMenu, and
		/// never with no scene; Previous and Next buttons are hidden on the first and last page.
		/// </summary>
		public void UpdateHudState()
		{
			if (project == null || project.hudScene == null)
			{
				return;
			}


			if (currentScene == null)
			{
				project.hudScene.sceneCamera.renderCamera.enabled = false;
			}
			else
			{
				bool visible = (currentScene.type != Scene.Type.HUD && currentScene.type != Scene.Type.MainMenu);

				project.hudScene.sceneCamera.renderCamera.enabled = visible;

				if (visible)
				{
					var buttons=player.project.hudScene.GetComponentsInChildren<Components.ButtonComponent>();

					foreach (var b in buttons)
					{
						if (b.type == Components.ButtonComponent.Type.Previous)
						{
							b.node.Visible = !player.IsFirstPage;
						}
						else if (b.type == Components.ButtonComponent.Type.Next)
						{
							b.node.Visible = !player.IsLastPage;
						}
					}
				}
			}
		}

		/// <summary>
		/// Points the flip-book's 2D ray camera and the AR camera raycaster at the given scene, so
		/// their hits go to it.
		/// </summary>
		public void SetGlobalRaycasterScene(Scene scene)
		{
			if (flipBook != null)
			{
				flipBook.cameraControl.rayCamera.GetComponent<Misc.PhysicsRaycaster2D>().scene = scene;
			}

			if (project != null && project.IsAugmentedReality && augmentedReality != null)
			{
				augmentedReality.cameraRaycaster.scene = scene;
			}
		}
	}
}
