/*
 * Converts SDK Coordinates into an Android Location through JNI, setting only latitude and
 * longitude with an empty provider name.
 */
using UnityEngine;

public static class YandexAppMetricaExtensionsAndroid
{
    public static AndroidJavaObject ToLocation(this Coordinates self)
    {
        var result = new AndroidJavaObject("android.location.Location", string.Empty);
        result.Call("setLatitude", self.Latitude);
        result.Call("setLongitude", self.Longitude);
        return result;
    }
}
