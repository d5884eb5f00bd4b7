using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

namespace CardProduction
{
    /// <summary>
    /// The automation server started by /remote: a .NET Remoting object published on a TCP port
    /// of this machine (/serverPort=, default 12345) under a name (/serverName=, default
    /// "CardProductionServer"), through which a caller loads a project and then the values of its
    /// one record into the running program. The calls run on the main window's thread.
    /// </summary>
    public class AutomationServer : MarshalByRefObject
    {
        private readonly FormMain form;

        private AutomationServer(FormMain form)
        {
            this.form = form;
        }

        internal static void Start(FormMain form, string name, int port)
        {
            ChannelServices.RegisterChannel(new TcpChannel(port), false);
            RemotingServices.Marshal(new AutomationServer(form), name);
        }

        public void LoadProject(string path)
        {
            form.Invoke((Action)(() => form.LoadRemoteProject(path)));
        }

        public void LoadValues(Dictionary<string, object> values)
        {
            form.Invoke((Action)(() => form.LoadRemoteValues(values)));
        }

        /// <summary>The published object lives as long as the program.</summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
