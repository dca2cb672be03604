/*
 * Counts application starts in a small text file so that repeated failed start-ups can trigger a
 * reset of the settings. EarlyCheckReset adds one to the count, or, once the stored value is above
 * 4, deletes the settings and the local database. CheckWithGuiReset asks the user before doing the
 * same. ResetStartupCheckerCount deletes the file, which sets the count back to zero.
 */
using System;
using System.IO;
using OMN2.Utils;
using CALROREX.Azure;

namespace BRATAVIA.Shared.Utils
{
  public static class StartupChecker
  {
    /// <summary>
    /// The threshold is a strict "greater than": a stored count of 5 triggers the reset, and 4 does
    /// not.
    /// </summary>
    static int _failedStarts = 4;

    /// <summary>
    /// Returns true only when a reset was done. In that case it does not add to the count.
    /// </summary>
    public static bool EarlyCheckReset()
    {
      try
      {
        if (ReadNumberInFile() > _failedStarts)
        {
          RemoveFiles();
          return true;
        }

        UpdateNumberInFile();
        return false;
      }
      catch (Exception)
      {
        return false;
      }
    }
    /// <summary>
    /// Either answer deletes the count file. Only "yes" also removes the settings and returns true.
    /// </summary>
    public static async System.Threading.Tasks.Task<bool> CheckWithGuiReset()
    {
      try
      {
        if (ReadNumberInFile() > _failedStarts)
        {
          if (await MessageBoxShared.ShowQuestionAsync("OMN has failed to start a number of times. If you want, OMN can now delete your settings files but not your map data. The next start-up will then require an internet connection. Would you like OMN to delete your settings files?", "OMN Failed Start-up"))
          {
            ResetStartupCheckerCount();
            RemoveFiles();
            return true;
          }
          ResetStartupCheckerCount();

          return false;
        }

        return false;
      }
      catch (Exception)
      {
        return false;
      }
    }

    /// <summary>
    /// Returns -1 if the file or its folder is missing, or if the first line does not parse as an
    /// int.
    /// </summary>
    private static int ReadNumberInFile()
    {
      try
      {
        int iReturn = -1;
        string sFileName = StaticSettings.StartupTxt();

        if (Directory.Exists(Path.GetDirectoryName(sFileName)) && File.Exists(sFileName))
        {
          using (StreamReader sw = new StreamReader(sFileName))
          {
            iReturn = int.Parse(sw.ReadLine());
          }
        }

        return iReturn;
      }
      catch (Exception)
      {
        return -1;
      }
    }

    /// <summary>
    /// Rewrites the file with the value plus one. A missing or unreadable count gives -1, which is
    /// raised to 0 and written as 1.
    /// </summary>
    private static void UpdateNumberInFile()
    {
      try
      {
        string sFileName = StaticSettings.StartupTxt();
        string sPath = Path.GetDirectoryName(sFileName);

        if (!Directory.Exists(sPath))
        {
          Directory.CreateDirectory(sPath);
        }

        if (!Directory.Exists(sPath)) return;

        int iNumber = ReadNumberInFile();

        if (iNumber < 0) iNumber = 0;

        if (File.Exists(sFileName))
        {
          File.Delete(sFileName);
        }

        iNumber++;

        // Clears a directory that sits at the file's path, so the writer can create the file.
        if (Directory.Exists(sFileName))
        {
          Directory.Delete(sFileName);
        }


        using (StreamWriter sw = new StreamWriter(sFileName))
        {
          sw.WriteLine(iNumber);
        }
      }
      catch (Exception)
      {
        // On any failure the count file is removed, so counting starts again from zero.
        string sFileName = StaticSettings.StartupTxt();
        if (File.Exists(sFileName))
        {
          File.Delete(sFileName);
        }
      }
    }

    /// <summary>
    /// Deletes Settings.xml, sets DontSaveSettings, deletes the local cloud database, resets the
    /// count and clears the tracklog restore state. An exception stops the steps that remain and is
    /// swallowed.
    /// </summary>
    private static void RemoveFiles()
    {
      try
      {
        string sSettingsName = "Settings.xml";
        string sSettingsPath = Path.Combine(StaticSettings.GetConfigPath(), sSettingsName);

        if (File.Exists(sSettingsPath))
        {
          File.Delete(sSettingsPath);
        }

        StaticData.DontSaveSettings = true;
        AzureCloud.DeleteDatabase();
        ResetStartupCheckerCount();
        TracklogReloadInfo.Clear();
      }
      catch (Exception)
      {
      }
    }

    public static void ResetStartupCheckerCount()
    {
      try
      {
        string sFileName = StaticSettings.StartupTxt();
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
  }
}
