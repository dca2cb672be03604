/*
 * Base of the tests that drive the model. The test host runs with HOME set to a folder of its
 * own (see the project file: Mono reads HOME once per process); each test starts with that
 * folder emptied, so with fresh settings, a fresh local cloud store, no open GPX files, the
 * built-in styles and travel-time profiles, and a folder of its own for GPX files. The tests
 * share static state, so they run one at a time.
 */
using System;
using System.IO;
using BRATAVIA.Shared.ViewModels;
using CALROREX.Azure;
using OMN2.Map;
using OMN2.Models;
using OMN2.Services;
using OMN2.Utils;
using OMN2Core.Utils;
using Xunit;

namespace OMN2.Tests
{
    [CollectionDefinition("Model", DisableParallelization = true)]
    public class ModelCollection
    {
    }

    [Collection("Model")]
    public abstract class ModelTest : IDisposable
    {
        protected readonly string Home;

        protected ModelTest()
        {
            Home = FreshHome();

            StaticData.Init();
            StaticData.LeftMap = null;
            StaticData.DontSaveSettings = false;
            StaticSettings.Initialize().GetAwaiter().GetResult();
            // The test host runs a shadow copy of the program, away from its Web.config.
            UseServer(8080);
            GPXManager.GPXS = new DirtyCollection<GPX>();
            // The view models of a program started by an earlier test (print, Data Explorer) stay subscribed.
            typeof(GPXManager).GetField(nameof(GPXManager.GPXSelectionEventUpdate), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            MelvatraStyleManager.Clear();
            MelvatraStyleManager.Load().GetAwaiter().GetResult();
            EstimatedTimeViewModel.Clear();
            EstimatedTimeViewModel.Load().GetAwaiter().GetResult();
        }

        // Empties the test host's HOME and gives the folder in it for a test's own files.
        internal static string FreshHome()
        {
            var testHome = Environment.GetEnvironmentVariable("HOME");
            if (testHome == null || Path.GetFileName(testHome.TrimEnd('/')) != "testhome")
                throw new InvalidOperationException("Run the tests through dotnet test, which sets HOME to a test folder.");
            foreach (var entry in Directory.GetFileSystemEntries(testHome))
            {
                if (Directory.Exists(entry)) Directory.Delete(entry, true); else File.Delete(entry);
            }
            return Directory.CreateDirectory(Path.Combine(testHome, "files")).FullName;
        }

        // The program's own setting names the server on the port; the local store starts afresh.
        protected void UseServer(int aPort)
        {
            WebSettings.Instance.Load(WriteFile("Web.config", "<configuration><appSettings><add key=\"MobileServiceUrl\" value=\"http://127.0.0.1:" + aPort
                + "/\"/><add key=\"ConnectivityUrl\" value=\"http://127.0.0.1:" + aPort + "/\"/></appSettings></configuration>"));
            File.Create(AzureCloud.DatabaseFullPathName()).Dispose();
            AzureCloud.DeleteDatabase();
            AzureCloud.OpenOrCreateLocalDb().GetAwaiter().GetResult();
        }

        protected string WriteFile(string aName, string aText)
        {
            var path = Path.Combine(Home, aName);
            File.WriteAllText(path, aText);
            return path;
        }

        public void Dispose()
        {
            GPXManager.GPXS = new DirtyCollection<GPX>();
        }
    }
}
