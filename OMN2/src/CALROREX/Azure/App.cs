/*
 * Short notices to the user from background cloud work (a missing download and the like).
 * The Mac program has no notification centre here; the notice goes to the console.
 */
using System;

namespace CALROREX.Azure
{
    public static class App
    {
        public static void ShowNotification(string aMessage)
        {
            Console.WriteLine(aMessage);
        }
    }
}
