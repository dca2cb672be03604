/*
 * Stand-in for the crash-reporting service's manual report: the exception and where it came from
 * are written to the error output.
 */
using System;

namespace CALROREX.Azure
{
    public static class CrashManager
    {
        public static void ReportCrash(Exception aException, string aWhere)
        {
            Console.Error.WriteLine(aWhere + ": " + aException);
        }
    }
}
