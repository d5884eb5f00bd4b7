/*
 * Tests how the remote automation options are read from the command line and runs a full remote
 * session. The options go through the program's private parser. The main window is started, the
 * automation server is hosted on the parsed name and port, and a background task drives it through
 * a TCP proxy while the UI thread keeps pumping messages. A second test checks that without the
 * remote switch nothing listens on the port, and that a non-numeric port makes parsing fail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace CardProduction.Tests
{
    public class RemoteTests
    {
        private static CommandLineOptions Parse(params string[] args)
        {
            // The parser is private and static, so it is reached by reflection and gets the shared
            // logger as its second argument.
            MethodInfo parse = typeof(Program).GetMethod("ParseCommandLineOptions", BindingFlags.NonPublic | BindingFlags.Static);
            try
            {
                return (CommandLineOptions)parse.Invoke(null, new object[] { args, Common.Logger.Instance });
            }
            catch (TargetInvocationException ex)
            {
                // Rethrowing the inner exception lets callers assert on the parser's own exception
                // type, such as FormatException, rather than on the reflection wrapper.
                throw ex.InnerException;
            }
        }

        private static bool Listening(int port)
        {
            try
            {
                // A connection that opens means something accepts on the port; a refused
                // connection raises SocketException and counts as not listening.
                using (new TcpClient("localhost", port)) return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        [Fact]
        public void ACallerLoadsAProjectAndItsValuesThroughTheAutomationServer()
        {
            TestApp.Run(() =>
            {
                CommandLineOptions options = Parse("/remote", "/serverName=Cards", "/serverPort=12391");
                FormMain form = TestApp.Start();
                var dialogs = new DialogWatcher();
                try
                {
                    AutomationServer.Start(form, options.ServerName, options.ServerPort);
                    string dir = TestApp.CopySample();
                    Directory.SetCurrentDirectory(dir);
                    // The remote calls run on a pool thread so that the UI thread is free to pump
                    // messages while the calls are in flight.
                    var caller = Task.Run(() =>
                    {
                        // The proxy address must match the port and server name that were parsed
                        // and passed to Start.
                        var server = (AutomationServer)Activator.GetObject(typeof(AutomationServer), "tcp://localhost:12391/Cards");
                        server.LoadProject(Path.Combine(dir, "remote.cdp"));
                        server.LoadValues(new Dictionary<string, object> { { "FirstName", "Remote" }, { "LastName", "Caller" } });
                    });
                    // Waits up to 30000 ms; if that fails, the message joins the text of any
                    // dialogs shown, such as an error box that stopped the load.
                    Assert.True(TestApp.Pump(() => caller.IsCompleted, 30000), string.Join("|", dialogs.Texts));
                    caller.Wait();

                    Assert.Contains("remote", form.Text);
                    // The count leaves out the new-row placeholder when the grid allows adding
                    // rows, so the one loaded record gives 1.
                    Assert.Equal(1, TestApp.Grid(form).Rows.Count - (TestApp.Grid(form).AllowUserToAddRows ? 1 : 0));
                    Assert.Equal("Remote", TestApp.Grid(form).Rows[0].Cells["FirstName"].Value);
                }
                finally
                {
                    dialogs.Dispose();
                    TestApp.Close(form);
                }
            });
        }

        [Fact]
        public void WithoutRemoteNothingListensAndABadPortEndsTheStart()
        {
            // A port is given without /remote, so automation stays off and nothing answers on
            // 12392.
            CommandLineOptions options = Parse("/serverPort=12392");
            Assert.False(options.EnableAutomationServer);
            Assert.False(Listening(12392));
            Assert.Throws<FormatException>(() => Parse("/remote", "/serverPort=abc"));
        }
    }
}
