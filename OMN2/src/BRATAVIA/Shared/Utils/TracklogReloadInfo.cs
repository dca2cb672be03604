/*
 * Keeps a small text file with the data needed to pick up tracklog recording after a restart: the
 * GPX database ID, the zero-based track and segment indexes, and GPS settings. Save writes the
 * seven lines, and Load reads them back in the same order. UpdateApp then reopens the GPX and
 * points StaticData's tracklog references at the saved track and segment. Clear stops recording
 * and removes both the text file and the tracklog GPX file.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using OMN2.Map;
using OMN2.Utils;

namespace BRATAVIA.Shared.Utils
{
  public static class TracklogReloadInfo
  {
    /// <summary>
    /// These static fields act as the shared copy of the restore file's contents. -1 means no index
    /// is stored.
    /// </summary>
    public static string TracklogGpxDbId = "";
    public static int TrackCount = -1;
    public static int TrackSegCount = -1;

    public static bool Recording = false;
    public static bool Paused = false;

    public static int GpsSeconds, GpsMetres;
    public static string DefaultTkIcon;
    public static bool AddAccuracyToTrackPointComment;

    /// <summary>
    /// There is no await in this method, so it completes synchronously. A missing file clears
    /// Recording, and Recording is never set to true here.
    /// </summary>
    public static async Task<bool> Load()
    {
      string sFileName = "";

      try
      {
        sFileName = StaticSettings.TracklogTxt();

        if (!File.Exists(sFileName))
        {
          Recording = false;
          return false;
        }

        using (StreamReader sw = new StreamReader(sFileName))
        {
          TracklogGpxDbId = sw.ReadLine();
          TrackCount  = int.Parse(sw.ReadLine());
          TrackSegCount = int.Parse(sw.ReadLine());
          GpsSeconds = int.Parse(sw.ReadLine());
          GpsMetres = int.Parse(sw.ReadLine());
          DefaultTkIcon = sw.ReadLine();
          AddAccuracyToTrackPointComment = bool.Parse(sw.ReadLine());
        }

        return true;
      }
      catch (Exception ex)
      {
        // A file with a missing line or a bad value is deleted, so it cannot fail on every start.
        if (File.Exists(sFileName))
        {
          File.Delete(sFileName);
        }
        Console.WriteLine(ex);
        return false;
      }
    }

    public static async Task UpdateApp()
    {
      try
      {
        if (!await Load()) return;
        
        // Saves and closes a copy that is already open, so the reopen below loads it fresh from
        // the database.
        foreach (var gpx in GPXManager.GPXS.ToList())
        {
          if (gpx.DatabaseID == TracklogGpxDbId)
          {
            await GPXManager.Save(StaticData.TracklogGpx);
            await GPXManager.CloseFileId(TracklogGpxDbId);
          }
        }

        await GPXManager.OpenGpxFromDb(TracklogGpxDbId);

        foreach (var gpx in GPXManager.GPXS)
        {
          if (gpx.DatabaseID == TracklogGpxDbId)
          {
            StaticData.TracklogGpx = gpx;

            // These returns leave the whole method. A stored index of -1 or one out of range
            // leaves the track or segment reference unset and skips the GPX file check below.
            // Example: TrackCount 2 with three tracks selects Tracks[2].
            if (TrackCount < 0 || gpx.Tracks.Count <= TrackCount) return;
            StaticData.TracklogTrk = gpx.Tracks[TrackCount];

            if (TrackSegCount < 0 || gpx.Tracks[TrackCount].trkseg.Count <= TrackSegCount) return;
            StaticData.TracklogTrkseg = gpx.Tracks[TrackCount].trkseg[TrackSegCount];
          }
        }

        string sFileName = StaticSettings.TracklogGPX();
        
        if (File.Exists(sFileName))
        {
          var temp = GPXManager.LoadGPXDataFromFile(sFileName);
          
          // Saves the tracklog only if the tracklog GPX file holds at least one track with at
          // least one segment.
          if (temp.Tracks.Count < 1 || temp.Tracks[0].trkseg.Count < 1) return;
          await GPXManager.Save(StaticData.TracklogGpx);
        }




      }
      catch (Exception ex)
      {
        Console.WriteLine(ex);
      }
    }
    public static void Save()
    {
      try
      {
        // Blocks until the tracklog GPX has been saved, before the indexes are written.
        Task.Run(async () =>
        {
          await GPXManager.Save(StaticData.TracklogGpx);
        }).GetAwaiter().GetResult();
        
        TrackCount = -1;
        TrackSegCount = -1;

        if (StaticData.TracklogGpx != null)
        {
          TracklogGpxDbId = StaticData.TracklogGpx?.DatabaseID;
          
          if (StaticData.TracklogGpx?.Tracks != null && StaticData.TracklogTrk != null)
          {
            // The count starts at -1 and goes up until the IDs match, which gives a zero-based
            // index. Example: three tracks with the recording one second gives 1. With no match it
            // ends at the last index.
            foreach (var track in StaticData.TracklogGpx?.Tracks)
            {
              TrackCount++;
              if (track.Id == StaticData.TracklogTrk?.Id) break;
            }
          }

          if (StaticData.TracklogTrk != null)
          {
            foreach (var ts in StaticData.TracklogTrk.trkseg)
            {
              TrackSegCount++;
              if (ts.Id == StaticData.TracklogTrkseg.Id) break;
            }
          }
        }

        string sFileName = StaticSettings.TracklogTxt();

        if (File.Exists(sFileName))
        {
          File.Delete(sFileName);
        }

        // The line order here must match the reads in Load exactly.
        using (StreamWriter sw = new StreamWriter(sFileName))
        {
          sw.WriteLine(TracklogGpxDbId);
          sw.WriteLine(TrackCount);
          sw.WriteLine(TrackSegCount);
          sw.WriteLine(StaticSettings.GpsSeconds);
          sw.WriteLine(StaticSettings.GpsMetres);
          sw.WriteLine(StaticSettings.DefaultTkIcon);
          sw.WriteLine(StaticSettings.AddAccuracyToTrackPointComment);
        }
      }
      catch (Exception)
      {
        // ignored
      }
    }
    /// <summary>
    /// Saves the tracklog GPX before deleting its file, so recorded points are kept in storage.
    /// </summary>
    public static void DeleteGpxFile()
    {
      try
      {
        Task.Run(async () =>
        {
          await GPXManager.Save(StaticData.TracklogGpx);
        }).GetAwaiter().GetResult();

        string sFileName = StaticSettings.TracklogGPX();
        
        if (File.Exists(sFileName))
        {
          File.Delete(sFileName);
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex);
      }
    }

    /// <summary>
    /// StartupChecker's settings reset calls this method, which leaves no tracklog to restore.
    /// </summary>
    public static void Clear()
    {
      Recording = false;
      
      DeleteGpxFile();
      
      TracklogGpxDbId = "";
      TrackCount = -1;
      TrackSegCount = -1;
      string sFileName = StaticSettings.TracklogTxt();

      if (File.Exists(sFileName))
      {
        File.Delete(sFileName);
      }
    }

  }
}
