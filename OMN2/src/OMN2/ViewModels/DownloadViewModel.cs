/*
 * Console counters for two grids plus a download pass-through. The PrintCount overloads count the
 * filled cells of a GBA or GBD grid and print the total. DownloadPackage forwards a map type and
 * package name to AzureViewModel.DownloadBlob.
 */
using System;
using System.Net.Http;
using Foundation;
using Newtonsoft.Json;
using CALROREX.Azure;
using System.Threading.Tasks;
using OMN2.Map;
using CoreGraphics;
using OMN2.Utils;

namespace OMN2.ViewModels
{
    public class DownloadViewModel : BaseViewModel
    {
        private static void PrintCount(GBA gba)
        {
            int num = 0;
            // Visits every cell of the two-dimensional array and counts only true cells, so a 3×4
            // grid with five true cells prints "Total Pkgs = 5".
            for (int i = 0; i < gba.gba.GetLength(0); i++)
            {
                for (int j = 0; j < gba.gba.GetLength(1); j++)
                {
                    if (gba.gba[i, j])
                    {
                        num++;
                    }
                }
            }
            Console.WriteLine("Total Pkgs = " + num);
        }
        private static void PrintCount(GBD gbd)
        {
            int num = 0;
            for (int i = 0; i < gbd.gbd.GetLength(0); i++)
            {
                for (int j = 0; j < gbd.gbd.GetLength(1); j++)
                {
                    // DateTime.MinValue marks an empty cell here, so only cells holding a real
                    // date are counted.
                    if (gbd.gbd[i, j] != DateTime.MinValue)
                    {
                        num++;
                    }
                }
            }
            Console.WriteLine("Total dates = " + num);
        }

        public async Task<byte[]> DownloadPackage(string maptype, string packageName)
        {
            // Returns the bytes from DownloadBlob unchanged, and this method always passes false
            // as its third argument.
            return await AzureViewModel.DownloadBlob(maptype, packageName, false);
        }
    }
}
