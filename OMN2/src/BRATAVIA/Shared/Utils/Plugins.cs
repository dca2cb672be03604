/*
 * Works out which paid plugins the signed-in user holds and caches each answer as a yes/no flag.
 * The first read of a flag property calls SetInternal, which calls PluginAvailable, which calls
 * Load. Load fills the shared list once from cloud map rows and blocks the caller until the query
 * finishes. Reset empties the list and the cached flags, so the next read loads again.
 * NoValidSubscription builds its message from the same flags, so showing it can also start a load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;
using OMN2.Utils;
using OMN2Core.DataObject;
using BRATAVIA.Shared.Models;
using CALROREX.Azure;


namespace BRATAVIA.Shared.Utils
{
  public static class Plugins
  {
    /// <summary>
    /// One entitlement row; ProductName is the key that the flag lookups match on.
    /// </summary>
    private class Plugin
    {
      public string ProductName { get; set; }
      public string MapName { get; set; }
      public DateTime Purchased { get; set; }
    }

    /// <summary>
    /// Replaces the list with an empty one, so the next flag read passes Load's "already loaded"
    /// guard and queries the cloud again.
    /// </summary>
    public static void Reset()
    {
      _plugins = new List<Plugin>();
      _mobileDownload = null;
      _melvatraServices = null;
      _desktopDownload = null;
      _streaming = null;
    }


    #region Private 
    /// <summary>
    /// Shared cache of entitlement rows. Load fills it, the lookups read it, and both lock on it.
    /// </summary>
    private static List<Plugin> _plugins = new List<Plugin>();
    private static bool? _mobileDownload = null;
    private static bool? _melvatraServices = null;
    private static bool? _desktopDownload = null;
    private static bool? _streaming = null;
    /// <summary>
    /// Set while Load runs, so that a nested or repeated call returns at once instead of starting a
    /// second query.
    /// </summary>
    private static bool Loading = false;
    #endregion

    #region Static Properties

    public static bool MobileDownload
    {
      get
      {
        // The flag is computed once per Reset. SetInternal always assigns a bool, so .Value below
        // cannot meet an empty nullable.
        if (!_mobileDownload.HasValue)
        {
          SetInternal("Mobile Download", ref _mobileDownload);
        }

        return _mobileDownload.Value;
      }
    }

    public static bool MelvatraServices
    {
      get
      {
        if (!_melvatraServices.HasValue)
        {
          SetInternal("Melvatra Services", ref _melvatraServices);
        }

        return _melvatraServices.Value;
      }
    }

    public static bool DesktopDownload
    {
      get
      {
        if (!_desktopDownload.HasValue)
        {
          SetInternal("Desktop Download", ref _desktopDownload);
        }

        return _desktopDownload.Value;
      }
    }

    public static bool Streaming
    {
      get
      {
        if (!_streaming.HasValue)
        {
          SetInternal("Map Streaming", ref _streaming);
        }

        return _streaming.Value;
      }
    }

    /// <summary>
    /// Same value as DesktopDownload. A mobile-only entitlement does not count here.
    /// </summary>
    public static bool CanDownload => DesktopDownload;


    #endregion

    #region Static functions



    private static void SetInternal(string aMapName, ref bool? aInternal)
    {
      aInternal = PluginAvailable(aMapName);
    }

    private static void SetInternal(string aMapName, ref DateTime? aInternal)
    {
      aInternal = PluginAvailable(aMapName) ? PluginAvailableDate(aMapName) : DateTime.MinValue;
    }

    /// <summary>
    /// Compares product names without regard to case and returns on the first match. It loops over
    /// a ToList snapshot of the list.
    /// </summary>
    private static bool PluginAvailable(string aMapName)
    {
      Load();

      lock (_plugins)
      {
        if (_plugins != null)
        {
          foreach (Plugin plugin in _plugins.ToList())
          {
            if (string.Compare(plugin.ProductName, aMapName, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
              return true;
            }
          }
        }

        return false;
      }
    }

    /// <summary>
    /// Returns the Purchased date of the first row whose product name matches, or DateTime.MinValue
    /// if none matches or the list is null.
    /// </summary>
    private static DateTime PluginAvailableDate(string aMapName)
    {
      Load();

      lock (_plugins)
      {
        if (_plugins != null)
        {
          foreach (Plugin plugin in _plugins.ToList())
          {
            if (string.Compare(plugin.ProductName, aMapName, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
              return plugin.Purchased;
            }
          }
        }

        return DateTime.MinValue;
      }
    }

    #endregion

    #region Startup

    public static void Load()
    {
      try
      {
        lock (_plugins)
        {
          // A load that kept no rows leaves the count at 0, so the next call queries again.
          if (Loading || _plugins.Count > 0)
          {
            return;
          }

          Loading = true;

          _plugins.Clear();

          MobileServiceCollection<UMaps, UMaps> umaps = null;

          // Task.Run followed by GetResult runs the async cloud calls on the thread pool and
          // blocks this thread, inside the lock, until they finish. The IDs cover linked
          // subscription users, the user and the demo user, and rows with MyMaps set are excluded.
          Task.Run(async () =>
          {
            var ids = await AzureCloud.GetSubsProductUserIds((int)StaticSettings.UserId);
            ids.Add((int)StaticSettings.UserId);
            ids.Add(StaticData.DemoUserId);
            umaps = await AzureCloud.UMapsTable.Where(u =>!u.MyMaps && ids.Contains(u.UserId))
                                                .OrderBy(u=> u.ProductName)
                                                .ThenBy(u => u.MapName)
                                                .ToCollectionAsync();
          }).GetAwaiter().GetResult();

          if (umaps != null)
          {
            foreach (var umap in umaps)
            {
              var plugin = new Plugin()
              {
                ProductName = umap.ProductName,
                MapName = umap.MapName,
                Purchased = umap.PurchasedDate
              };

              // Keeps only rows whose MapName contains "Plugins". Example: a row with ProductName
              // "Map Streaming" and MapName "Plugins" makes Streaming true.
              if (plugin.MapName.Contains("Plugins"))
              {
                _plugins.Add(plugin);
              }
            }
          }


          // With only the standard services subscription, each of the three products below is
          // added if no row already has that exact name. This check is case-sensitive, unlike
          // PluginAvailable.
          if (MySubscriptions.JustStandardServices())
          {
            bool bFound = true;
            foreach (var plugin in _plugins)
            {
              if (plugin.ProductName == "Melvatra Services") bFound = false;
            }

            if (bFound)
            {
              var plugin = new Plugin()
              {
                MapName = "Plugins",
                ProductName = "Melvatra Services",
                Purchased = new DateTime(2017, 11, 30)
              };
              _plugins.Add(plugin);
            }

            bFound = true;
            foreach (var plugin in _plugins)
            {
              if (plugin.ProductName == "Map Streaming") bFound = false;
            }

            if (bFound)
            {
              var plugin = new Plugin()
              {
                MapName = "Plugins",
                ProductName = "Map Streaming",
                Purchased = new DateTime(2017, 11, 30)
              };
              _plugins.Add(plugin);
            }

            bFound = true;
            foreach (var plugin in _plugins)
            {
              if (plugin.ProductName == "Mobile Download") bFound = false;

            }

            if (bFound)
            {
              var plugin = new Plugin()
              {
                MapName = "Plugins",
                ProductName = "Mobile Download",
                Purchased = new DateTime(2017, 11, 30)
              };
              _plugins.Add(plugin);
            }
          }
        }

      }
      catch (Exception)
      {
        // ignored
      }
      finally
      {
      // Runs even on failure, so a query that throws does not block later loads.
      Loading = false;
      }

      // Any exception is swallowed, so a failed load leaves the flags false for this session.
      if (_plugins.Count < 1) _plugins = new List<Plugin>();
    }


    public static async Task NoValidSubscription()
    {
      string sMessage = "";

      sMessage = "Maps can only be downloaded if you have a valid subscription that enables map download or if the map was purchased within the last 2 years. Please see Settings->My Subscriptions for more information. To view this map, use the View Map option which will stream the map over your internet connection.";

      // A user with the mobile entitlement but not the desktop one gets the longer text that says
      // the subscription does not allow download on PC or macOS.
      if (MobileDownload && !DesktopDownload)
      {
        sMessage = "Maps can only be downloaded if you have a valid subscription that enables map download or if the map was purchased within the last 2 years. Your current subscription does not enable map download on PC or macOS. If you wish to upgrade please contact sales@mapsupplier.example. Please see Settings->My Subscriptions for more information. To view this map, use the View Map option which will stream the map over your internet connection.";
      }

      // While the current UTC time is before this fixed cutoff, the streaming hint is added to the
      // message.
      if (DateTime.UtcNow < new DateTime(2018, 9, 1))
      {
        sMessage += " To view this map, use the View Map option which will stream the map over your internet connection.";
      }
       
      await MessageBoxShared.ShowAsync(sMessage, "No valid subscription.");
    }

    #endregion
    /// <summary>
    /// Returns the local machine's date at midnight; no server is asked.
    /// </summary>
    public static DateTime ServerDateTime
    {
      get
      {
        return DateTime.Today.Date;
      }
    }
  }
}
