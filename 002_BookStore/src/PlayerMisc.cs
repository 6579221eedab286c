/*
 * Extracts the augmented-reality colouring image from a converted project. It reads and
 * LZF-decompresses the project's data file, finds the first listed file ending in "-ar-paint.png",
 * and writes a grey version of that image as PNG to outFilePath. It returns false when the data, a
 * matching file or the image load fails.
 */
using UnityEngine;
using System.Collections;
using System.IO;

public class PlayerMisc
{
	public static bool GetARColoringImage(string projectPath, string outFilePath)
	{
		Debug.Log(projectPath);
		if (Application.platform == RuntimePlatform.Android)
		{
			if (projectPath[0] == '/' || projectPath[1] == ':') {
				projectPath = "file://" + projectPath;
			}
		}

		string path = projectPath + "/out.datalzf";
		Hashtable data = null;
		if (Application.platform == RuntimePlatform.Android && path.Contains("file://")) {
			WWW w = new WWW (path);
			while (!w.isDone) {
			}
			if (!string.IsNullOrEmpty (w.error)) {
				w.Dispose ();
				return false;
			}
			data = BOR.Decode(Lzf.LZF.Decompress(w.bytes)) as Hashtable;
			w.Dispose ();
		} else {
			data = BOR.Decode(Lzf.LZF.Decompress(File.ReadAllBytes(projectPath + "/out.datalzf"))) as Hashtable;
		}

		if (data == null)
		{
			return false;
		}

		var files = data["files"] as System.Collections.ArrayList;
		foreach (string name in files)
		{
			if (name.EndsWith("-ar-paint.png"))
			{
				var texture = new Texture2D(1, 1);

				if (Application.platform == RuntimePlatform.Android && projectPath.Contains("file://")) {
					WWW w = new WWW (projectPath + "/" + name);
					while (!w.isDone) {
					}
					if (!string.IsNullOrEmpty (w.error)) {
						w.Dispose ();
						Object.Destroy (texture);
						return false;
					}
					w.LoadImageIntoTexture (texture);
					w.Dispose ();
					if (texture == null) {
						Object.Destroy (texture);
						return false;
					}
				} else {
					if (!texture.LoadImage (File.ReadAllBytes (projectPath + "/" + name))) {
						Object.Destroy (texture);
						return false;
					}
				}

				Color32[] pixels = texture.GetPixels32();
				for (int i = 0; i < pixels.Length; ++i)
				{
					// Red and green are set to blue, giving grey from the blue channel:
					// (200,100,50,255) becomes (50,50,50,255), and alpha is unchanged.
					pixels[i].r = pixels[i].g = pixels[i].b;
				}
				texture.SetPixels32(pixels);

				File.WriteAllBytes(outFilePath, texture.EncodeToPNG());

				Object.Destroy(texture);

				return true;
			}
		}

		// No file in the list ends with the colouring-image suffix.
		return false;
	}
}
