// Stand-in for the Yandex AppMetrica Unity plugin (AppMetrica.Instance, IYandexAppMetrica,
// Coordinates). Nothing is sent anywhere: ReportEvent prints each event.
using System;
using System.Collections;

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
    static readonly Printer printer = new Printer();

    public static IYandexAppMetrica Instance
    {
        get { return printer; }
    }

    class Printer : IYandexAppMetrica
    {
        public void ReportEvent(string message, Hashtable parameters)
        {
            Console.WriteLine("[AppMetrica] " + message + " " + JSON.JsonEncode(parameters));
        }
    }
}
