// Stand-in for the ShareImage native bridge (share sheet, camera access status, native alert).
// hasCameraAccessStatus gives 1 (camera access not refused), or 0 when the phone holds no camera
// permission (AndroidPermissions.CameraDenied). The share sheet and the alert do not exist, so those
// calls print what they were asked to show (the alert to the log; Shared records the share paths
// until EngineLoop.Reset).
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShareImage : MonoBehaviour
{
    // Stand-in only: the image paths handed to ShareScreenshotWithText, oldest first.
    public static readonly List<string> Shared = new List<string>();

    static ShareImage()
    {
        EngineLoop.Resetting += Shared.Clear;
    }

    public void ShareScreenshotWithText(string path)
    {
        Shared.Add(path);
        Console.WriteLine("[ShareImage] share " + path);
    }

    public static int hasCameraAccessStatus()
    {
        return AndroidPermissions.CameraDenied ? 0 : 1;
    }

    public static void showAlertMessage(string title, string message, string okButton, string cancelButton)
    {
        Debug.Log("[ShareImage] alert: " + title + ": " + message + " [" + okButton + "] [" + cancelButton + "]");
    }
}
