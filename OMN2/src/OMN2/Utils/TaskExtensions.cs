/*
 * Fire-and-forget tasks: a task started and not awaited writes its exception to the error
 * output when it fails, instead of losing it.
 */
using System;
using System.Threading.Tasks;

namespace OMN2.Utils
{
    public static class TaskExtensions
    {
        public static Task LogExceptions(this Task aTask)
        {
            return aTask.ContinueWith(t => Console.Error.WriteLine(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
