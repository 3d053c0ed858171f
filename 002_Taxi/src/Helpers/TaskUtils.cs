/*
 * Runs an action repeatedly on a background task until a token is cancelled. The method returns at
 * once without waiting.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Taxi.Helpers
{
    public static class TaskUtils
    {
        public static void Repeat(
            int periodInSeconds,
            Action action,
            CancellationToken cancellationToken)
        {
            Task.Run(async () =>
            {
                // The token is checked only between rounds, so an action already running finishes
                // first.
                while (!cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        action?.Invoke();
                    }
                    catch (TaskCanceledException)
                    {
                    }

                    try
                    {
                        // Cancelling during the wait throws TaskCanceledException. It is caught
                        // here, and the loop condition then ends the loop. Any other exception
                        // from the action ends the loop and faults the task.
                        await Task.Delay(TimeSpan.FromSeconds(periodInSeconds), cancellationToken);
                    }
                    catch (TaskCanceledException)
                    {
                    }
                }
            });
        }
    }
}
