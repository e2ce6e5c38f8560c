using System;
using Ralrazo.Localization;
using System.Windows;
using System.Linq;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Threading;
using Microsoft.Phone.Notification;
using Ralrazo.Host;
using Ralrazo.Helpers;
using Ralrazo.Navigation;
using Ralrazo.NewCore.API;
using Ralrazo.NewCore.Utilities;
using Ralrazo.NewCore.ViewModels;
using Ralrazo.Server;
using Ralrazo.Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ralrazo.Tests
{
    /// <summary>
    /// Each test: the server stand-in on a free loopback port with fresh state, and a fresh phone store.
    /// </summary>
    public abstract class FreshPhone : IDisposable
    {
        protected FreshPhone()
        {
            this.Server = ApiServer.Start();
            Environment.SetEnvironmentVariable("RALRAZO_API", this.Server.BaseUrl);
            // The last test's app may still be finishing work in the store.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    PhoneDriver.WipeStore();
                    break;
                }
                catch (IsolatedStorageException) when (attempt < 20)
                {
                    Thread.Sleep(200);
                }
            }

            NewStart();
        }

        protected ApiServer Server { get; private set; }

        /// <summary>
        /// What a new start of the app forgets: everything the process held, not the store.
        /// </summary>
        protected static void NewStart()
        {
            IsolatedStorageSettings.Reset();
            typeof(ConcreteRalrazoModel).GetField("token", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(ConcreteRalrazoModel).GetField("localStorage", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(SettingsModel).GetProperty("Instance").SetValue(null, null);
            App.MainPageViewModel = null;
            foreach (string name in new[] { "SettingsModel", "UploadViewModel" })
            {
                typeof(App).GetProperty(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).SetValue(null, null);
            }

            ViewModelBase.RefreshTimeStamps = null;
            ViewModelBase.DeletedPhotos = null;
            ViewModelBase.ActionedFriendRequests = null;
            NavigationExtension.AddAllParams(new List<NavigationExtension.PageParamObject>());
            HtmlParser.HtmlParserInstance.NotificationsParsed = null;
            PushNotificationHandler.Instance.RefreshNewsFeed = null;
            PushNotificationHandler.Instance.IsInitialized = false;

            // Each test's phone is a fresh one: it has no push channel yet.
            HttpNotificationChannel channel = HttpNotificationChannel.Find("RalrazoPushChannel");
            if (channel != null)
            {
                channel.Close();
            }

            // What App does at its start before the model is used.
            new SettingsModel(new LocalStorageHelper());

            // App keeps a settings model it finds, so the app and SettingsModel.Instance share one, as
            // on the phone.
            typeof(App).GetProperty("SettingsModel", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).SetValue(null, SettingsModel.Instance);
        }

        /// <summary>
        /// The model as the app builds it.
        /// </summary>
        protected static ConcreteRalrazoModel NewModel()
        {
            return new ConcreteRalrazoModel(new LocalStorageHelper(), new ConcreteModelHelper());
        }

        // The screen helpers the tests share.

        protected static PhoneDriver SignedIn(string username, string password)
        {
            PhoneDriver phone = PhoneDriver.Start(MessageBoxResult.OK);
            phone.Tap("SignInButton");
            SignIn(phone, username, password);
            return phone;
        }

        /// <summary>
        /// Signs in from the sign-in page.
        /// </summary>
        protected static void SignIn(PhoneDriver phone, string username, string password)
        {
            phone.Type("UsernameTextBox", username);
            phone.Type("Password", password);
            phone.AppBar(StringLibrary.SignIn_SignInAction);
            phone.Wait();
        }

        protected static string[] Lines(PhoneDriver phone)
        {
            return phone.Screen().Split('\n').Select(line => line.Trim()).ToArray();
        }

        protected static string Line(PhoneDriver phone, string name)
        {
            return Lines(phone).First(line => line.StartsWith(name + " ["));
        }

        protected static string PageOf(PhoneDriver phone)
        {
            return phone.Page.GetType().Name;
        }

        /// <summary>The mean red, green and blue of a JPEG's pixels in a box given in fractions of its size.</summary>
        protected static double[] MeanColour(byte[] jpeg, double left, double top, double right, double bottom)
        {
            StbImageSharp.ImageResult image = StbImageSharp.ImageResult.FromMemory(jpeg, StbImageSharp.ColorComponents.RedGreenBlue);
            var sum = new double[3];
            int count = 0;
            for (int y = (int)(top * image.Height); y < (int)(bottom * image.Height); y++)
            {
                for (int x = (int)(left * image.Width); x < (int)(right * image.Width); x++, count++)
                {
                    for (int c = 0; c < 3; c++)
                    {
                        sum[c] += image.Data[(y * image.Width + x) * 3 + c];
                    }
                }
            }

            return sum.Select(value => value / count).ToArray();
        }

        public void Dispose()
        {
            // What the app left running (its tile agent) ends against the stopped server, not the next test's.
            this.Server.Dispose();
            PhoneDriver.WaitForLeftWork();
            Environment.SetEnvironmentVariable("RALRAZO_API", null);
        }
    }
}
