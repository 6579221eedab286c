/*
 * Checks the app's smaller root scripts through the booted app: local reminders around pausing,
 * the contact-us mail link, the notification plugin's JSON parser, and the AppMetrica location and
 * preload-info objects.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace BookStore.Tests
{
    /// <summary>The misc root scripts: reminders, mail, plugin pieces.</summary>
    public class RootScriptsTests : AppTest
    {
        [Fact]
        public void LeavingTheAppSchedulesThreeRemindersAndComingBackClearsThem()
        {
            // A reminder of the last run is cleared at start.
            var manager = UTNotifications.Manager.Instance;
            manager.ScheduleNotification(DateTime.Now.AddHours(1), "t", "x", 1, null, null, 1);
            BootToStore();
            Assert.Empty(manager.Scheduled);
            // Phone.Type echoes the command it handled. Pausing schedules reminders with ids 24,
            // 48 and 72, and resuming cancels them and sets the badge back to 0.
            Assert.Equal("pause", Start.Phone.Type("pause"));
            Assert.Equal(new[] { 24, 48, 72 }, manager.Scheduled.OrderBy(id => id));
            Assert.Equal("resume", Start.Phone.Type("resume"));
            Assert.Empty(manager.Scheduled);
            Assert.Equal(0, manager.Badge);
        }

        [Fact]
        public void ContactUsOpensAMailtoAddressWithTheUsersDetails()
        {
            // The user's id is the one the service gave the device's account.
            BootToStore();
            string id;
            // Exactly one user exists after booting, so Single finds the device's account; the
            // lock guards the service's shared state.
            lock (service.State) id = service.State.Users.Values.Single().Id;
            Mail.OpenContactUs();
            string body = "ID пользователя: " + id + "\nПриложение: Магазин книг\nВерсия: " + Application.version + " (" + SystemInfo.operatingSystem + ")\n";
            // Subject and body are each escaped with Uri.EscapeDataString, so the Cyrillic text
            // and the newlines appear percent-encoded in the link.
            Assert.Equal("mailto:info@support-contact.example?subject=" + Uri.EscapeDataString("Магазин книг") + "&body=" + Uri.EscapeDataString(body), Application.OpenedURLs.Last());
        }

        [Fact]
        public void UTNotificationsJsonParsesAValue()
        {
            // Indexing walks the nested objects, and Value gives the number back as the string
            // "5".
            Assert.Equal("5", UTNotifications.JSON.Parse("{\"a\":{\"b\":5}}")["a"]["b"].Value);
        }

        [Fact]
        public void AppMetricaCoordinatesAndPreloadInfoHoldTheirValues()
        {
            // ToLocation builds a Java object whose getters return the same latitude and
            // longitude.
            AndroidJavaObject location = new Coordinates { Latitude = 55.75, Longitude = 37.62 }.ToLocation();
            Assert.Equal(55.75, location.Call<double>("getLatitude"));
            Assert.Equal(37.62, location.Call<double>("getLongitude"));
            var preload = new YandexAppMetricaPreloadInfo("track-1");
            preload.AdditionalInfo["source"] = "test";
            Assert.Equal("track-1", preload.TrackingId);
            // The one entry added to AdditionalInfo is the only one it holds.
            Assert.Single(preload.AdditionalInfo);
        }
    }
}
