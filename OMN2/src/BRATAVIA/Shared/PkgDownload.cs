/*
 * Holds a public static handler slot for a delegate that takes a map package point and where it
 * was downloaded from, plus a private test of an exception's HResult against two fixed codes.
 */
using System;
using OMN2.Grids.GPs;
using OMN2.Models.MyMaps;
using BRATAVIA.Shared.ViewModels;

namespace BRATAVIA.Shared
{
    public static class PkgDownload
    {
        public delegate void MapPkgDownloadedDelegate(OMN2.Grids.PkgPoint aPkgPoint, DownloadedFrom aFrom);

        public static MapPkgDownloadedDelegate MapPkgDownloaded; //action to do when download complete

        private static bool IsDiskFull(Exception ex)
        {
            return ex.HResult == -2147024857 || ex.HResult == -2147024784;
        }
    }
}
