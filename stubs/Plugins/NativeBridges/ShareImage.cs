// Stand-in for the ShareImage native bridge (share sheet, camera access status, native alert).
// It answers as a desktop would: there is no camera-permission gate, so hasCameraAccessStatus
// gives 1 (access not refused) and the app's own camera path runs; the share sheet and the alert
// do not exist, so those calls print what they were asked to show (and Shared records the
// paths until EngineLoop.Reset).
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
        return 1;
    }

    public static void showAlertMessage(string title, string message, string okButton, string cancelButton)
    {
        Console.WriteLine("[ShareImage] alert: " + title + ": " + message + " [" + okButton + "] [" + cancelButton + "]");
    }
}
