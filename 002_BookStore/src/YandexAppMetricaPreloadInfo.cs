/*
 * Serializable holder for a tracking ID and free-form string pairs. The dictionary starts empty,
 * and callers fill it through AdditionalInfo.
 */
using System;
using System.Collections.Generic;

[Serializable]
public sealed class YandexAppMetricaPreloadInfo
{
    public YandexAppMetricaPreloadInfo(string trackingId)
    {
        TrackingId = trackingId;
        AdditionalInfo = new Dictionary<string, string>();
    }

    public string TrackingId { get; private set; }
    public Dictionary<string, string> AdditionalInfo { get; private set; }
}
