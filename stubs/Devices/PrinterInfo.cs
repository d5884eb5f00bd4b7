// Stand-in for the Fargo printer SDK (Fargo.PrinterSDK): the card printer's status. The printer here
// is a CUPS queue, so its state is read from CUPS with lpstat.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Fargo.PrinterSDK
{
    public enum CurrentActivity
    {
        Idle,
        Feeding,
        Jobfinished,
        HostPause,
        Error,
    }

    /// <summary>
    /// Follows the jobs sent to the printer after it was made: each job is Feeding while it is queued
    /// or printing, then Jobfinished once, and the printer is Idle when no job is left. A job that was
    /// queued and finished between two calls still shows Feeding, then Jobfinished. A disabled
    /// (paused) queue is HostPause; a printer CUPS does not know, or no CUPS, is Error.
    /// </summary>
    /// <remarks>The printer may be named as a project names it (BLM.PrinterNames: empty, Default, Last Used).</remarks>
    public class PrinterInfo
    {
        private readonly string printerName;
        private readonly HashSet<string> fedJobs = new HashSet<string>();
        private readonly HashSet<string> finishedJobs;

        public PrinterInfo(string printerName)
        {
            this.printerName = BLM.PrinterNames.GetRealPrinterName(printerName, printerName);
            finishedJobs = new HashSet<string>(Jobs("-W completed -o"));
        }

        public CurrentActivity CurrentActivity()
        {
            string[] state = Lpstat("-p");
            if (state == null)
            {
                return Fargo.PrinterSDK.CurrentActivity.Error;
            }
            if (state.Any(line => line.Contains(" disabled")))
            {
                return Fargo.PrinterSDK.CurrentActivity.HostPause;
            }
            string[] queued = Jobs("-o");
            if (queued.Length > 0)
            {
                fedJobs.UnionWith(queued);
                return Fargo.PrinterSDK.CurrentActivity.Feeding;
            }
            string[] finished = Jobs("-W completed -o").Where(job => !finishedJobs.Contains(job)).ToArray();
            if (finished.Length == 0)
            {
                return Fargo.PrinterSDK.CurrentActivity.Idle;
            }
            if (!fedJobs.IsSupersetOf(finished))
            {
                fedJobs.UnionWith(finished);
                return Fargo.PrinterSDK.CurrentActivity.Feeding;
            }
            finishedJobs.UnionWith(finished);
            return Fargo.PrinterSDK.CurrentActivity.Jobfinished;
        }

        /// <summary>The ids of the printer's jobs lpstat lists with the options.</summary>
        private string[] Jobs(string options)
        {
            return (Lpstat(options) ?? new string[0]).Select(line => line.Split(' ')[0]).ToArray();
        }

        /// <summary>The lines lpstat prints for this printer, less its indented detail lines; null when lpstat fails.</summary>
        private string[] Lpstat(string options)
        {
            var start = new ProcessStartInfo("lpstat", options + " \"" + printerName + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process lpstat = Process.Start(start))
            {
                string output = lpstat.StandardOutput.ReadToEnd();
                lpstat.StandardError.ReadToEnd();
                lpstat.WaitForExit();
                return lpstat.ExitCode != 0 ? null : output.Split('\n').Where(line => line.Length > 0 && !char.IsWhiteSpace(line[0])).ToArray();
            }
        }
    }
}
