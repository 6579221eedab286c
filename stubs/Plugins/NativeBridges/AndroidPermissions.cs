// Stand-in for the Android permission bridges (AndroidPermissions, AndroidCheckPermission).
// It answers as a desktop would: there is no runtime permission system, so no permission request
// can be shown and every permission is held; the app's own "permission granted" path runs.
// OnCameraDialogWitchCallback (a request dialog) grants at once; OnCameraDecline, the answer to a
// refused camera, goes straight to the app's repeated-decline handler.
using System;
using System.Collections.Generic;

public class AndroidPermissions
{
    public static readonly AndroidPermissions instance = new AndroidPermissions();

    readonly List<Action> successCallbacks = new List<Action>();

    public bool CanShowPermissionRequest(string permission)
    {
        return false;
    }

    public bool HasPermission(string permission)
    {
        return true;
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
