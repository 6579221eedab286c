// Stand-in for the Android permission bridges (AndroidPermissions, AndroidCheckPermission).
// It answers as a phone whose permissions were settled before: no permission request is left to
// show, and every permission is held, but the camera when CameraDenied (the start's
// --camera denied: the user refused it for good). OnCameraDialogWitchCallback (a request dialog)
// grants at once; OnCameraDecline, the answer to a refused camera, goes straight to the app's
// repeated-decline handler.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AndroidPermissions
{
    public static readonly AndroidPermissions instance = new AndroidPermissions();

    /// Stand-in only: the phone holds no camera permission (also read by ShareImage); false again after EngineLoop.Reset.
    public static bool CameraDenied;

    readonly List<Action> successCallbacks = new List<Action>();

    static AndroidPermissions()
    {
        EngineLoop.Resetting += () => CameraDenied = false;
    }

    public bool CanShowPermissionRequest(string permission)
    {
        return false;
    }

    public bool HasPermission(string permission)
    {
        return !(CameraDenied && permission == "CAMERA");
    }

    public void AddSuccessCallback(Action callback)
    {
        successCallbacks.Add(callback);
    }

    internal void Granted()
    {
        Action[] callbacks = successCallbacks.ToArray();
        successCallbacks.Clear();
        foreach (Action callback in callbacks) callback();
    }
}

public class AndroidCheckPermission
{
    public static readonly AndroidCheckPermission instance = new AndroidCheckPermission();

    public Action onRepeateCameraDecline;

    public void OnCameraDialogWitchCallback(string permission, string callbackMethodName)
    {
        AndroidPermissions.instance.Granted();
    }

    public void OnCameraDecline()
    {
        if (onRepeateCameraDecline != null) onRepeateCameraDecline();
    }
}
