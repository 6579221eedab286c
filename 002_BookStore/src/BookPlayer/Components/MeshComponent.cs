/*
 * Builds a node's Unity mesh, renderer and optional mesh collider from its data table, either as a
 * quad from width and height or from authored vertices, uv and indices with pooled materials.
 * Initialize runs CreateMesh before CreateRenderer. Two flags drive the renderer: UpdateVisibility
 * sets one from the node's visibility and opacity, the Visible setter sets the other, and the
 * renderer is on only when both are true. The collider is created lazily, only once the reference
 * count is positive and the component is shown. Opacity travels in per-vertex colors taken from a
 * static cache of arrays keyed by vertex count.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BookPlayer.Components
{
	public class MeshComponent : BaseComponent, IRenderOrder, IPhysicsRaycastable
	{
		/// <summary>
		/// Stays null until CreateCollider runs, which happens only when the collider reference
		/// count is positive and the component is visible.
		/// </summary>
		protected Renderer meshRenderer;
		protected Collider meshCollider;
		protected MeshFilter meshFilter;

		protected Mesh mesh;
		protected Mesh colliderMesh;

		/// <summary>
		/// Base tint from data; UpdateVisibility overwrites its alpha with opacity times
		/// defaultOpacity.
		/// </summary>
		protected Color32 color;
		protected float defaultOpacity = 1.0f;
		/// <summary>
		/// The renderer is enabled only when both flags are true: this one comes from the Visible
		/// setter, rendererEnabled from UpdateVisibility.
		/// </summary>
		protected bool internalVisible = true;
		protected bool rendererEnabled = true;

		protected Material[] materials;
		/// <summary>
		/// Per-instance copies made on first MaterialsClone access; while non-null they replace the
		/// original materials on the renderer.
		/// </summary>
		protected Material[] materialsClone;
		// A plain quad's material is made for it alone, not taken from the material pool.
		bool quadMaterial;

		[System.NonSerialized] public int renderOrder;
		[System.NonSerialized] public int sortingOrder;
		[System.NonSerialized] public int shiftSortingOrder;
		[System.NonSerialized] public int hierarchyIndex;
		/// <summary>
		/// -1 means no override, so VirtualRenderOrder uses hierarchyIndex.
		/// </summary>
		[System.NonSerialized] public int hierarchyIndexOverride = -1;
		[System.NonSerialized] public int hieraryIndexParent;
		/// <summary>
		/// Number of users wanting hit tests; the setter keeps it at zero or above.
		/// </summary>
		int colliderReferenceCount;

		/// <summary>
		/// Captured once on the first SetSWFProperties call, so every call transforms from the same
		/// starting positions instead of compounding earlier transforms.
		/// </summary>
		Vector3[] swfOriginalVertices;
		Vector3[] swfVertices;

		/// <summary>
		/// One array per vertex count, shared by every instance; GetColorsArray refills it in
		/// place, so its contents last only until the next call with the same count.
		/// </summary>
		static Dictionary<int, Color32[]> colorsCache = new Dictionary<int, Color32[]>();

		public static void ClearCache()
		{
			colorsCache.Clear();
		}

		/// <summary>
		/// Example: the first call with count 4 allocates and stores a Color32[4]; a later call
		/// with count 4 returns that same array, overwritten with the new color.
		/// </summary>
		public Color32[] GetColorsArray(int count, Color32 color)
		{
			Color32[] colors;
			if (!colorsCache.TryGetValue(count, out colors))
			{
				colors = new Color32[count];
				colorsCache[count] = colors;
			}
			for (int i = 0, iL = colors.Length; i < iL; ++i)
				colors[i] = color;
			return colors;
		}

		public float DefaultOpacity
		{
			set { defaultOpacity = Mathf.Clamp01(value); }
			get { return defaultOpacity; }
		}

		/// <summary>
		/// Adds localPosition.z up the parent chain, ignoring rotation and scale.
		/// </summary>
		float GetZ(Transform t)
		{
			if (t.parent != null)
				return t.localPosition.z + GetZ(t.parent);
			return t.localPosition.z;
		}

		/// <summary>
		/// Example: renderOrder 2, shift 0, z 0 gives clamp(0.5) = 0.5, so (1 + 2 - 0.5) *
		/// 1,000,000 = 2,500,000 plus the index; z 50 gives 2,000,000 and z -50 gives 3,000,000,
		/// and z beyond ±50 clamps.
		/// </summary>
		public int VirtualRenderOrder
		{
			get
			{
				var z = GetZ(transform);

				var index = hierarchyIndexOverride == -1 ? hierarchyIndex : hierarchyIndexOverride;
				return (int)((1 + shiftSortingOrder + renderOrder - Mathf.Clamp01(z / 100 + 0.5f)) * 1000000) + index;
			}
		}

		public virtual int SortingOrder
		{
			set { sortingOrder = value; }
			get { return sortingOrder; }
		}

		/// <summary>
		/// The setter writes only to the Unity renderer; before it exists, the getter falls back to
		/// the sortingOrder field.
		/// </summary>
		public virtual int RendererSortingOrder
		{
			set
			{
				if (meshRenderer != null)
					meshRenderer.sortingOrder = value;
			}
			get
			{
				if (meshRenderer != null)
					return meshRenderer.sortingOrder;
				return sortingOrder;
			}
		}

		public Scene GetScene() { return node.scene; }

		public int GetSortingOrder() { return sortingOrder; }

		public bool VisibleInHierarchy { get { return node.Visible && meshRenderer != null && meshRenderer.enabled; } }

		/// <summary>
		/// Zero opacity forces hidden, turning off both renderer and collider. Alpha is truncated,
		/// e.g. 0.5 * 1 * 255 = 127.5 gives 127, and colors are reassigned only when the alpha
		/// changes.
		/// </summary>
		public virtual void UpdateVisibility(bool visible, float opacity)
		{
			if (opacity == 0)
				visible = false;
			if (meshRenderer != null)
			{
				rendererEnabled = visible;
				meshRenderer.enabled = rendererEnabled && internalVisible;
			}
			// CreateCollider leaves the new collider disabled, so it is enabled here.
			if (meshCollider == null && colliderReferenceCount > 0 && visible)
			{
				CreateCollider();
				if (meshCollider != null)
					meshCollider.enabled = true;
			}
			else
			{
				if (meshCollider != null)
					meshCollider.enabled = colliderReferenceCount > 0 && visible;
			}
			if (mesh != null)
			{
				var alpha = (byte)(opacity * defaultOpacity * 255);
				if (alpha != color.a)
				{
					color.a = alpha;
					mesh.colors32 = GetColorsArray(mesh.vertexCount, color);
				}
			}
		}

		public virtual bool Visible
		{
			// Does nothing when the value is unchanged; otherwise it applies the same collider
			// rule as UpdateVisibility but also requires rendererEnabled.
			set
			{
				if (internalVisible != value)
				{
					internalVisible = value;
					if (meshRenderer != null)
					{
						meshRenderer.enabled = rendererEnabled && internalVisible;
					}
					if (meshCollider == null && colliderReferenceCount > 0 && rendererEnabled && internalVisible)
					{
						CreateCollider();
						if (meshCollider != null)
							meshCollider.enabled = true;
					}
					else
					{
						if (meshCollider != null)
							meshCollider.enabled = colliderReferenceCount > 0 && rendererEnabled && internalVisible;
					}
				}
			}
			get { return internalVisible; }
		}

		public virtual bool IsEmpty
		{
			get { return mesh == null || mesh.vertices.Length == 0; }
		}

		public int ColliderReferenceCount
		{
			get { return colliderReferenceCount; }
			set
			{
				if (colliderReferenceCount != value)
				{
					// Negative values are stored as 0. Whether the collider is enabled then
					// depends on the renderer's current state, node visibility and nonzero node
					// opacity.
					colliderReferenceCount = Mathf.Max(value, 0);
					bool enabled = colliderReferenceCount > 0 && (meshRenderer == null || meshRenderer.enabled) && node.Visible && node.Opacity != 0;
					if (enabled)
					{
						if (meshCollider == null)
							CreateCollider();
						if (meshCollider != null)
							meshCollider.enabled = true;
					}
					else
					{
						if (meshCollider != null)
							meshCollider.enabled = false;
					}
				}
			}
		}

		public Material[] MaterialsClone
		{
			// Copies each material once and puts the copies on the renderer, so keyword and
			// property changes reach only this renderer; meshRenderer must already exist when
			// materials is non-null.
			get
			{
				if (materialsClone == null && materials != null)
				{
					materialsClone = new Material[materials.Length];
					for (int i = 0; i < materials.Length; i++)
					{
						materialsClone[i] = new Material(materials[i]);
					}
					meshRenderer.sharedMaterials = materialsClone;
				}
				return materialsClone;
			}
		}

		/// <summary>
		/// Reading MaterialsClone here forces the copies to exist before MASK is enabled and
		/// _MaskRect is set on each.
		/// </summary>
		public void SetMask(Vector4 maskRect)
		{
			Material[] mats = MaterialsClone;
			if (mats != null)
			{
				foreach (Material m in mats)
				{
					m.EnableKeyword("MASK");
					m.SetVector("_MaskRect", maskRect);
				}
			}
		}

		public void RemoveMask()
		{
			// This also creates copies if none existed; only the keyword is disabled, and
			// _MaskRect keeps its last value.
			Material[] mats = MaterialsClone;
			if (mats != null)
			{
				foreach (Material m in mats)
				{
					m.DisableKeyword("MASK");
				}
			}
		}

		public override void Initialize()
		{
			// CreateMesh must come before CreateRenderer, which hands the mesh and materials it
			// builds to the new MeshRenderer.
			defaultOpacity = data.GetFloat("opacity", 1.0f);
			color = data.GetColor32("color", Color.white, defaultOpacity);

			renderOrder = sortingOrder = node.data.Get<int>("render_order", 0);
			CreateMesh();
			CreateRenderer();
			RendererSortingOrder = sortingOrder;
			if (node.scene.type == Scene.Type.Popup)
				gameObject.layer = 9;
			else if (node.scene.type == Scene.Type.HUD)
				gameObject.layer = 10;
			else if (node.scene.type == Scene.Type.HUDPopup)
				gameObject.layer = 11;

			// The geometry arrays are dropped once they are in the mesh, so the collider mesh is
			// later copied from the mesh rather than from data.
			data.Remove("vertices");
			data.Remove("uv0");
			data.Remove("uv1");
			data.Remove("indices");
		}

		public override void Reset()
		{
			// Returns the component to its initial state for reuse: the collider is kept but
			// disabled, and the copies are destroyed while the original materials go back on the
			// renderer.
			base.Reset();
			defaultOpacity = data.GetFloat("opacity", 1.0f);
			hierarchyIndexOverride = -1;
			colliderReferenceCount = 0;
			if (meshCollider != null)
				meshCollider.enabled = false;
			RendererSortingOrder = renderOrder;
			if (materialsClone != null)
			{
				foreach (Material m in materialsClone)
				{
					Destroy(m);
				}
				materialsClone = null;
				meshRenderer.sharedMaterials = materials;
			}
		}

		protected virtual void CreateRenderer()
		{
			meshRenderer = gameObject.AddComponent<MeshRenderer>();
			meshRenderer.sharedMaterials = materials;
			meshFilter = gameObject.AddComponent<MeshFilter>();
			meshFilter.sharedMesh = mesh;
		}

		/// <summary>
		/// Builds the collider mesh and adds a MeshCollider that starts disabled; each caller
		/// enables it.
		/// </summary>
		protected virtual void CreateCollider()
		{
			if (meshCollider == null)
			{
				CreateColliderMesh();
				var collider = gameObject.AddComponent<MeshCollider>();
				collider.sharedMesh = colliderMesh;
				collider.enabled = false;
				meshCollider = collider;
			}
		}

		protected virtual void CreateColliderMesh()
		{
			// Adds every triangle a second time with reversed winding. Example: [0,1,2] with
			// length 3 is resized to 6, giving [0,1,2,1,0,2].
			if (colliderMesh == null && data != null && mesh != null)
			{
				colliderMesh = new Mesh();
				colliderMesh.vertices = mesh.vertices;
				colliderMesh.subMeshCount = mesh.subMeshCount;
				for (int i = 0; i < mesh.subMeshCount; i++)
				{
					var indices = mesh.GetIndices(i);
					var length = indices.Length;
					System.Array.Resize(ref indices, indices.Length * 2);
					for (int j = 0; j < length; j += 3)
					{
						indices[j + length + 1] = indices[j];
						indices[j + length] = indices[j + 1];
						indices[j + length + 2] = indices[j + 2];
					}
					colliderMesh.SetTriangles(indices, i);
				}
				colliderMesh.RecalculateBounds();
			}
		}

		/// <summary>
		/// Example: shader "Foo" in a non-popup scene with augmented_paint gives "FooARPaint", with
		/// a further suffix when autofill is false; popup scenes get "Popup" and skip the AR
		/// suffixes.
		/// </summary>
		protected virtual string GetShaderName(Hashtable data)
		{
			string name = data.Get<string>("shader", "Default");
			if (node.scene.type == Scene.Type.Popup)
				name += "Popup";
			else if (data.ContainsKey("augmented_paint"))
			{
				var augmentedPaint = data.Get<Hashtable>("augmented_paint");
				name += "ARPaint";
				if (!augmentedPaint.Get<bool>("autofill", false))
				{
					name += "NoFix";
				}
			}
			return name;
		}

		protected virtual void CreateMesh()
		{
			Vector3[] vertices;
			Vector2[] uv0 = null;
			Vector2[] uv1 = null;
			int[][] indices;
			// Quad path: taken when width is given and vertices are not; its material is built
			// directly with a "BookPlayer/" shader prefix.
			if (data.ContainsKey("width") && !data.ContainsKey("vertices"))
			{
				materials = new Material[] { new Material(Shader.Find("BookPlayer/" + GetShaderName(data))) };
				quadMaterial = true;
				var pivot = data.Get<Vector2>("pivot", Vector2.zero);
				// Half extents. Example: width 200, height 100, pivot (10,0) gives corners
				// (-90,-50), (110,-50), (110,50), (-90,50).
				var w = data.GetFloat("width", 0) / 2;
				var h = data.GetFloat("height", 0) / 2;
				vertices = new Vector3[] {
					new Vector2(-w, -h) + pivot,
					new Vector2(w, -h) + pivot,
					new Vector2(w, h) + pivot,
					new Vector2(-w, h) + pivot,
				};
				indices = new int[][] {
					new int[] { 0, 1, 2, 0, 2, 3 },
				};

				uv0 = new Vector2[] {
					new Vector2(0, 0),
					new Vector2(1, 0),
					new Vector2(1, 1),
					new Vector2(0, 1),
				};
			}
			else
			{
				// Without top-level materials, data is reassigned to the locale subtable or else
				// "default", so every later read, including the removals in Initialize, uses that
				// table.
				if (!data.ContainsKey("materials"))
				{
					if (data.ContainsKey(node.player.locale))
						data = data.Get<Hashtable>(node.player.locale, data);
					else
						data = data.Get<Hashtable>("default", data);
				}
				var mats = data.Get<ArrayList>("materials");
				if (mats != null)
				{
					var isArPaint = data.ContainsKey("augmented_paint");
					var shaderName = GetShaderName(data);
					materials = new Material[mats.Count];
					for (int i = 0; i < mats.Count; i++)
					{
						var mat = mats[i] as Hashtable;
						// The callback receives the material and its slot index; if copies already
						// exist, it copies the loaded properties into the matching copy and
						// reassigns the renderer.
						materials[i] = node.player.materialPool.Register(node, shaderName, mat.Get<string>("key"), mat.Get<string>("key2", null), (material, index) =>
						{
							if (material.mainTexture != null)
							{
								TextureLoaded(material, index);
								if (isArPaint)
								{
									if (node.player != null && node.player.augmentedReality != null)
									{
										material.SetTexture("_ARTex", node.player.augmentedReality.GetRegionTexture());
										material.SetTexture("_ARColors", node.player.augmentedReality.GetColorsTexture());
										material.SetTexture("_ARIndexes", node.player.augmentedReality.GetIndexesTexture());
										material.SetTexture("_PencilTex", Resources.Load<Texture2D>("ar_paint_pencil"));
									}
								}
							}
							if (materialsClone != null)
							{
								materialsClone[index].CopyPropertiesFromMaterial(material);
								meshRenderer.sharedMaterials = materialsClone;
							}
						}, i);
					}
				}

				// This path needs vertices and indices, the latter an ArrayList holding one int[]
				// per submesh.
				vertices = data.Get<Vector3[]>("vertices");
				var indicesArrays = data.Get<ArrayList>("indices");
				indices = new int[indicesArrays.Count][];
				for (int i = 0; i < indices.Length; i++) indices[i] = (int[])indicesArrays[i];
				uv0 = data.Get<Vector2[]>("uv0");
				uv1 = data.Get<Vector2[]>("uv1");
				var augmentedPaintInfo = data.Get<Hashtable>("augmented_paint", null);
				// Maps each uv1 into the scene-wide paint texture. Example: angle 0, scale (1,1),
				// size (101,101), position (50,50), full size (200,200) and v = (1,1) give x =
				// 100, y = 0, then (150/200, 1 - 50/200) = (0.75, 0.75).
				if (augmentedPaintInfo != null && uv1 != null)
				{
					var scale = augmentedPaintInfo.Get<Vector2>("scale");
					var angle = augmentedPaintInfo.GetFloat("angle", 0) * Mathf.Deg2Rad;
					var pos = augmentedPaintInfo.Get<Vector2>("position");
					var size = augmentedPaintInfo.Get<Vector2>("size");
					var fullSize = node.scene.data.Get<Vector2>("augmented_paint_size");
					var cosA = Mathf.Cos(angle);
					var sinA = Mathf.Sin(angle);
					for (int i = 0; i < uv1.Length; i++)
					{
						var v = uv1[i];
						var x = v.x * (size.x - 1);
						var y = (1 - v.y) * (size.y - 1);
						var rx = (cosA * x - sinA * y) * scale.x;
						var ry = (cosA * y + sinA * x) * scale.y;
						uv1[i] = new Vector2((rx + pos.x) / fullSize.x, 1 - (ry + pos.y) / fullSize.y);
					}
				}
			}

			mesh = new Mesh();
			mesh.vertices = vertices;
			mesh.uv = uv0;
			mesh.uv2 = uv1;
			// Colors come from the shared cache with the base color, including its alpha from
			// data.
			mesh.colors32 = GetColorsArray(vertices.Length, color);
			mesh.subMeshCount = indices.Length;
			for (int i = 0; i < indices.Length; i++)
				mesh.SetTriangles(indices[i], i);
			mesh.RecalculateBounds();
		}

		protected virtual void TextureLoaded(Material m, int index)
		{
		}

		/// <summary>
		/// node is null before setup, so registration is skipped then.
		/// </summary>
		protected virtual void OnEnable()
		{
			if (node != null)
			{
				node.player.renderOrderManager.Register(this);
			}
		}

		protected virtual void OnDisable()
		{
			if (node != null)
			{
				node.player.renderOrderManager.UnRegister(this);
			}

			// Clearing the buffer makes the next SetSWFProperties re-read the vertices and mark
			// the mesh dynamic again.
			swfVertices = null;
		}

		protected virtual void OnDestroy()
		{
			// Destroys the copies, the quad's own material, both meshes and the collider;
			// materials from the pool are not destroyed here.
			if (materialsClone != null)
			{
				foreach (var m in materialsClone)
				{
					Destroy(m);
				}
				materialsClone = null;
			}
			if (quadMaterial)
				Destroy(materials[0]);
			if (mesh != null)
			{
				Destroy(mesh);
				mesh = null;
			}
			if (colliderMesh != null)
			{
				Destroy(colliderMesh);
				colliderMesh = null;
			}
			if (meshCollider != null)
			{
				Destroy(meshCollider);
				meshCollider = null;
			}
		}

		/// <summary>
		/// Example: vertex (1,2), pivotX 0.5, scale (1,1), rotate 0 gives x = 2, y = -2, stored as
		/// (2,2). Each tint channel is a product divided by 255 with integer division, e.g. 200 *
		/// 128 / 255 = 100.
		/// </summary>
		public void SetSWFProperties(float pivotX, float pivotY, float rotate0, float rotate1, float scaleX, float scaleY, Color32 color)
		{
			if (mesh != null)
			{
				if (swfOriginalVertices == null)
				{
					swfOriginalVertices = mesh.vertices;
				}
				if (swfVertices == null)
				{
					swfVertices = mesh.vertices;
					mesh.MarkDynamic();
				}
				for (int i = 0; i < swfVertices.Length; i++)
				{
					var vertex = swfOriginalVertices[i];
					vertex.x += 2 * pivotX;
					var x = vertex.x * scaleX - vertex.y * rotate1;
					var y = vertex.x * rotate0 - vertex.y * scaleY;
					swfVertices[i] = new Vector3(x, -y);
				}
				mesh.vertices = swfVertices;
				var tintedColor = new Color32((byte)(this.color.r * color.r / 255), (byte)(this.color.g * color.g / 255), (byte)(this.color.b * color.b / 255), (byte)(this.color.a * color.a / 255));
				mesh.colors32 = GetColorsArray(mesh.vertices.Length, tintedColor);
				mesh.RecalculateBounds();
				// The collider mesh follows the new vertices only while the collider is enabled,
				// and sharedMesh is reassigned so the collider takes up the change.
				if (colliderMesh != null && meshCollider != null && meshCollider.enabled)
				{
					colliderMesh.vertices = swfVertices;
					colliderMesh.RecalculateBounds();
					((MeshCollider)meshCollider).sharedMesh = colliderMesh;
				}
			}
		}
	}
}
