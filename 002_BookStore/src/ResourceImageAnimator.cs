/*
 * Plays a frame animation on a RawImage from textures in Resources. Play loads frames fromIndex to
 * toIndex and starts the NukeMethod coroutine, which swaps frames every animationSpeed seconds;
 * Stop halts it and unloads the textures. Enabling plays when playOnEnable is set, and disabling
 * always stops.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class ResourceImageAnimator : MonoBehaviour
{
    public bool loop = true;
    public bool pinpong = true;
    public string path;
    public string imageName;
    public int fromIndex;
    public int toIndex;
    public RawImage image;
    public float animationSpeed;
    public bool playOnEnable;
    Texture2D[] textures;

    public void LoadImages()
    {
        // For fromIndex 1 and toIndex 3, this loads imageName1 to imageName3 under path, trying
        // the retina suffix first and the plain name if that is missing.
        int count = Mathf.Abs(toIndex - fromIndex) + 1;

        textures = new Texture2D[count];
        int k = 0;
        for (int i = fromIndex; i <= toIndex; i++)
        {
            textures[k] = Resources.Load<Texture2D>(path + imageName + i.ToString() + BookStore.ScenesManager.instance.retinaSuffix);

            if (textures[k] == null)
            {
                textures[k] = Resources.Load<Texture2D>(path + imageName + i.ToString());
            }

            k++;
        }
    }
    public void UnloadImages()
    {
        // The image is cleared first so it does not keep showing a texture that is unloaded.
        image.texture = null;
        if (textures != null)
        {
            for (int i = 0; i < textures.Length; i++)
            {
                Texture2D tex = textures[i];
                textures[i] = null;
                Resources.UnloadAsset(tex);
                tex = null;
            }
            textures = null;
        }
    }

    public IEnumerator NukeMethod()
    {
        bool forward = true;
        int i = 0;
        bool play = true;
        int count = textures.Length;
        while (play)
        {
            image.texture = textures[i];

            yield return new WaitForSeconds(animationSpeed);
            if (forward)
            {
                i++;

                if (i == count)
                {
                    // Without loop, the coroutine ends after the last frame has been shown for one
                    // interval.
                    if (!loop)
                    {
                        yield break;
                    }
                    // In ping-pong the end frames show twice: with three frames the order is
                    // 0,1,2,2,1,0,0,1 and so on.
                    if (pinpong)
                    {
                        forward = false;
                        i--;
                    }
                    else
                    {
                        i = 0;
                    }
                }

            }
            else
            {
                i--;

                if (i < 0)
                {
                    if (!loop)
                    {
                        yield break;
                    }

                    if (pinpong)
                    {
                        forward = true;
                        i++;
                    }
                    else
                    {
                        i = count - 1;
                    }
                }

            }
        }
    }

    public void Play()
    {
        LoadImages();
        // Started by name so that Stop can end it with StopCoroutine by the same name.
        StartCoroutine("NukeMethod");
    }

    public void Stop()
    {
        StopCoroutine("NukeMethod");
        UnloadImages();
    }

    void OnEnable()
    {
        if (playOnEnable)
        {
            Play();
        }
    }

    void OnDisable()
    {
        Stop();
    }
}
