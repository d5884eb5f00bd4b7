using System;
using log4net;

namespace CardProduction
{
    /// <summary>
    /// Helps a polling loop: Wait sleeps one interval, while IsTimeout and EnsureNoTimeout measure
    /// from construction time, not from the first Wait.
    /// </summary>
    public class TimeoutManager
    {
        string desc;
        TimeSpan timeout;
        TimeSpan interval;
        DateTime startTime;
        ILog log;

        /// <summary>
        /// TimeoutManager constructor
        /// 
        /// I prefer to use the construct meathod rather than pass the 
        /// properties in the Wait method, to make sure that they are 
        /// schuffledaround.
        /// 
        /// Example usage:
        /// -------------
        /// string desc = "Waiting for file copy" + filename;
        /// TimeoutManager manager = new TimeoutManager(desc, 
        /// TimeSpane.FromSeconds(30),
        /// TimeSpan.FromMeinutes(1),
        /// log);
        /// 
        /// while(!File.Exists(filename))
        /// {
        ///    manager.Wait();
        /// }
        /// </summary>
        /// <param name="desc">a great descreption</param>
        /// <param name="timeout">when to give up</param>
        /// <param name="interval">how long to sleep each time</param>
        /// <param name="log">a logger object, to use in Debug</param>
        public TimeoutManager(string desc, 
            TimeSpan timeout, 
            TimeSpan interval, 
            ILog log)
        {
            this.desc = desc;
            this.timeout = timeout;
            this.interval = interval;
            // The timeout clock starts here, so a manager created long before the loop loses that
            // time from its budget.
            this.startTime = DateTime.Now;
            this.log = log;            
        }

        public bool IsTimeout
        {
            get
            {
                // The comparison is strict; with a 30 s timeout, exactly 30 s elapsed is not yet a
                // timeout. It uses local time, so a clock change can shorten or stretch it.
                if ((DateTime.Now - startTime) > timeout)
                {
                    return true;
                }
                return false;
            }
        }
        
        /// <summary>
        /// Waits for the specified time interval
        /// </summary>
        public void Wait()
        {
            log.Debug("Waiting for: " + desc);
            // Blocks the calling thread for the whole interval; on the UI thread this freezes the
            // window.
            System.Threading.Thread.Sleep(interval);           
        }

        /// <summary>
        /// Raises TimeoutException if no mote time to wait
        /// </summary>
        /// <exception cref="System.TimeoutException"/>
        public void EnsureNoTimeout()
        {
            if (IsTimeout)
            {
                throw new TimeoutException("Timeout while waiting for: " + desc);
            }
        }
    }
}
