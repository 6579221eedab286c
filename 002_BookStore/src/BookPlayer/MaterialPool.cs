/*
 * Caches materials per shader found under "BookPlayer/" and per texture key, so owners asking for
 * the same shader and textures share one material. The first request from each scene or node id
 * also registers a texture callback with the assets manager, which sets the material's textures
 * and calls onUpdate; repeat requests from that owner return the cached material. RemoveAll
 * destroys every cached material and forgets all registrations.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace BookPlayer
{
	public class MaterialPool : MonoBehaviour
	{
		public Shader[] shaders;
		/// <summary>
		/// Keyed by shader instance id, main key and optional secondary key; e.g. shader id 42 with
		/// keys page and mask gives "42.page.mask".
		/// </summary>
		public Dictionary<string, Material> materials = new Dictionary<string, Material>();
		/// <summary>
		/// Owner id, a bar and the material key; marks owners whose texture callbacks are already
		/// registered.
		/// </summary>
		public HashSet<string> registeredNodeMaterials = new HashSet<string>();

		public void RemoveAll()
		{
			foreach (var pair in materials)
			{
				if (pair.Value != null)
				{
					UnityEngine.Object.Destroy(pair.Value);
				}
			}
			materials.Clear();
			registeredNodeMaterials.Clear();
		}

		public Material Register<T>(Scene scene, string shaderName, string mainKey, System.Action<Material, T> onUpdate, T userData)
		{
			if (string.IsNullOrEmpty(shaderName))
			{
				shaderName = "Default";
			}

			// An unknown shader logs an error and returns null, with nothing cached.
			var shader = Shader.Find("BookPlayer/" + shaderName);

			if (shader == null)
			{
				Debug.LogError("Shader not found: " + shaderName);
				return null;
			}

			var key = shader.GetInstanceID() + "." + mainKey;
			Material material;
			if (!materials.TryGetValue(key, out material))
			{
				material = materials[key] = new Material(shader);
			}
			else if(registeredNodeMaterials.Contains(scene.id + "|" + key))
			{
				return material;
			}

			// A second owner of a cached material adds its own callback, so each registered
			// owner's texture load updates the shared material.
			registeredNodeMaterials.Add(scene.id + "|" + key);

			scene.player.assetsManager.Register<Texture2D>(scene, mainKey, (Texture2D texture) => 
			{
				if (material != null)
				{
					material.mainTexture = texture;
				}
				if (onUpdate != null)
				{
					onUpdate(material, userData);
				}
			});

			return material;
		}

		public Material Register<T>(Node node, string shaderName, string mainKey, string secondaryKey, System.Action<Material, T> onUpdate, T userData)
		{
			// Adapts to the non-generic overload by closing over userData.
			return Register(node, shaderName, mainKey, secondaryKey, (Material material) => 
			{
				onUpdate(material, userData);
			});
		}

		public Material Register(Node node, string shaderName, string mainKey, string secondaryKey = null, System.Action<Material> onUpdate = null)
		{
			// An empty name falls back to "Default", as in the scene overload.
			if (string.IsNullOrEmpty(shaderName))
			{
				shaderName = "Default";
			}

			var shader = Shader.Find("BookPlayer/" + shaderName);

			if (shader == null)
			{
				Debug.LogError("Shader not found: " + shaderName);
				return null;
			}

			var key = shader.GetInstanceID() + "." + mainKey;
			if (secondaryKey != null)
			{
				key += "." + secondaryKey;
			}
			Material material;
			if (!materials.TryGetValue(key, out material))
			{
				material = materials[key] = new Material(shader);
			}
			else if(registeredNodeMaterials.Contains(node.id + "|" + key))
			{
				return material;
			}

			registeredNodeMaterials.Add(node.id + "|" + key);

			node.player.assetsManager.Register<Texture2D>(node, mainKey, (Texture2D texture) => 
			{
				if (material != null)
				{
					material.mainTexture = texture;
				}
				// Without a secondary key, shaders that have _SecondTex also get the main texture
				// there.
				if (secondaryKey == null && material != null && material.HasProperty("_SecondTex"))
				{
					material.SetTexture("_SecondTex", texture);
				}
				if (onUpdate != null)
				{
					onUpdate(material);
				}
			});

			if (secondaryKey != null)
			{
				node.player.assetsManager.Register<Texture2D>(node, secondaryKey, (Texture2D texture) => 
				{
					if (material != null)
					{
						material.SetTexture("_SecondTex", texture);
					}
					if (onUpdate != null)
					{
						onUpdate(material);
					}
				});
			}

			return material;
		}
	}
}
