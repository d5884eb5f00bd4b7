using System;
using System.Diagnostics;

namespace CardProduction.Devices
{
    /// <summary>
    /// The print spool of a printer. The printers are CUPS queues, so the spool is read with lpstat.
    /// </summary>
    public static class PrintSpool
    {
        /// <summary>True when no job is queued or printing on the printer.</summary>
        public static bool IsEmpty(string printerName)
        {
            var start = new ProcessStartInfo("lpstat", "-o \"" + printerName + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process lpstat = Process.Start(start))
            {
                string jobs = lpstat.StandardOutput.ReadToEnd();
                string error = lpstat.StandardError.ReadToEnd();
                lpstat.WaitForExit();
                if (lpstat.ExitCode != 0)
                {
                    throw new InvalidOperationException(error.Trim());
                }
                return jobs.Trim().Length == 0;
            }
        }
    }
}
