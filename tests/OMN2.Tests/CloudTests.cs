/*
 * Cloud jobs against the server replacement, started by each test on a free loopback port with a
 * data folder of its own in the test home: sign-in, GPX rows carried from one local store to a
 * fresh one, the subscription list of an account, and the styles and travel-time profiles a second machine starts with.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using BRATAVIA.Shared.Models;
using BRATAVIA.Shared.ViewModels;
using CALROREX.Azure;
using CALROREX.Mac;
using OMN2.Models;
using OMN2.Services;
using OMN2.Utils;
using OMN2Core.DataObject;
using Newtonsoft.Json.Linq;
using Xunit;

namespace OMN2.Tests
{
    public class CloudTests : ModelTest, IDisposable
    {
        private const string Email = "walker@example.org";
        private const string Password = "Ben Nevis 1345";
        private const int UserId = 42;

        private readonly string _data;
        private readonly Process _server;

        public CloudTests()
        {
            _data = Path.Combine(Home, "server");
            Directory.CreateDirectory(_data);
            ServerData.AddAccount(_data, Email, Password, UserId);

            _server = ServerData.Start(_data, out int port);
            UseServer(port);
        }

        [Fact]
        public void LoginStoresTheUserIdAndRefusesAWrongPassword()
        {
            Assert.False(AzureCloud.Login(Email, "wrong").GetAwaiter().GetResult());
            Assert.False(StaticSettings.IsLoggedIn);

            Assert.True(AzureCloud.Login(Email, Password).GetAwaiter().GetResult());
            Assert.Equal(UserId, StaticSettings.UserId);
            StaticSettings.Initialize().GetAwaiter().GetResult();
            Assert.Equal(UserId, StaticSettings.UserId);
        }

        [Fact]
        public void ARowPushedFromOneStoreIsPulledIntoAFreshStore()
        {
            Assert.True(AzureCloud.Login(Email, Password).GetAwaiter().GetResult());
            var row = new GpxDb("Walk.gpx", "Hills") { UserId = UserId, GpxBytes = new byte[] { 1, 2, 3 } };
            AzureCloud.GpxTable.InsertAsync(row).GetAwaiter().GetResult();
            AzureCloud.SyncDbGPX().GetAwaiter().GetResult();

            AzureCloud.DeleteDatabase();
            AzureCloud.OpenOrCreateLocalDb().GetAwaiter().GetResult();
            Assert.True(AzureCloud.Login(Email, Password).GetAwaiter().GetResult());
            AzureCloud.SyncDbGPX().GetAwaiter().GetResult();

            var pulled = AzureCloud.GpxTable.Where(u => u.Id == row.Id).ToListAsync().GetAwaiter().GetResult().Single();
            Assert.Equal("Hills", pulled.Folder);
            Assert.Equal(new byte[] { 1, 2, 3 }, pulled.GpxBytes);
        }

        [Fact]
        public void TheSubscriptionListShowsOnlyPurchases()
        {
            Assert.True(AzureCloud.Login(Email, Password).GetAwaiter().GetResult());
            AzureCloud.SyncSubs().GetAwaiter().GetResult();
            MySubscriptions.Refresh().GetAwaiter().GetResult();
            Assert.Empty(MySubscriptions.Subscriptions);

            ServerData.AddPurchase(_data, UserId, "Standard", DateTime.UtcNow.AddYears(1));
            AzureCloud.SyncSubs().GetAwaiter().GetResult();
            MySubscriptions.Refresh().GetAwaiter().GetResult();
            Assert.Equal("Standard", MySubscriptions.Subscriptions.Single().Name);
        }

        [Fact]
        public void ASecondMachineStartsWithTheAccountsStylesAndTravelTimeProfilesAddingNone()
        {
            // Machine A, a new account: Walking at 4.5 km/h in Settings, then the Sync menu item.
            FirstStart();
            EstimatedTimeViewModel.GetEstimatedTime("Walking").Speed = 4.5;
            AzureCloud.FullSyncBackgroundTask().GetAwaiter().GetResult();

            // Machine B: the account's styles and profiles with A's edit, each once on the server.
            FirstStart();
            Assert.Equal(4.5, EstimatedTimeViewModel.GetEstimatedTime("Walking").Speed);
            Func<string, int> rows = aTable => JArray.Parse(File.ReadAllText(Path.Combine(_data, "tables", aTable + ".json"))).Count;
            Assert.Equal(new[] { 5, 18, 11 }, new[] { rows("EstimatedTimeDb"), rows("StyleLineDb"), rows("StyleWpDb") });
        }

        // A machine's first start: no settings, no local store, nothing loaded; it asks for the login, then syncs.
        private void FirstStart()
        {
            File.Delete(Path.Combine(StaticSettings.OMNDir, "Settings.xml"));
            AzureCloud.DeleteDatabase();
            EstimatedTimeViewModel.Clear();
            MelvatraStyleManager.Clear();
            // The start refreshes the program's windows, which its delegate holds.
            ServiceLocator.Instance.AddService(typeof(IDispatchOnUIThread), new DispatchAdapter(new Foundation.NSObject()));
            NSApplication.SharedApplication.Delegate = NSApplication.SharedApplication.Delegate ?? new AppDelegate();
            var start = Task.Run(() => StartupHelper.PerformStartupSteps(false));
            LoginWindow login = null;
            for (int i = 0; i < 600 && login == null; i++, Thread.Sleep(50))
                login = NSApplication.SharedApplication.Windows.OfType<LoginWindow>().FirstOrDefault(w => w.IsVisible);
            Assert.NotNull(login);
            Func<string, object> outlet = aName => login.WindowController.GetType().GetProperty(aName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(login.WindowController);
            ((NSTextField)outlet("TxtEmail")).TypeText(Email);
            ((NSTextField)outlet("TxtPassword")).TypeText(Password);
            ((NSButton)outlet("BtnLogin")).PerformClick(null);
            Assert.True(start.Wait(30000));
            StartupHelper.BackgroundTasksOnceStarted().GetAwaiter().GetResult();
        }

        public new void Dispose()
        {
            AzureCloud.DeleteDatabase();
            ServerData.Stop(_server);
            base.Dispose();
        }
    }

    /// <summary>
    /// The server replacement, started with its command line and data folder as its README gives them.
    /// </summary>
    internal static class ServerData
    {
        // Starts it on a free loopback port and waits until it answers.
        public static Process Start(string aData, out int aPort)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            aPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var arguments = "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OMNServer.exe") + "\" " + aPort + " \"" + aData + "\"";
            var server = Process.Start(new ProcessStartInfo("mono", arguments) { UseShellExecute = false });
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", aPort))
                        return server;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            Stop(server);
            throw new TimeoutException("The server replacement did not start.");
        }

        public static void Stop(Process aServer)
        {
            if (!aServer.HasExited)
                aServer.Kill();
            aServer.Dispose();
        }

        public static void AddAccount(string aData, string aEmail, string aPassword, int aUserId)
        {
            var file = Path.Combine(aData, "accounts.json");
            var accounts = File.Exists(file) ? JArray.Parse(File.ReadAllText(file)) : new JArray();
            accounts.Add(new JObject { ["Email"] = aEmail, ["Password"] = aPassword, ["UserId"] = aUserId });
            File.WriteAllText(file, accounts.ToString());
        }

        public static void AddPurchase(string aData, int aUserId, string aName, DateTime aExpires)
        {
            var file = Path.Combine(aData, "purchases.json");
            var purchases = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject { ["Subscriptions"] = new JArray() };
            ((JArray)purchases["Subscriptions"]).Add(new JObject { ["DbId"] = "s" + aUserId + aName, ["SubId"] = 1, ["Name"] = aName, ["UserId"] = aUserId,
                ["ProductUserId"] = 500, ["Created"] = DateTime.UtcNow.ToString("s"), ["Expires"] = aExpires.ToString("s") });
            File.WriteAllText(file, purchases.ToString());
        }
    }
}
