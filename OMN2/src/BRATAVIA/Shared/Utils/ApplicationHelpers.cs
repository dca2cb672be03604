using System;
using AppKit;
using OMN2.Utils;

namespace BRATAVIA.Shared.Utils
{
  public static class ApplicationHelpers
  {
    /// <summary>
    /// Shuts down the current application.
    /// </summary>
    public static void ShutDown()
    {
      var app = NSApplication.SharedApplication;
      app.Terminate(app);
    }

    /// <summary>
    /// Saves the settings and abruptly shuts down the current application.
    /// </summary>
    public static void FastShutDown()
    {
      StaticSettings.Save();
      Environment.Exit(0);  
    }
  }
}
