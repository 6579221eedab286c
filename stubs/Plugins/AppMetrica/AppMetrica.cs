// Stand-in for the Yandex AppMetrica Unity plugin (AppMetrica.Instance, IYandexAppMetrica,
// Coordinates). Nothing is sent anywhere: ReportEvent records each event in memory
// (AppMetrica.Reported, stand-in only; EngineLoop.Reset clears it) and prints it.
using System;
using System.Collections;
using System.Collections.Generic;

public interface IYandexAppMetrica
{
    void ReportEvent(string message, Hashtable parameters);
}

public class Coordinates
{
    public double Latitude { get; set; }
    public double Longitude { get; set; }
}

public static class AppMetrica
{
    static readonly Recorder recorder = new Recorder();

    static AppMetrica()
    {
        UnityEngine.EngineLoop.Resetting += () => { lock (recorder.events) recorder.events.Clear(); };
    }

    public static IYandexAppMetrica Instance
    {
        get { return recorder; }
    }

    // Stand-in only: the events reported so far, oldest first.
    public static List<KeyValuePair<string, Hashtable>> Reported
    {
        get { return recorder.events; }
    }

    class Recorder : IYandexAppMetrica
    {
        public readonly List<KeyValuePair<string, Hashtable>> events = new List<KeyValuePair<string, Hashtable>>();

        public void ReportEvent(string message, Hashtable parameters)
        {
            lock (events) events.Add(new KeyValuePair<string, Hashtable>(message, parameters));
            Console.WriteLine("[AppMetrica] " + message + " " + JSON.JsonEncode(parameters));
        }
    }
}
