/*
 * Loads a book project's asset index and streams its assets on demand. It counts references per
 * resource so an asset is freed once no scene or project still needs it. Initialize must run
 * first: it decodes the project data and builds the file set and the group-to-bundle map, and only
 * then can GetResource turn keys into files by trying the platform's extensions in order.
 * Components call Register to tie callbacks to a key under their scene or project id, and Load or
 * SwitchScene then gathers those keys and runs the LoadResources coroutine, which downloads with
 * retries and notifies every callback. A release that would free a resource while a load runs is
 * queued and finished in Update.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using BookPlayer.Components;
using Hashtable = System.Collections.Hashtable; 

namespace BookPlayer {
	
	public class AssetsManager : MonoBehaviour {
		/// <summary>
		/// Seconds a download may run before its progress is compared with the last check; if
		/// nothing moved over that span the request is restarted.
		/// </summary>
		private const float TIMEOUT = 10;
		
		/// <summary>
		/// Unknown marks a key that matched no file, which makes GetResource return null without
		/// caching anything.
		/// </summary>
		public enum Type { Unknown = 0, Binary, Image, ExternalImage, ExternalAudio, Audio, Bundle, LZFCompressedData };
		
		private class AssetType {
			public string extension;
			public Type type;
			public AssetType(Type type, string extension) {
				this.type = type;
				this.extension = extension;
			}
		}

		/// <summary>
		/// Registration record tying one callback to its scope id and resource; Register returns
		/// this same object, and it sits both in the resource's list and in its component's list.
		/// </summary>
		private abstract class BaseCallback {
			public int scope;
			public Resource resource;
			public abstract void Invoke();
		}
		
		private class Callback<T> : BaseCallback where T : class {
			public Action<T> callback;
			
			/// <summary>
			/// The callback gets null when the resource holds nothing, as after Unload. Otherwise
			/// it gets the asset if that is a T, the raw bytes when T is byte[], or the decoded
			/// table when T is Hashtable; if none of these match, the callback is not called at
			/// all.
			/// </summary>
			public override void Invoke() {
				if(resource.asset == null && resource.data == null && resource.objectData == null)
					callback(null);
				else if(resource.asset is T)
					callback(resource.asset as T);
				else if(typeof(T) == typeof(byte[]))
					callback(resource.data as T);
				else if(typeof(T) == typeof(Hashtable))
					callback(resource.objectData as T);
			}
		}

		/// <summary>
		/// One entry per key, or per bundle group. referenceCount counts loads taken by scopes, not
		/// registrations, and the loading and loaded flags carry download state across
		/// LoadResources runs.
		/// </summary>
		private class Resource {
			public Type type;
			public Bundle bundle;
			public List<BaseCallback> callbacks = new List<BaseCallback>();
			public ImageLoader.Texture textureLoader;
			public OpusAudioClip opusLoader;
			public string key;
			public string tag;
			public string filename;
			public int referenceCount;
			public UnityEngine.Object asset;
			public byte[] data;
			public object objectData;
			public AssetBundle assetBundle;
			public WWW www;
			public bool loaded, loading;
			public string path;
			public int triesCount;
			public float timeout;
			/// <summary>
			/// Starting at -1, which no real progress equals, means the first timeout check only
			/// records progress and never triggers a retry.
			/// </summary>
			public float previousProgress = -1;
			
			public void Invoke() {
				callbacks.ForEach(c => { c.Invoke(); });
			}
		}

		/// <summary>
		/// An asset group: each member file name maps to it in bundleResources, and its resource is
		/// the single shared asset bundle download.
		/// </summary>
		private class Bundle {
			public string key;
			public Resource resource;
		}
		
		[NonSerialized]
		public Player player;
		
		public bool Loading { get; private set; }
		
		private string path;
		private Hashtable data;
		private HashSet<string> files;
		private Dictionary<string, Bundle> bundleResources;
		private List<Bundle> bundles;
		
		private ImageLoader imageLoader;
		
		/// <summary>
		/// Scope id to key to the number of registrations for that key in the scope; a scope's load
		/// or unload walks these keys.
		/// </summary>
		private Dictionary<int, Dictionary<string, int>> scopeDependencies = new Dictionary<int, Dictionary<string, int>>();
		private Dictionary<string, Resource> resources = new Dictionary<string, Resource>();
		/// <summary>
		/// Component instance id to its callbacks, so UnRegister(Component) can drop every
		/// registration the component made.
		/// </summary>
		private Dictionary<int, List<BaseCallback>> componentDependencies = new Dictionary<int, List<BaseCallback>>();
		
		/// <summary>
		/// Because GetResource takes the first existing extension, order decides between variants:
		/// on Android a key with both .mp3 and .ogg files resolves to the .mp3.
		/// </summary>
		private Dictionary<RuntimePlatform, AssetType[]> platformAssetTypes = new Dictionary<RuntimePlatform, AssetType[]> {
			// first of each array element used by default
			{ RuntimePlatform.OSXEditor, new AssetType[] { 
				new AssetType(Type.Audio, ".mp3"), 
				new AssetType(Type.Audio, ".wav"),
				new AssetType(Type.Audio, ".ogg"),
				new AssetType(Type.Image, ".png"),
				new AssetType(Type.Image, ".jpg"),
				new AssetType(Type.ExternalImage, ".webp"),
				new AssetType(Type.ExternalAudio, ".opus"),
				new AssetType(Type.Binary, ".bor"),
				new AssetType(Type.LZFCompressedData, ".borlzf"),
			}}, 
			{ RuntimePlatform.WindowsPlayer, new AssetType[] {
				new AssetType(Type.Audio, ".ogg"),
				new AssetType(Type.Audio, ".wav"),
				new AssetType(Type.Image, ".png"),
				new AssetType(Type.Image, ".jpg"),
				new AssetType(Type.ExternalImage, ".webp"),
				new AssetType(Type.ExternalAudio, ".opus"),
				new AssetType(Type.Binary, ".bor"),
				new AssetType(Type.LZFCompressedData, ".borlzf"),
			}},
			{ RuntimePlatform.Android, new AssetType[] { 
				new AssetType(Type.Audio, ".mp3"), 
				new AssetType(Type.Audio, ".wav"),
				new AssetType(Type.Audio, ".ogg"),
				new AssetType(Type.Image, ".png"),
				new AssetType(Type.Image, ".jpg"),
				new AssetType(Type.ExternalImage, ".webp"),
				new AssetType(Type.ExternalAudio, ".opus"),
				new AssetType(Type.Binary, ".bor"),
				new AssetType(Type.LZFCompressedData, ".borlzf"),
			}},
			{ RuntimePlatform.IPhonePlayer, new AssetType[] {
				new AssetType(Type.Audio, ".mp3"),
				new AssetType(Type.Audio, ".wav"),
				new AssetType(Type.Audio, ".ogg"),
				new AssetType(Type.Image, ".png"),
				new AssetType(Type.Image, ".jpg"),
				new AssetType(Type.ExternalImage, ".webp"),
				new AssetType(Type.ExternalAudio, ".opus"),
				new AssetType(Type.Binary, ".bor"),
				new AssetType(Type.LZFCompressedData, ".borlzf"),
			}}	
		};
		
		private AssetType[] assetTypes;
		
		/// <summary>
		/// Resources whose freeing release arrived while a load was running; Update completes them
		/// once loading ends.
		/// </summary>
		private List<Resource> deferredResourcesToUnload = new List<Resource>();
		
		public AssetsManager() {
		}
		
		/// <summary>
		/// Loading stays set while the project data loads. On success, files is filled from
		/// "files", and if "groups" exists each group gets a Bundle plus a Bundle-type resource
		/// with filename key + ".bundle". onComplete receives the decoded table; onFail runs when
		/// no bytes came or they did not decode to a Hashtable.
		/// </summary>
		public void Initialize(string path, Action<Hashtable> onComplete, Action onFail = null) {
			this.path = path;
			
			// Platforms without their own entry fall back to the OSXEditor list.
			if(!platformAssetTypes.TryGetValue(Application.platform, out assetTypes))
				// default for editor
				assetTypes = platformAssetTypes[RuntimePlatform.OSXEditor];
			
			Loading = true;
			data = null;
			
			StartCoroutine(LoadProjectData(bytes => {
				if(bytes != null) {
					data = BOR.Decode(bytes) as Hashtable;
					
					if(data != null) {
						// process file list
						var list = data["files"] as System.Collections.ArrayList;
						files = new HashSet<string>();
						foreach(string file in list) {
							files.Add(file);
						}
						
						// Created even when there are no groups, so GetResource's lookup always
						// has a map; bundles is then left unset.
						bundleResources = new Dictionary<string, Bundle>();
						var groups = data["groups"] as Hashtable;
						if(groups != null) {
							bundles = new List<Bundle>();
							foreach(System.Collections.DictionaryEntry entry in groups) {
								var bundle = new Bundle();
								bundle.key = (string)entry.Key;
								var groupFiles = (System.Collections.ArrayList)entry.Value;
								foreach(string key in groupFiles) {
									// A file listed in two groups ends up mapped to whichever
									// group is iterated last.
									bundleResources[key] = bundle;
								}
								bundles.Add(bundle);
								
								var res = new Resource();
								res.key = bundle.key;
								res.type = Type.Bundle;
								res.filename = bundle.key + ".bundle";
								resources[res.key] = res;
								bundle.resource = res;
							}
						}
					}
				}
				
				Loading = false;
				if(data != null)
					onComplete(data);
				else if(onFail != null)
					onFail();
			}));
		}
		
		/// <summary>
		/// Stopping every coroutine also aborts a running LoadResources, so Loading has to be
		/// cleared here by hand; in-flight downloads are disposed below.
		/// </summary>
		public void UnloadAll() {
			StopAllCoroutines();
			Loading = false;
			
			UnloadAllAddons();
			
			// clean up assets
			foreach(var entry in resources) {
				if(entry.Value.www != null)
					entry.Value.www.Dispose();
				if(entry.Value.referenceCount > 0) {
					// Forcing the count to 1 lets a single Unload call bring it to zero, unless
					// the resource is still flagged as loading, in which case Unload queues it
					// instead.
					entry.Value.referenceCount = 1;
					Unload(entry.Value);
				}
			}

			// remove all textures from cache
			imageLoader.ClearCache();
			
			resources.Clear();
			scopeDependencies.Clear();
			componentDependencies.Clear();
			bundles = null;
			files = null;
			data = null;
			path = null;
			
			Resources.UnloadUnusedAssets();
			GC.Collect();
		}

		/// <summary>
		/// ImageLoader serves ExternalImage resources and its cache is cleared in UnloadAll, so it
		/// must exist before either runs.
		/// </summary>
		void Awake() {
			imageLoader = gameObject.AddComponent<ImageLoader>();
		}
		
		void OnDestroy() {
			UnloadAll();
		}
		
		/// <summary>
		/// Returns the cached entry, or resolves the key by trying key + each extension in platform
		/// order, first among loose files and then among group members; the first hit sets filename
		/// and type. For example, "page1" with "page1.png" in files becomes an Image with filename
		/// "page1.png". Needs Initialize to have filled files and bundleResources.
		/// </summary>
		private Resource GetResource(string key) {
			Resource res = null;

			if(!resources.TryGetValue(key, out res)) {
				res = new Resource();
				res.key = key;
				res.type = Type.Unknown;

				foreach(AssetType assetType in assetTypes) {
					if(files.Contains(key + assetType.extension)) {
						res.filename = key + assetType.extension;
						res.type = assetType.type;
						break;
					} else if(bundleResources.TryGetValue(key + assetType.extension, out res.bundle)) {
						res.filename = key + assetType.extension;
						res.type = assetType.type;
						break;
					}
				}
				
				if(res.type == Type.Unknown)
					return null;
				
				resources[key] = res;
			}
			
			return res;
		}

		public void SetResourceTag(string key, string tag) {
			Resource res = GetResource(key);
			if(res != null)
				res.tag = tag;
		}
		
		/// <summary>
		/// Binds userData into a closure and forwards to the single-argument overload.
		/// </summary>
		public object Register<T, I>(Component component, string key, Action<T, I> onUpdate, I userData) where T : class {
			return Register<T>(component, key, result => { onUpdate(result, userData); });
		}
		
		/// <summary>
		/// Loads nothing: it only records the key in the scope's dependencies so a later Load or
		/// SwitchScene for that scope picks it up. It returns null for an empty key, a component
		/// with no known scope, or an unresolved key. Registering one key twice in a scope raises
		/// its count to 2.
		/// </summary>
		public object Register<T>(Component component, string key, Action<T> onUpdate) where T : class {

			if(String.IsNullOrEmpty(key))
				return null;
			
			int scope = GetScope(component);
			if(scope < 0)
				return null;
			
			Resource resource = GetResource(key);
			if(resource == null)
				return null;
			
			Callback<T> callback = new Callback<T>();
			callback.scope = scope;
			callback.resource = resource;
			callback.callback = onUpdate;
			
			resource.callbacks.Add(callback);
			
			Dictionary<string, int> dict = null;
			
			if(!scopeDependencies.TryGetValue(scope, out dict))
				scopeDependencies[scope] = dict = new Dictionary<string, int>();
			
			int count = 0;
			dict.TryGetValue(key, out count);
			
			count++;
			dict[key] = count;

			int instanceId = component.GetInstanceID();

			List<BaseCallback> callbacks;
			if(!componentDependencies.TryGetValue(instanceId, out callbacks))
				componentDependencies[instanceId] = callbacks = new List<BaseCallback>();
			
			callbacks.Add(callback);

			return callback;
		}
		
		/// <summary>
		/// Anything that is not a BaseCallback is cast to Component, so callers pass either a
		/// Register result or the component itself.
		/// </summary>
		public void UnRegister(object o) {
			if(o is BaseCallback)
				UnRegister((BaseCallback)o);
			else
				UnRegister((Component)o);
		}

		/// <summary>
		/// The component's entry is removed before its callbacks are released, and each callback
		/// then gives back its own scope count.
		/// </summary>
		private void UnRegister(Component component) {
			List<BaseCallback> callbacks;
			if(!componentDependencies.TryGetValue(component.GetInstanceID(), out callbacks))
				return;
			componentDependencies.Remove(component.GetInstanceID());
			
			callbacks.ForEach((callback)=>{ 
				UnRegister(callback);
			});
		}
		
		private void UnRegister(BaseCallback callback) {
			// A callback already unregistered (on its own or with its component) holds nothing.
			if(!callback.resource.callbacks.Remove(callback))
				return;
			// The scope's count for the key drops by one; reaching zero releases the scope's
			// reference through Unload.
			int scope = callback.scope;

			string key = callback.resource.key;
			
			Dictionary<string, int> dict;
			
			if(scopeDependencies.TryGetValue(scope, out dict)) {
				int count = 0;
				if(dict.TryGetValue(key, out count)) {
					count--;
					if(count > 0) {
						dict[key] = count;
					} else {
						// The scope's load took one reference for all its registrations of the
						// key, so only its last one gives it back.
						dict.Remove(key);
						Unload(callback.resource);
					}
				}
			}
		}
		
		// load/unload/memclear
		
		public void SwitchScene(Scene oldScene, Scene newScene, Action onComplete = null, Func<string, string, bool> loadCallback = null, Func<string, string, bool> unloadCallback = null) {

			// The new scene's keys are gathered first, and the old scene is released only after
			// their loads finish. A resource used by both scenes therefore gains its new reference
			// before losing the old one and never reaches zero in between.
			Dictionary<string, int> dependencies;
			
			var keys = new HashSet<string>();
			
			if(newScene != null && scopeDependencies.TryGetValue(newScene.id, out dependencies)) {
				foreach(var key in dependencies.Keys) {
					keys.Add(key);
				}
			}
			
			Action unloadOldScene = () => {
				if(oldScene != null && scopeDependencies.TryGetValue(oldScene.id, out dependencies)) {
					foreach(var key in dependencies.Keys) {
						Resource resource;
						if(resources.TryGetValue(key, out resource)) {
							// unloadCallback can keep a resource by key and tag; returning false
							// skips its release.
							if(unloadCallback == null || unloadCallback(key, resource.tag))
								Unload(resource);
						}
					}
				}
			};

			// Addon scenes are swapped before any resource starts loading.
			LoadSceneAddons(newScene);
			
			if(keys.Count == 0) {
				unloadOldScene();
				if(onComplete != null)
					onComplete();
				
			} else {
				StartCoroutine(LoadResources(keys, () => {
					unloadOldScene();
					if(onComplete != null)
						onComplete();
				}, loadCallback));
			}
		}
		
		/// <summary>
		/// Picks the texture format from a marker in the name: for example "bg-RGBh-1" gives
		/// RGB565, and a name with no marker gives RGBA32. The caller passes the key, not the file
		/// path.
		/// </summary>
		private TextureFormat GetTextureFormatByFileName(string path) {
			if(path.Contains("-A8-"))
				return TextureFormat.Alpha8;
			else if(path.Contains("-RGBAh-"))
				return TextureFormat.RGBA4444;
			else if(path.Contains("-RGBh-"))
				return TextureFormat.RGB565;
			return TextureFormat.RGBA32;
		}
		
		/// <summary>
		/// Loads every key registered under the project's id, with no filter, no addon switch and
		/// no audio reset.
		/// </summary>
		public void Load(Project project, Action onComplete) {
			var keys = new HashSet<string>();
			
			Dictionary<string, int> dependencies;
			
			if(scopeDependencies.TryGetValue(project.id, out dependencies)) {
				foreach(var key in dependencies.Keys) {
					keys.Add(key);
				}
			}
			
			if(keys.Count == 0) {
				if(onComplete != null)
					onComplete();
			} else {
				StartCoroutine(LoadResources(keys, onComplete, null));
			}
		}

		/// <summary>
		/// Releases one reference per registered key right away, then calls onComplete with no
		/// waiting.
		/// </summary>
		public void Unload(Project project, Action onComplete) {
			Dictionary<string, int> dependencies;
			
			if(scopeDependencies.TryGetValue(project.id, out dependencies)) {
				foreach(var key in dependencies.Keys) {
					Resource resource;
					if(resources.TryGetValue(key, out resource)) {
						Unload(resource);
					}
				}
			}
			if(onComplete != null)
				onComplete();
		}

		/// <summary>
		/// All audio is cleared before loading; with a null scene only onComplete runs.
		/// </summary>
		public void Load(Scene scene, Action onComplete = null, Func<string, string, bool> loadCallback = null, Func<string, string, bool> unloadCallback = null) {
			if(scene == null) {
				if(onComplete != null)
					onComplete();
				return;
			}
			player.audioManager.RemoveAll();
			SwitchScene(null, scene, onComplete, loadCallback, unloadCallback);
		}
		
		public void Unload(Scene scene, Action onComplete = null, Func<string, string, bool> loadCallback = null, Func<string, string, bool> unloadCallback = null) {
			if(scene == null) {
				if(onComplete != null)
					onComplete();
				return; // no scope resources
			}
			player.audioManager.RemoveAll();
			SwitchScene(scene, null, onComplete, loadCallback, unloadCallback);
		}
		
		/// <summary>
		/// Keys need existing resources entries, as Register creates; LoadResources skips unknown
		/// ones.
		/// </summary>
		public void Load(HashSet<string> keys, Action onComplete = null) {
			StartCoroutine(LoadResources(keys, onComplete, null));
		}
		
		public void Unload(HashSet<string> keys) {
			foreach(var key in keys) {
				Resource resource;
				if(resources.TryGetValue(key, out resource)) {
					Unload(resource);
				}
			}
		}
		
		public bool HasFileName(string filename) {
			return files != null && files.Contains(filename);
		}
		
		public string GetAssetPath(string key) {
			return path + "/" + key;
		}
		
		public void MemoryCleanup() {
			Resources.UnloadUnusedAssets();
			GC.Collect();
		}
		
		// helpers
		
		private int GetScope(Component component) {
			// -1 means the component type carries no scope, which makes Register return null.
			// Components use their node's scene id and behaviours their scene's id.
			int scope = -1;
			if(component is BaseComponent)
				scope = ((BaseComponent)component).node.scene.id;
			else if(component is Scene)
				scope = ((Scene)component).id;
			else if(component is Project)
				scope = ((Project)component).id;
			else if(component is BaseBehaviour)
				scope = ((BaseBehaviour)component).scene.id;
			
			return scope;
		}
		
		/// <summary>
		/// Releases one reference. At zero it frees the texture loader, then either releases the
		/// bundle's reference, destroys the asset, or unloads the asset bundle. It then clears all
		/// data and flags and invokes the callbacks, which therefore receive null. The Opus loader
		/// is unloaded only after those callbacks run.
		/// </summary>
		private void Unload(Resource resource) {
			if(resource.referenceCount == 0)
				return;	// already unloaded
			
			// While any load runs or this resource is in flight, a release that would free it is
			// queued; releases that only lower the count go through.
			if(Loading || resource.loading) {
				if (resource.referenceCount <= 1) {
					deferredResourcesToUnload.Add(resource);
					return;
				}
			}
			
			resource.referenceCount--;
			if(resource.referenceCount != 0)
				return; // still referenced
			
			if(resource.textureLoader != null) {
				resource.textureLoader.Unload();
				resource.textureLoader = null;
			}
			
			if(resource.bundle != null) {
				Unload(resource.bundle.resource);
			} else if(resource.asset != null && resource.opusLoader == null) {
				Destroy(resource.asset);
			} else if(resource.assetBundle != null) {
				resource.assetBundle.Unload(true);
				Destroy(resource.assetBundle);
				resource.assetBundle = null;
			}
			resource.objectData = null;
			resource.asset = null;
			resource.data = null;
			
			resource.loaded = false;
			resource.loading = false;
			
			resource.Invoke();

			if(resource.opusLoader != null) {
				resource.opusLoader.Unload();
				resource.opusLoader = null;
			}
		}

		/// <summary>
		/// The queue is walked backwards so RemoveAt never shifts unvisited entries; resources
		/// still loading stay queued for a later frame.
		/// </summary>
		void Update() {
			if(!Loading && deferredResourcesToUnload.Count > 0) {
				for(var i = deferredResourcesToUnload.Count - 1; i >= 0; i--) {
					var resource = deferredResourcesToUnload[i];

					if(!resource.loading) {
						Unload(resource);
						deferredResourcesToUnload.RemoveAt(i);

					}
				}
			}
		}

		/// <summary>
		/// Tries "out.datalzf" first and decompresses it, falling back to "out.data" on error. Each
		/// frame the HUD's loading progress is updated.
		/// </summary>
		IEnumerator LoadProjectData(Action<byte[]> onComplete) {
			string path = this.path + "/out.data";

			// Slow web style "file://" URLs won't access local files on some platforms, replace "file://" with a forward slash "/" which gets treated specially as an absolute path prefix.
			if (path[0] == '/' || path[1] == ':')
				path = "file://" + path;

			// use LZF compressed version for faster load, mainly on mobile devices
			var www = new WWW(path + "lzf");
			while (!www.isDone) {
				yield return new WaitForEndOfFrame();
				player.hud.LoadingProgress = www.progress;
			}
			
			if (www.error == null) {
				onComplete(Lzf.LZF.Decompress(www.bytes));
			} else {
				// if no lzf version found, try plain BOR
				www.Dispose();
				www = new WWW(path);
				while (!www.isDone) {
					yield return new WaitForEndOfFrame();
					player.hud.LoadingProgress = www.progress;
				}
				
				onComplete(www.bytes);
			}
			www.Dispose();
		}
		
		/// <summary>
		/// For a non-null scene, drops the current addons, then additively loads one scene named
		/// addon + "-addon" for each entry in the scene data's "addons" list.
		/// </summary>
		void LoadSceneAddons(Scene scene) {
			if(scene != null) {
				UnloadAllAddons();
				
				// load addons
				var addons = scene.data.Get<System.Collections.ArrayList>("addons", null);
				if(addons != null && addons.Count > 0) {
					foreach(string addon in addons)
						UnityEngine.SceneManagement.SceneManager.LoadScene(addon + "-addon", UnityEngine.SceneManagement.LoadSceneMode.Additive);
				}
			}
		}
		
		/// <summary>
		/// The addons are copied to a list before their objects are destroyed, then the player's
		/// collection is cleared. After that, every loaded scene ending in "-addon" other than the
		/// active one is unloaded.
		/// </summary>
		void UnloadAllAddons() {
			if(player.addons != null && player.addons.Count > 0) {
				var list = new List<BaseAddon>();
				foreach(var addon in player.addons)
					list.Add(addon);
				
				list.ForEach((o) => {
					Destroy(o.gameObject);
				});
				
				player.addons.Clear();
			}
			
			string activeSceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
			for(int i = 0; i < UnityEngine.SceneManagement.SceneManager.sceneCount; i++) {
				var scene = UnityEngine.SceneManagement.SceneManager.GetSceneAt(i);
				
				if(activeSceneName != scene.name && scene.name.EndsWith("-addon"))
					UnityEngine.SceneManagement.SceneManager.UnloadScene(scene.name);
			}
		}

		/// <summary>
		/// The first pass sorts each key. Unknown, in-flight or filtered keys are skipped, and
		/// already referenced ones just gain a reference and notify. Bundle members queue their
		/// bundle's download instead, external images go to ImageLoader, Opus audio is ready at
		/// once, and the rest become WWW downloads. The loop then polls once per frame until
		/// nothing is in flight, and finally bundle members are extracted from their loaded
		/// bundles.
		/// </summary>
		IEnumerator LoadResources(HashSet<string> keys, Action onComplete, Func<string, string, bool> loadCallback) {
			Loading = true;
			
			const int MAX_DOWNLOADS = 5;

			var loadingResources = new List<Resource>();
			var loadingBundleResources = new List<Resource>();
			var loadingAssetBundles = new List<AssetBundleRequest>();
			
			foreach(var key in keys) {
				Resource resource;
				
				if(!resources.TryGetValue(key, out resource) || resource == null)
					continue;
				
				// loaded or loading
				if(resource.loading) 
					continue;
				
				if(loadCallback != null && !loadCallback(resource.key, resource.tag))
					continue;
				
				// A key shared by the old and new scenes goes from 1 to 2 here, then back to 1
				// when SwitchScene releases the old scene.
				if(resource.referenceCount > 0) {
					resource.referenceCount++;
					resource.Invoke();
					continue;
				}
				
				if(resource.bundle != null) {
					loadingBundleResources.Add(resource);
					// Two members of one group share the bundle resource, so the second one finds
					// it already loading and queues no second download.
					resource = resource.bundle.resource;
				}
				
				if(resource.loading || resource.loaded)
					continue;
				
				string path = this.path + "/" + resource.filename;
				
				// check if external asset type used
				if(resource.type == Type.ExternalImage) {
					resource.path = path;
					resource.textureLoader = imageLoader.Get(resource.key, resource.path, GetTextureFormatByFileName(resource.key));
					resource.textureLoader.Load();
	
					loadingResources.Add(resource);
				} else if(resource.type == Type.ExternalAudio) {
					resource.path = path;
					resource.opusLoader = new OpusAudioClip(path);
					resource.asset = resource.opusLoader.audioClip;
					// The clip comes straight from OpusAudioClip, so it takes its reference and
					// notifies at once, without setting the loading flags.
					resource.referenceCount++;
					resource.Invoke();
				} else {
					// Slow web style "file://" URLs won't access local files on some platforms, replace "file://" with a forward slash "/" which gets treated specially as an absolute path prefix.
					if (path[0] == '/' || path[1] == ':')
						path = "file://" + path;
	
					resource.path = path;
					// Only the first MAX_DOWNLOADS queued entries, images included, get a request
					// now; the rest are started by the polling loop.
					if(loadingResources.Count < MAX_DOWNLOADS)
						resource.www = new WWW(path);
					
					loadingResources.Add(resource);
					
					resource.loaded = false;
					resource.loading = true;
					resource.previousProgress = -1;
					resource.triesCount = 0;
					resource.timeout = 0;
				}
			}
			
			if(loadingResources.Count > 0) {
				bool loading;
				
				do {
					yield return null;
					loading = false;
					
					var progress = 0f;
					int loadingCount = 0;
					
					for(var i = 0; i < loadingResources.Count; i++) {
						var resource = loadingResources[i];
						if(resource.loaded) {
							progress++;
							continue;
						}
						
						// Texture loads are polled through IsReady and take their reference only
						// once the texture exists.
						if(resource.textureLoader != null) {
							if(resource.textureLoader.IsReady()) {
								resource.asset = resource.textureLoader.GetTexture();
								resource.referenceCount++;
								resource.Invoke();
								
								resource.loaded = true;
								resource.loading = false;
							} else {
								loading = true;
							}
							
							continue;
						}
						
						// loadingCount counts only requests still in flight on this pass, so with
						// MAX_DOWNLOADS 5 a sixth resource starts once an earlier one has
						// finished. One given up on is not loading and is not started again.
						if(resource.www == null && resource.loading && loadingCount < MAX_DOWNLOADS)
							resource.www = new WWW(resource.path);

						if(resource.www == null)
							continue;
						
						progress += resource.www.progress;
						
						// check for timed out downloads
						
						if(resource.www.isDone) {
							// www done
							if(resource.www.error != null) {
								// download error
								resource.www.Dispose();
								resource.www = null;
								
								// triesCount runs from 0 to 3 on retries, so a resource gets five
								// requests in all before it is given up.
								if(resource.triesCount < 4) {
									// try to redownload resource
									Debug.Log("Retry downloading: " + resource.path);
									resource.www = new WWW(resource.path);
									resource.triesCount++;
									loadingCount++;
									loading = true;
								} else {
									// abort downloading
									resource.loaded = false;
									resource.loading = false;
								}
							} else {
								resource.loaded = true;
								resource.loading = false;

								if(resource.type == Type.Binary) {
									resource.data = resource.www.bytes;
								} else if(resource.type == Type.Audio) {
									resource.asset = resource.www.GetAudioClip(false, false);
								} else if(resource.type == Type.Image) {
									resource.asset = resource.www.textureNonReadable;
								} else if(resource.type == Type.Bundle) {
									resource.assetBundle = resource.www.assetBundle;
								} else if(resource.type == Type.LZFCompressedData) {
									resource.objectData = BOR.Decode(Lzf.LZF.Decompress(resource.www.bytes));
								}
								
								resource.www.Dispose();
								resource.www = null;
								
								// Bundle downloads gain no reference here; each member extracted
								// later adds one to the bundle. A download that produced nothing
								// keeps a count of 0, so its callbacks receive null.
								if(resource.type != Type.Bundle && (resource.asset != null || resource.data != null || resource.assetBundle != null || resource.objectData != null)) {
									resource.referenceCount++;
								}
								
								resource.Invoke();
							}
							
						} else {
							loadingCount++;
							loading = true;
							
							// Time accumulates per frame only while the request is unfinished.
							resource.timeout += Time.deltaTime;
							
							if(resource.timeout > TIMEOUT) {
								// After TIMEOUT seconds, progress is compared with the snapshot
								// from the previous check. For example, at 0.4 against -1 the code
								// records 0.4 and resets the timer, and if progress is still 0.4
								// ten seconds later the request is restarted.
								if(resource.previousProgress == resource.www.progress) {
									// connection timed out - retry
									resource.www.Dispose();
									resource.www = null;
									if(resource.triesCount < 4) {
										// try to redownload resource
										Debug.Log("Retry downloading: " + resource.path);
										resource.www = new WWW(resource.path);
										resource.triesCount++;
										resource.timeout = 0;
										resource.previousProgress = 0;
									} else {
										// give up after 5 tries
										resource.loaded = false;
										resource.loading = false;
									}
								} else {
									resource.timeout = 0;
									resource.previousProgress = resource.www.progress;
								}
							}
						}
					}
				} while(loading);
			}
			
			// Each member is marked loaded, but only one whose bundle loaded gets an asset from
			// "assets/files/" + filename. Each asset found adds a reference to both member and
			// bundle, so releasing the last member releases the bundle through Unload.
			for(var i = 0; i < loadingBundleResources.Count; i++) {
				var resource = loadingBundleResources[i];

				resource.loaded = true;
				resource.loading = false;

				if(resource.bundle != null && resource.bundle.resource.loaded && resource.bundle.resource.assetBundle != null) {
					resource.asset = resource.bundle.resource.assetBundle.LoadAsset("assets/files/" + resource.filename);
					if(resource.asset != null) {
						resource.bundle.resource.referenceCount++;
						resource.referenceCount++;
					}
					resource.Invoke();
				}
			}
			
			loadingResources.Clear();
			loadingBundleResources.Clear();
			loadingAssetBundles.Clear();
			
			// Clearing Loading before onComplete lets SwitchScene's release of the old scene go
			// through directly instead of being deferred.
			Loading = false;
			
			if(onComplete != null)
				onComplete();
		}
	}
}
