/*
 * Runs a supplied async handler when the process is asked to stop, choosing the mechanism by
 * operating system. It returns a completed task straight away in every case, so registering never
 * waits for the signal.
 */
using Mono.Unix;
using Mono.Unix.Native;
using System.Runtime.InteropServices;

namespace SELDANOR.Framework.Service.Utils.Utils
{
    public static class GracefulShutdownService
    {
        public static Task RegisterHandlerAsync(
            Func<Task> handler)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux)
             || RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                // A background task blocks until the first SIGTERM or SIGINT arrives, then runs
                // the handler once.
                Task.Run(async () =>
                {
                    UnixSignal.WaitAny(new[]
                    {
                        new UnixSignal(Signum.SIGTERM),
                        new UnixSignal(Signum.SIGINT)
                    });

                    await handler.Invoke();
                });

                return Task.CompletedTask;
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                Console.CancelKeyPress += async (sender, e) =>
                {
                    // Cancelling the event stops Ctrl+C from ending the process at once, so the
                    // handler decides when the process exits.
                    e.Cancel = true;
                    await handler.Invoke();
                };
                return Task.CompletedTask;
            }

            // Other platforms get no handler at all.
            return Task.CompletedTask;
        }
    }
}
