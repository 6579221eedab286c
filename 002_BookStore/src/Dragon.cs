/*
 * Flip-book animation that shows sprites in turn on an Image, holding each one for animationSpeed
 * seconds. It starts when the object is enabled, if allowed, and stops when it is disabled. It can
 * run once, loop from the start, or ping-pong.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Dragon : MonoBehaviour
{
	public Image image;
	public Sprite[] sprites;
	public float animationSpeed;
	public Boolean loop = true;
	public Boolean pinpong = true;
	public Boolean playOnEnable = true;

    void OnEnable()
    {
		if (playOnEnable)
		{
        	// The coroutine is started by name so that OnDisable can stop it by the same name.
        	StartCoroutine("nukeMethod");
		}
    }

    void OnDisable()
    {
        StopCoroutine("nukeMethod");
    }

    public IEnumerator nukeMethod()
    {
        Boolean forward = true;
        int i = 0;
		Boolean play = true;
		int count = sprites.Length;
		while (play)
        {
            image.sprite = sprites[i];
			yield return new WaitForSeconds(animationSpeed);
			if (forward)
			{
				i++;
				if (i == count)
				{
					if (!loop)
					{
						yield break;
					}
					if (pinpong)
					{
						forward = false;
						// Ping-pong skips repeating the end frames. With 4 sprites the order is
						// 0,1,2,3,2,1,0,1, and with one sprite it stays on index 0.
						i = Math.Max(count - 2, 0);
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
						i = Math.Min(1, count - 1);
					}
					else
					{
						// Without ping-pong the backward branch jumps to the last sprite; this
						// branch runs only when forward has been cleared by ping-pong.
						i = count - 1;
					}
				}
			}
		}
	}
}
