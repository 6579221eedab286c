/*
 * Turns a mesh node into an interactive button whose behavior is picked from the "ui_type" string
 * in its data. CreateMesh reads that type and builds separate normal and active meshes, and Reset
 * applies the start state, anchoring and panel helpers. Pointer handlers swap between the two
 * meshes to show presses, and they mark the pressed button on the page materials. OnPointerClick
 * runs the type's action against the shared player. Settings buttons are different: their Active
 * state mirrors a set of audio tags through the audio manager's change event, which is subscribed
 * in OnEnable and removed in OnDisable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using BookPlayer.Actions;

namespace BookPlayer.Components
{
	public class ButtonComponent : MeshComponent, IBeginDragHandler, IDragHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
	{

		/// <summary>
		/// Set only by CreateMesh from the "ui_type" string; any unrecognized or missing string
		/// gives None, and a None button runs no action on click.
		/// </summary>
		public enum Type
		{
			None,
			Exit,
			Contents,
			Settings,
			MainMenu,
			ReadToMe,
			ReadMyself,
			Previous,
			Next,
			Url,
			Panel,
			TogglePanel,
			SwipeLeft,
			SwipeRight,
			PopupComplete,
			PopupClose,
			BuyForCoins,
			BuyForMoney,
			BuyBySubscription,
			Rate,
			Social,
			UITextExpand,
			UITextCollapse,
			UITextSizePlus,
			UITextSizeMinus
		}


		public Type type;
		
		/// <summary>
		/// Built by CreateSubMesh from the "normal" and "active" entries; either stays null when
		/// its entry is absent, and both are destroyed in OnDestroy.
		/// </summary>
		protected Mesh normalMesh;
		protected Mesh activeMesh;
		protected Material[] normalMaterials;
		protected Material[] activeMaterials;
		
		private bool active;
		private bool isOver;
		/// <summary>
		/// Lazily computed by GetKaraokeIndex; -1 means not yet computed, and after the first call
		/// the value is cached even if the scene's children change.
		/// </summary>
		private int karaokeIndex = -1;

		/// <summary>
		/// Audio tag names from the "tags" list; Settings buttons toggle them and mirror their
		/// state, and entries that are not strings become null.
		/// </summary>
		private string[] tags;

		private Misc.PanelMovement panelMovement;

		
		
		
		/// <summary>
		/// Switching the state swaps the rendered mesh and materials and reapplies the vertex
		/// color. When there is no active mesh, turning on only records the flag and keeps the
		/// normal look. Turning off still restores the normal mesh.
		/// </summary>
		private bool Active 
		{
			get 
			{
				return active;
			}
			
			set
			{
				if(active != value)
				{
					active = value;
					
					if(active && activeMesh == null)
					{
						return;
					}
					
					// The check on mesh skips buttons that were built without a "normal" entry,
					// which have no graphics to swap.
					if(meshFilter != null && mesh != null)
					{
						mesh = active ? activeMesh : normalMesh;
						meshFilter.sharedMesh = mesh;
						meshRenderer.sharedMaterials = active ? activeMaterials : normalMaterials;
						// The vertex colors are reapplied because the swapped-in mesh may have
						// been built before the color was known, or may have been tinted
						// differently.
						mesh.colors32 = GetColorsArray(mesh.vertexCount, color);
					}
				}
			}
		}
		
		
		
		/// <summary>
		/// Opacity is read before the color so it can be folded into the color's alpha.
		/// </summary>
		protected override void CreateMesh()
		{
			defaultOpacity = data.GetFloat("opacity", 1);
			color = data.GetColor32("color", Color.white, defaultOpacity);
			
			switch(data.Get<string>("ui_type"))
			{
				case "EXIT" :
					type = Type.Exit;
					break;

				case "SETTINGS" :
					type = Type.Settings;
					break;

				case "MAIN_MENU" :
					type = Type.MainMenu;
					break;

				case "CONTENTS" :
					type = Type.Contents;
					break;

				case "READ_TO_ME" :
					type = Type.ReadToMe;
					break;

				case "READ_MYSELF" :
					type = Type.ReadMyself;
					break;

				case "PREV" :
					type = Type.Previous;
					break;

				case "NEXT" :
					type = Type.Next;
					break;

				case "URL" :
					type = Type.Url;
					break;

				case "PANEL" :
					type = Type.Panel;
					break;

				case "TOGGLE_PANEL" :
					type = Type.TogglePanel;
					break;

				case "SWIPE_LEFT" :
					type = Type.SwipeLeft;
					break;

				case "SWIPE_RIGHT" :
					type = Type.SwipeRight;
					break;

				case "POPUP_COMPLETE" :
					type = Type.PopupComplete;
					break;

				case "POPUP_CLOSE" :
					type = Type.PopupClose;
					break;

				case "COINS" :
					type = Type.BuyForCoins;
					break;

				case "REAL" :
					type = Type.BuyForMoney;
					break;

				case "SUBSCRIBE" :
					type = Type.BuyBySubscription;
					break;

				case "RATE" :
					type = Type.Rate;
					break;

				case "SOCIAL" :
					type = Type.Social;
					break;

				case "UI_TEXT_EXPAND":
					type = Type.UITextExpand;
					break;

				case "UI_TEXT_COLLAPSE":
					type = Type.UITextCollapse;
					break;

				case "UI_TEXT_FONT_P":
					type = Type.UITextSizePlus;
					break;

				case "UI_TEXT_FONT_M":
					type = Type.UITextSizeMinus;
					break;

				default :
					type = Type.None;
					break;
			}
			
			// Only the normal sub-mesh generates a collider, so the clickable area follows the
			// normal shape even while the active mesh is shown.
			if(data.ContainsKey("normal"))
			{
				CreateSubMesh("normal", true, out normalMesh, out normalMaterials);
				CreateSubMesh("active", false, out activeMesh, out activeMaterials);
				
				mesh = normalMesh;
				materials = normalMaterials;
			}
			
			
			// CREATE TAGS
			
			ArrayList tagsData = data["tags"] as ArrayList;
			
			if(tagsData != null)
			{
				// Runs only when "tags" is a list; with no list, tags stays null and every
				// tag-driven branch is skipped.
				tags = new string[tagsData.Count];
				
				for(var i = 0; i < tags.Length; i++)
				{
					tags[i] = tagsData[i] as string;
				}
			}
		}

		/// <summary>
		/// Meshes made with new Mesh() are not freed together with the component, so the two meshes
		/// built here are destroyed explicitly.
		/// </summary>
		protected override void OnDestroy()
		{
			if(normalMesh != null)
			{
				Destroy(normalMesh);
				normalMesh = null;
			}

			if(activeMesh != null)
			{
				Destroy(activeMesh);
				activeMesh = null;
			}
		}
		protected override void CreateRenderer()
		{
			// A button without a "normal" entry gets no renderer, so it has no visible graphics
			// but can still be used through its other setup.
			if (data.ContainsKey("normal"))
				base.CreateRenderer();
		}

		public override void Reset()
		{
			base.Reset();
			
			isOver = false;
			ColliderReferenceCount = ColliderReferenceCount + 1;
			// Seeds the field directly so the Active assignment below always sees a change and
			// always refreshes the mesh. For a plain button, the field becomes true and then
			// Active = false, which shows the normal mesh.
			active = true;
			
			if(type == Type.Settings && tags != null)
			{
				// Settings example: with tags on and off, the loop stops at the off tag and gives
				// active = false. Active = true then shows the active mesh. When every tag is on,
				// the normal mesh is shown.
				for (var i = 0; i < tags.Length && active; i++) 
				{
					active = active && node.player.audioManager.Get(tags[i]);
				}
			}
			
			Active = !active;

			if (node.scene.sceneCamera != null)
			{
				AutoAnchor(node.scene.sceneCamera.screenOrientation);
			}

			if(type == Type.Panel)
			{
				// Reuses an existing PanelMovement so that repeated Resets do not stack
				// components.
				panelMovement = gameObject.GetComponent<Misc.PanelMovement>();

				if(panelMovement == null)
				{
					panelMovement = gameObject.AddComponent<Misc.PanelMovement>();
				}

				panelMovement.node = node;
				// The endpoints are taken from the current position, which has just been set by
				// AutoAnchor above.
				UpdatePanelMovementPosition();

				panelMovement.linkedPanelIds = data.Get<int[]>("linked_panels");
			}

			if(type == Type.TogglePanel)
			{
				var panelToggle = gameObject.GetComponent<Misc.PanelToggle>();

				if(panelToggle == null)
				{
					panelToggle = gameObject.AddComponent<Misc.PanelToggle>();
				}

				panelToggle.node = node;
				// A fade_type of 0, or no fade_type at all, gives Link; any other value gives
				// Self.
				panelToggle.type = data.Get<int>("fade_type", 0) == 0 ? Misc.PanelToggle.Type.Link : Misc.PanelToggle.Type.Self;
			}
		}


		/// <summary>
		/// The local data and the out mesh hide the fields of the same names, so this.data is used
		/// to reach the component's own data. Entries without "materials" are tables keyed by
		/// locale, and fall back to "default".
		/// </summary>
		private void CreateSubMesh(string key, bool generateCollider, out Mesh mesh, out Material[] materials)
		{
			var data = this.data[key] as Hashtable;

			if(data == null)
			{
				mesh = null;
				materials = null;
				
				return;
			}
			
			if(!data.ContainsKey("materials"))
			{
				if(data.ContainsKey(node.player.locale))
				{
					data = data.Get<Hashtable>(node.player.locale);
				}
				else
				{
					data = data.Get<Hashtable>("default");
				}
			}
			
			var shaderName = GetShaderName(data);

			var materialsData = data.Get<ArrayList>("materials");
			
			materials = new Material[materialsData.Count];
			
			for (var i = 0; i < materialsData.Count; i++) 
			{
				var materialData = materialsData[i] as Hashtable;
				
				// The callback writes later material updates from the pool into materialsClone at
				// the same index and reassigns the renderer's materials. It does nothing while
				// materialsClone is null.
				materials[i] = node.player.materialPool.Register
				(
					node,
					shaderName,
					materialData.Get<string>("key"),
					materialData.Get<string>("key2"),
					(Material material, int index) =>
					{
						if(materialsClone != null)
						{
							materialsClone[index].CopyPropertiesFromMaterial(material);
							
							this.meshRenderer.sharedMaterials = materialsClone;
						
						}
					}, i
				);
			}
			

			var vertices = data.Get<Vector3[]>("vertices");
			var vertexColors = GetColorsArray(vertices.Length, color);
			var indicesArrays = data.Get<ArrayList>("indices");

			// Each entry of "indices" is the triangle list of one sub-mesh, so the number of
			// entries sets subMeshCount.
			var indices = new int[indicesArrays.Count][];

			for(var i = 0; i < indices.Length; i++)
			{
				indices[i] = (int[])indicesArrays[i];
			}

			mesh = new Mesh();
			mesh.vertices = vertices;
			mesh.uv = data.Get<Vector2[]>("uv0");
			mesh.uv2 = data.Get<Vector2[]>("uv1");
			mesh.colors32 = vertexColors;
			mesh.subMeshCount = indices.Length;


			for (var i = 0; i < indices.Length; i++)
			{
				mesh.SetTriangles(indices[i], i);
			}

			mesh.RecalculateBounds();

			if (generateCollider)
			{
				colliderMesh = new Mesh();
				colliderMesh.vertices = vertices;
				colliderMesh.subMeshCount = indices.Length;

				for (var i = 0; i < indices.Length; i++)
				{
					var currentIndices = indices[i];
					var length = currentIndices.Length;
					// Doubling the array makes room for a second copy of every triangle with its
					// first two vertices swapped, which reverses the winding. For example, (0,1,2)
					// gains (1,0,2), so raycasts hit the collider from either face.
					Array.Resize<int>(ref currentIndices, currentIndices.Length * 2);

					for (var j = 0; j < length; j += 3)
					{
						currentIndices[j + length + 1] = currentIndices[j];
						currentIndices[j + length] = currentIndices[j + 1];
						currentIndices[j + length + 2] = currentIndices[j + 2];
					}

					colliderMesh.SetTriangles(currentIndices, i);
				}

				colliderMesh.RecalculateBounds();
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			// The subscription needs the same condition as the unsubscription in OnDisable, so
			// that the two stay paired.
			if(type == Type.Settings && tags != null)
			{
				node.player.audioManager.onChange += AudioStateChange;
			}
			
			node.player.screenOrientationManager.onOrientationChange += OnOrientationChange;
			// Reanchors on every enable, because the orientation may have changed while the object
			// was inactive.
			AutoAnchor(node.player.screenOrientationManager.Orientation);
			UpdatePanelMovementPosition();

		}

		protected virtual void UpdatePanelMovementPosition()
		{
			if(panelMovement != null)
			{
				panelMovement.closedPosition = node.transform.localPosition;
				// Example: a local position of (10,5,0) with a movement of (0,20) gives an open
				// position of (10,25,0).
				panelMovement.openPosition = panelMovement.closedPosition + (Vector3)data.Get<Vector2>("movement");
			}
		}


		protected override void OnDisable ()
		{
			base.OnDisable ();
			
			if(type == Type.Settings && tags != null)
			{
				node.player.audioManager.onChange -= AudioStateChange;
			}

			node.player.screenOrientationManager.onOrientationChange -= OnOrientationChange;
		}

		/// <summary>
		/// Reacts only to tags this button owns. The button looks active while any of its tags is
		/// off, the same rule Reset applies.
		/// </summary>
		void AudioStateChange (string tag, bool value)
		{
			if(tags != null && Array.IndexOf(tags, tag) >= 0)
			{
				var allTagsOn = true;

				for (var i = 0; i < tags.Length && allTagsOn; i++) 
				{
					allTagsOn = allTagsOn && node.player.audioManager.Get(tags[i]);
				}
				
				Active = !allTagsOn;
			}
		}



		/// <summary>
		/// Counts from 1, adding one for each scene child with a karaoke component and one for each
		/// earlier button child, and stops at this button. Example: with children [karaoke, button
		/// A, this], the count runs 1 to 2 to 3 and returns 3.
		/// </summary>
		private int GetKaraokeIndex()
		{
			if (karaokeIndex < 0)
			{
				karaokeIndex = 1;

				foreach(var child in node.scene.children)
				{
					if (child.karaokeComponent != null)
						karaokeIndex++;

					if (child.buttonComponent != null)
					{
						if (child.buttonComponent == this)
							break;

						karaokeIndex++;
					}
				}
			}

			return karaokeIndex;
		}

		private void OnOrientationChange (ScreenOrientationManager.ScreenOrientation orientation)
		{
			AutoAnchor(orientation, true);
		}

		/// <summary>
		/// Runs only for nodes with "anchored" set. Every call starts again from the stored data
		/// position, so repeated calls never add their shifts together.
		/// </summary>
		public void AutoAnchor(ScreenOrientationManager.ScreenOrientation orientation, bool animated = false)
		{
			if(data != null && data.Get<bool>("anchored", false))
			{
				var oldPosition = node.transform.position;
				var position = node.data.Get <Vector3>("position", Vector3.zero);

				node.transform.localPosition = position;
				position = node.transform.position;

				// Portrait moves nonzero x 11.375 toward the centre. The y shift is 11.375 - 26·(1
				// - ratio/1.7778), where ratio is the long screen side divided by the short side.
				// At 1920x1080 it is 11.375, and at 1024x768 it is 4.875.
				if(orientation == ScreenOrientationManager.ScreenOrientation.Portrait)
				{
					float shortSide = Mathf.Min(Screen.width, Screen.height);
					float longSide = Mathf.Max(Screen.width, Screen.height);
					
					var shift = 11.375f;
					
					if(position.x != 0)
					{
						position.x += position.x < 0 ? shift : -shift;
					}
					
					shift = 11.375f - 26 * (1f - (longSide / shortSide) / 1.7777777777777777777777777777778f);
					
					if(position.y != 0)
					{
						position.y += position.y > 0 ? shift : -shift;
					}
				}
				else
				{
					// Here both sides are ordered so the ratio is still the larger side over the
					// smaller one. The x shift is 26·(1 - ratio/1.7778): 0 at 1920x1080, and 6.5
					// at 1024x768, toward the centre. A wider screen gives a negative shift, which
					// moves the button outward.
					float shortSide = Mathf.Max(Screen.height, Screen.width);
					float longSide = Mathf.Min(Screen.height, Screen.width);
					
					var shiftMaximum = 26f;
					var shift = shiftMaximum * (1f - (shortSide / longSide) / 1.7777777777777777777777777777778f);
					
					if(position.x != 0)
					{
						position.x += position.x < 0 ? shift : -shift;
					}
				}

				// The move is only animated when it changes x or y and the object is active in the
				// hierarchy. The tween is tagged with the scene id, and the panel endpoints are
				// updated after it finishes.
				if(animated && (Vector2)position != (Vector2)oldPosition && gameObject.activeInHierarchy)
				{
					Tween.Move(this, 0.2f).To(position.x, position.y).Tags("scene-" + node.scene.id).OnComplete(() => {
						UpdatePanelMovementPosition();
					}).Start();
				}
				else
				{
					node.transform.position = position;
					UpdatePanelMovementPosition();
				}
			}
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			// Settings buttons are left out of press highlighting because their Active state
			// stands for audio state.
			if(type != Type.Settings)
			{
				Active = true;
				isOver = true;
			}

			if(node.scene.type == Scene.Type.Contents || node.scene.type == Scene.Type.ReadPage)
			{
				GetKaraokeIndex();
				
				// The float index tells the page materials which item is being pressed.
				// GetKaraokeIndex also caches the field that is read here.
				node.scene.LeftPage.SetFloat("_Active", karaokeIndex);
				node.scene.RightPage.SetFloat("_Active", karaokeIndex);
			}
		}
		
		public void OnPointerEnter(PointerEventData eventData)
		{
			// isOver is set only by a press, so dragging back onto the button while it is still
			// held highlights it again, and a plain hover does not.
			if(type != Type.Settings && isOver)
			{
				Active = true;
			}
		}
		
		public void OnPointerExit(PointerEventData eventData)
		{
			if(type != Type.Settings)
			{
				Active = false;
			}
		}
		
		public void OnPointerUp(PointerEventData eventData)
		{
			if(type != Type.Settings)
			{
				Active = false;
				isOver = false;
			}

			if(node.scene.type == Scene.Type.Contents || node.scene.type == Scene.Type.ReadPage)
			{
				// The mark is cleared only if it still holds this button's index, so a mark set by
				// another button is left in place.
				if(node.scene.LeftPage.GetFloat("_Active") == GetKaraokeIndex())
				{
					node.scene.LeftPage.SetFloat("_Active", -1);
				}
				
				if(node.scene.RightPage.GetFloat("_Active") == GetKaraokeIndex())
				{
					node.scene.RightPage.SetFloat("_Active", -1);
				}
			}
		}
		
		public void OnPointerClick(PointerEventData eventData)
		{
			// Clicks are ignored while the player or assets are loading or the flip book is busy.
			// Purchases set loading to block repeated taps.
			if(node.player.loading || node.player.assetsManager.Loading || (node.player.flipBook != null && node.player.flipBook.processing))
			{
				return;
			}

			isOver = false;

			if(node.scene.type == Scene.Type.HUD && node.player.audioManager.Get("SoundFX"))
			{
				// The click sound plays only in HUD scenes with the SoundFX tag on. Its volume is
				// the store binding's volume, or 1 without a binding, multiplied by the tag's
				// volume.
				node.player.PlaySound(node.player.clickSound, (node.player.playerStoreBinding != null ? node.player.playerStoreBinding.SoundFXVolume : 1) * node.player.audioManager.VolumeByTag("SoundFX"));
			}

			switch(type)
			{
				case Type.Exit :

					if(node.player.project.IsAugmentedReality && node.player.augmentedReality != null &&
						(!node.player.augmentedReality.IsActive || node.player.augmentedReality.IsPaused))
					{
						node.player.augmentedReality.UnloadScene();
					}
					else
					{
						if(node.player.playerStoreBinding != null)
						{
							node.player.playerStoreBinding.SwitchBackToStore();
						}
					}
					
					break;

				case Type.MainMenu :
					node.player.SwitchToMainMenu();
					break;

				case Type.Contents :

					Scene scene = null;

					if(data["target_scene"] == null)
					{
						// With no target, the next page after the current one is used, wrapping
						// around. With 5 pages and current index 4, the index is (4+1)%5 = 0.
						scene = node.player.project.pages[(node.player.GetCurrentPageIndex() + 1) % node.player.project.pages.Length];
					}
					else
					{
						int sceneId = data.GetInt("target_scene");
						scene = System.Array.Find(node.project.scenes, s => s.id == sceneId);
					}

					if(scene == null)
					{
						scene = System.Array.Find(node.project.scenes, s => s.type == Scene.Type.Contents);
					}

					if(scene != null)
					{
						int i = Array.IndexOf(node.project.scenes, scene);
						
						// Walks forward from the chosen scene until it reaches a page, a Contents
						// scene or the last scene, so that SwitchToScene gets a scene the reader
						// can show.
						while(i < node.project.scenes.Length - 1 && Array.IndexOf(node.project.pages, scene) < 0)
						{
							if(scene.type == Scene.Type.Contents)
							{
								break;
							}

							i++;
							scene = node.player.project.scenes[i];
						}

						node.player.SwitchToScene(scene);
					}

					break;
				
				case Type.ReadToMe :
					node.player.readMyself = false;
					node.player.audioManager.Set("narration", true);
					node.player.audioManager.Set("tips", false);
					node.player.project.UpdatePages();
					
					// After the pages are rebuilt for the new mode, the player switches away from
					// the current page: to page 1 when it is on page 0, otherwise to page 0.
					if(node.player.GetCurrentPage() == node.player.project.pages[0])
					{
						node.player.SwitchToPage(1);
						
					}
					else
					{
						node.player.SwitchToPage(0);
					}
					break;
				
				case Type.ReadMyself :
					node.player.readMyself = true;
					node.player.audioManager.Set("narration", false);
					node.player.audioManager.Set("tips", true);
					node.player.project.UpdatePages();
					
					if(node.player.GetCurrentPage() == node.player.project.pages[0])
					{
						node.player.SwitchToPage(1);
					}
					else
					{
						node.player.SwitchToPage(0);
					}
					break;

				case Type.Next :
					node.player.NextPage();
					break;
					
				case Type.Previous :
					node.player.PreviousPage();
					break;

				case Type.Url :

					var url = data.Get<string>("url");

					if (!string.IsNullOrEmpty(url))
					{
						node.player.playerStoreBinding.OpenURL(url);
					}

					break;

				case Type.Settings :
					// The toggle and the audio are linked by inversion. Once a settings button is
					// active, its tags are turned off. Each tag set fires AudioStateChange, which
					// may flip Active back, so the value is taken once.
					Active = !Active;
					bool tagsOn = !Active;
					
					if(tags != null)
					{
						foreach(var tag in tags)
						{
							node.player.audioManager.Set(tag, tagsOn);
						}
					}
					break;

				case Type.SwipeLeft:
				case Type.SwipeRight:
					var actions = node.player.GetCurrentPage().allSceneActions;
					
					// Only the first active SwipeAction gets the swipe. The inner break leaves the
					// for loop only, not the switch.
					for(var i = 0; i < actions.Count; i++)
					{
						var action = actions[i];
						
						if(action is BookPlayer.Actions.SwipeAction)
						{
							var swipeAction = (BookPlayer.Actions.SwipeAction)action;
							
							if(swipeAction.IsActive)
							{
								if(type == Type.SwipeLeft)
								{
									swipeAction.Swipe(BookPlayer.Actions.SwipeAction.Direction.Left);
								}
								else
								{
									swipeAction.Swipe(BookPlayer.Actions.SwipeAction.Direction.Right);
								}
								
								break;
							}
						}
					}
					
					break;

				case Type.PopupComplete :
					node.player.HidePopup(() => { }, true);

					break;

				case Type.PopupClose :
					node.player.HidePopup(() => { }, false);

					break;

				case Type.BuyForCoins :
					node.player.loading = true;
					// loading stays true until the purchase callback runs, and the click guard
					// above blocks other buttons while it does.
					node.player.playerStoreBinding.PurchaseBook(PlayerStoreBinding.PurchaseType.Coins, () => {
						node.player.loading = false;
						node.player.HidePopup(() => {}, false);
					});
					break;

				case Type.BuyForMoney :
					node.player.loading = true;
					node.player.playerStoreBinding.PurchaseBook(PlayerStoreBinding.PurchaseType.Money, () => {
						node.player.loading = false;
						node.player.HidePopup(() => {}, false);
					});
					break;

				case Type.BuyBySubscription :
					node.player.loading = true;
					node.player.playerStoreBinding.PurchaseBook(PlayerStoreBinding.PurchaseType.Subscription, () => {
						node.player.loading = false;
						node.player.HidePopup(() => {}, false);
					});
					break;

				case Type.Rate :
					var pageIndex = node.player.GetCurrentPageIndex();

					// Touches stay disabled until the rating callback turns them back on.
					Misc.PhysicsRaycaster2D.touchesEnabled = false;
					node.player.playerStoreBinding.Rate(() => {
						Misc.PhysicsRaycaster2D.touchesEnabled = true;

						if(node.player.playerStoreBinding.IsRated && node.scene.filter == Scene.Filter.RateBefore)
						{
							Scene targetScene = Array.Find(node.player.project.scenes, p => p.filter == Scene.Filter.RateAfter);

							if(targetScene == null)
							{
								// Without a RateAfter scene, the next page is used, clamped to the
								// last page. From the last page, the clamp keeps the same index.
								targetScene = node.player.player.project.pages[Mathf.Clamp(pageIndex + 1, 0, node.player.player.project.pages.Length - 1)];
							}

							if(targetScene != null)
							{
								var savedTransition = targetScene.transition;

								// The transition is set to None for this one switch and restored
								// in the completion callback, so the scene keeps its normal
								// transition afterwards.
								targetScene.transition = Scene.Transition.None;
								node.player.SwitchToScene(targetScene, () => {
									targetScene.transition = savedTransition;
								}, true);
							}
						}
					});
					break;

				case Type.Social :
					Misc.PhysicsRaycaster2D.touchesEnabled = false;
					node.player.playerStoreBinding.OpenSocialPage(data["url"] as string, () => {
						Misc.PhysicsRaycaster2D.touchesEnabled = true;
					});
					break;

				case Type.UITextExpand :
					// GetComponentInParent also checks this object itself; with no UITextComponent
					// found, the click does nothing.
					var expandableText = this.gameObject.GetComponentInParent<Components.UITextComponent>();

					if(expandableText != null)
					{
						expandableText.IsExpanded = true;
					}
					break;

				case Type.UITextCollapse :
					var collapsableText = this.gameObject.GetComponentInParent<Components.UITextComponent>();

					if(collapsableText != null)
					{
						collapsableText.IsExpanded = false;
					}
					break;

				case Type.UITextSizePlus:
					var increaseableText = this.gameObject.GetComponentInParent<Components.UITextComponent>();

					if (increaseableText != null)
					{
						increaseableText.IncreaseTextSize();
					}
					break;

				case Type.UITextSizeMinus:
					var decreaseableText = this.gameObject.GetComponentInParent<Components.UITextComponent>();

					if (decreaseableText != null)
					{
						decreaseableText.DecreaseTextSize();
					}
					break;
			}
			
		}
		
		/// <summary>
		/// The empty drag handlers make this object the target for drags that begin on it, so those
		/// drags are not passed up to handlers on parent objects. OnDrag is virtual so subclasses
		/// can handle the drag.
		/// </summary>
		public void OnBeginDrag(PointerEventData eventData){}
		public virtual void OnDrag(PointerEventData eventData){}
	}
}
