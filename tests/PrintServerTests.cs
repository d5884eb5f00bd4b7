using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace CardProduction.Tests
{
    /// <summary>
    /// The cloud web server's stand-in (stubs/CloudServer), started once for the print-server tests
    /// on a copy of tests/Cloud; member 1001 has a photo of the sample's.
    /// </summary>
    public sealed class CloudServer : IDisposable
    {
        public const string Url = "http://localhost:4391";

        public string Folder { get; } = TestApp.CopySample("Cloud");

        private readonly Process process;

        public CloudServer()
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sample", "photos", "Levi_Avi.jpg"), Path.Combine(Folder, "members", "1001.jpg"));
            process = Process.Start(new ProcessStartInfo("mono", "CloudServer.exe \"" + Folder + "\" 4391")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            });
            // Its first line says it listens.
            process.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            process.Kill();
        }
    }

    /// <summary>
    /// The program started once in print-server mode for all the print-server tests, in a copy of
    /// the sample's folder, as it opens one HTTP server to which the cloud system sends all its
    /// requests; the server is closed after the last test.
    /// </summary>
    public sealed class PrintServerProgram : IDisposable
    {
        public const string Url = "http://localhost:4201/";

        public string Folder { get; } = TestApp.CopySample();

        public FormMain Form { get; private set; }

        public PrintServerProgram()
        {
            TestApp.Run(() =>
            {
                Properties.Settings.Default["PrintServerPort"] = new Uri(Url).Port.ToString();
                Properties.Settings.Default["PrintServerAllowedOrigins"] = "http://cloud.example";
                Directory.SetCurrentDirectory(Folder);
                Form = TestApp.Start(printServerMode: true);
            });
        }

        public void Dispose()
        {
            TestApp.Run(() =>
            {
                object host = TestApp.Field<object>(ZalvaZo.Common.DIContainer.Instance.Resolve<PrintingServer.IPrintServer>(), "server");
                ((Task)host.GetType().GetMethod("CloseAsync").Invoke(host, null)).Wait(10000);
                Program.PrintServerMode = false;
                TestApp.Close(Form);
            });
        }
    }

    /// <summary>Runs the tests of a class in their order, those that exit the program last.</summary>
    public class ExitLast : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase =>
            testCases.OrderBy(t => t.TestMethod.Method.Name.Contains("Exits"));
    }

    /// <summary>
    /// The print server as the cloud system uses it: the program in print-server mode (its HTTP
    /// server on localhost), the cloud stand-in beside it, requests over HTTP.
    /// </summary>
    [TestCaseOrderer("CardProduction.Tests.ExitLast", "CardProduction.Tests")]
    public class PrintServerTests : IClassFixture<CloudServer>, IClassFixture<PrintServerProgram>
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromMinutes(2) };

        private readonly CloudServer cloud;

        private readonly PrintServerProgram program;

        public PrintServerTests(CloudServer cloud, PrintServerProgram program)
        {
            this.cloud = cloud;
            this.program = program;
        }

        /// <summary>Runs the test on the UI thread with the program in print-server mode and its folder.</summary>
        private void Test(Action<FormMain, string> test)
        {
            TestApp.Run(() => test(program.Form, program.Folder));
        }

        /// <summary>
        /// Sends a request to the print server and pumps this (the UI) thread's messages, where the
        /// server does its work, until the answer comes. With auth, the cloud system's headers go
        /// with it. A message box, which would hold the answer back, is closed and fails the test.
        /// </summary>
        private static HttpResponseMessage Send(HttpMethod method, string path, object body = null, bool auth = true, Action<HttpRequestMessage> setUp = null)
        {
            HttpRequestMessage request = Request(method, path, body, auth);
            setUp?.Invoke(request);
            using (var dialogs = new DialogWatcher())
            {
                Task<HttpResponseMessage> answer = client.SendAsync(request);
                Assert.True(TestApp.Pump(() => answer.IsCompleted, 120000) && dialogs.Texts.Count == 0, method + " " + path + ": " + string.Join("|", dialogs.Texts));
                return answer.Result;
            }
        }

        /// <summary>A request to the print server; with auth, the cloud system's headers go with it.</summary>
        private static HttpRequestMessage Request(HttpMethod method, string path, object body = null, bool auth = true)
        {
            var request = new HttpRequestMessage(method, PrintServerProgram.Url + path);
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }
            if (auth)
            {
                request.Headers.Add("CloudAuth", "token");
                request.Headers.Add("WebServerUrl", CloudServer.Url);
            }
            return request;
        }

        private static string Text(HttpResponseMessage response) => response.Content.ReadAsStringAsync().Result;

        /// <summary>Whether a PDF that CUPS-PDF wrote since the time holds the magnetic track (waits 30 s at most).</summary>
        private static bool PrintedTrack(DateTime since, string track)
        {
            return PrintTests.Printed(since, PrintTests.Text, texts => texts.Any(t => t.Contains(track))).Any(t => t.Contains(track));
        }

        [Fact]
        public void ServerModeHasTheTrayIconAnswersIsAliveAndInitAndExitsFromTheTray()
        {
            Test((form, dir) =>
            {
                Assert.True(TestApp.Field<NotifyIcon>(form, "notifyIcon").Visible);
                Assert.False(form.Visible);
                Assert.Equal(HttpStatusCode.OK, Send(HttpMethod.Get, "IsAlive", auth: false).StatusCode);
                // A POST with an empty body and no content type, as a web client posts query values.
                Assert.Equal(HttpStatusCode.NoContent, Send(HttpMethod.Post, "Init?webServerUrl=" + CloudServer.Url, auth: false).StatusCode);

                // The tray icon's double click shows the window, its Exit ends the program.
                typeof(FormMain).GetMethod("notifyIcon_DoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
                Assert.True(form.Visible);
                TestApp.Field<ToolStripItem>(form, "exitToolStripMenuItem1").PerformClick();
                Assert.True(TestApp.Pump(() => form.IsDisposed));
            });
        }

        [Fact]
        public void PrintMemberPrintsTheLocalProjectWithTheGivenFieldsAndAnswers500WithoutThem()
        {
            Test((form, dir) =>
            {
                int id = new Random().Next(100000, 999999);
                DateTime start = DateTime.Now.AddSeconds(-1);
                var fields = new { Id = id, FirstName = "Dana", LastName = "Member", Photo = "Cohen_Dana.jpg" };
                var body = new { ProjectFilePath = Path.Combine(dir, "people.cdp"), Fields = fields };
                // Without the auth header it refuses, as the other print requests do.
                Assert.Equal(HttpStatusCode.MethodNotAllowed, Send(HttpMethod.Post, "PrintMember", body, auth: false).StatusCode);
                HttpResponseMessage response = Send(HttpMethod.Post, "PrintMember", body);
                Assert.True(response.IsSuccessStatusCode, Text(response));
                Assert.True(PrintedTrack(start, "2;" + id + "?"));
                Assert.Equal("Member", TestApp.Records(form).Rows.Cast<System.Data.DataRow>().Single()["LastName"]);

                // Without fields it cannot, nor with a binary field that is not Base64.
                response = Send(HttpMethod.Post, "PrintMember", new { ProjectFilePath = Path.Combine(dir, "people.cdp") });
                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                response = Send(HttpMethod.Post, "PrintMember", new { body.ProjectFilePath, Fields = new { FirstName = "Dana", LastName = "Member", PhotoData = "not Base64" } });
                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);

                // Nor when the card does not print, here on a printer gone from CUPS.
                var printer = TestApp.Field<System.Drawing.Printing.PrintDocument>(form, "pd").PrinterSettings;
                string installed = printer.PrinterName;
                try
                {
                    try { printer.PrinterName = "NoSuchCardPrinter"; } catch (NullReferenceException) { }
                    using (var dialogs = new DialogWatcher())
                    {
                        Task<HttpResponseMessage> answer = client.SendAsync(Request(HttpMethod.Post, "PrintMember", body));
                        Assert.True(TestApp.Pump(() => answer.IsCompleted, 120000));
                        Assert.Equal(HttpStatusCode.InternalServerError, answer.Result.StatusCode);
                        Assert.Contains("NoSuchCardPrinter", dialogs.Texts.Single());
                    }
                }
                finally
                {
                    printer.PrinterName = installed;
                }
            });
        }

        [Fact]
        public void PrintFetchesTheCardsMemberFromTheCloudAndPrintsTheCard()
        {
            Test((form, dir) =>
            {
                DateTime start = DateTime.Now.AddSeconds(-1);
                HttpResponseMessage response = Send(HttpMethod.Post, "Print", new { ProjectID = 1, CardID = 7 });
                Assert.True(response.IsSuccessStatusCode, Text(response));
                Assert.True(PrintedTrack(start, "2;1001?"));
                Assert.Equal("Dana", TestApp.Records(form).Rows[0]["FirstName"]);
            });
        }

        [Fact]
        public void PreviewAnswersTheCardSideAsAJpegAndPreview2AsADataUrl()
        {
            Test((form, dir) =>
            {
                string query = "?webServerUrl=" + CloudServer.Url + "&authToken=token&projectId=1&cardType=Student&ssn=1001&front=";
                HttpResponseMessage response = Send(HttpMethod.Get, "Preview" + query + "true", auth: false);
                Assert.True(response.IsSuccessStatusCode, Text(response));
                Assert.Equal("image/jpg", response.Content.Headers.ContentType.MediaType);
                using (var front = new Bitmap(new MemoryStream(response.Content.ReadAsByteArrayAsync().Result)))
                {
                    Assert.Equal(new Size(856, 540), front.Size);
                    // The member's photo is in the image control, on the card's light background.
                    Color photo = front.GetPixel(165, 155);
                    Assert.True(photo.R + photo.G + photo.B < 600, photo.ToString());
                }

                string dataUrl = JsonConvert.DeserializeObject<string>(Text(Send(HttpMethod.Get, "Preview2" + query + "false", auth: false)));
                Assert.StartsWith("data:image/jpg;base64,", dataUrl);
                using (var back = new Bitmap(new MemoryStream(Convert.FromBase64String(dataUrl.Substring("data:image/jpg;base64,".Length)))))
                {
                    Assert.Equal(new Size(856, 540), back.Size);
                }
            });
        }

        [Fact]
        public void FiltersRefuseWithoutTheAuthHeaderAnswerPreflightsAndReportErrors()
        {
            Test((form, dir) =>
            {
                Assert.Equal(HttpStatusCode.MethodNotAllowed, Send(HttpMethod.Post, "Print", new { ProjectID = 1, CardID = 7 }, auth: false).StatusCode);

                HttpResponseMessage preflight = Send(HttpMethod.Options, "Print", auth: false, setUp: request =>
                {
                    request.Headers.Add("Origin", "http://cloud.example");
                    request.Headers.Add("Access-Control-Request-Method", "POST");
                    request.Headers.Add("Access-Control-Request-Headers", "CloudAuth");
                });
                Assert.Equal("http://cloud.example", preflight.Headers.GetValues("Access-Control-Allow-Origin").Single());
                Assert.Equal("POST", preflight.Headers.GetValues("Access-Control-Allow-Methods").Single());
                Assert.Equal("CloudAuth", preflight.Headers.GetValues("Access-Control-Allow-Headers").Single());

                // A page of an origin the setting does not list is refused.
                HttpResponseMessage foreign = Send(HttpMethod.Options, "Print", auth: false, setUp: request =>
                {
                    request.Headers.Add("Origin", "http://other.example");
                    request.Headers.Add("Access-Control-Request-Method", "POST");
                });
                Assert.Equal(HttpStatusCode.Forbidden, foreign.StatusCode);
                Assert.False(foreign.Headers.Contains("Access-Control-Allow-Origin"));

                HttpResponseMessage failed = Send(HttpMethod.Post, "Print", new { ProjectID = 1, CardID = 99 });
                Assert.Equal(HttpStatusCode.InternalServerError, failed.StatusCode);
                var error = JObject.Parse(Text(failed));
                Assert.Contains("No card 99", (string)error["InternalMessage"]);
                Assert.NotNull(error["ErrorCode"]);
            });
        }

        [Fact]
        public void TakePictureUploadsThePickedPictureAndClosingTheWindowAnswersFalse()
        {
            Test((form, dir) =>
            {
                string picked = Path.Combine(dir, "photos", "Mizrahi_Noa.jpg");
                string uploaded = Path.Combine(cloud.Folder, "members", "1001.jpg");
                bool TakePicture(Action<Form> done)
                {
                    Task<HttpResponseMessage> answer = Task.Run(() => client.SendAsync(Request(HttpMethod.Post, "TakePicture", new { ProjectID = 1, CardName = "Student", SSN = "1001" })));
                    Form window = null;
                    // The TWAIN stand-in asks for the picture file; then the picture window shows.
                    using (DialogWatcher dialogs = ImageTests.Answer(picked))
                    {
                        TestApp.Pump(() => (window = Application.OpenForms.OfType<FormTakePicture>().FirstOrDefault(f => f.Visible)) != null || answer.IsCompleted, 120000);
                        Assert.True(window != null, "no picture window: " + string.Join("|", dialogs.Texts) + (answer.IsCompleted ? " " + (answer.IsFaulted ? answer.Exception.ToString() : Text(answer.Result)) : ""));
                    }
                    // The server waits for the window from when it shows; the user answers it a moment later.
                    TestApp.Pump(() => false, 1000);
                    done(window);
                    Assert.True(TestApp.Pump(() => answer.IsCompleted, 120000), "no answer");
                    return JsonConvert.DeserializeObject<bool>(Text(answer.Result));
                }

                Assert.True(TakePicture(window => TestApp.Field<Button>(window, "btnSave").PerformClick()));
                using (var picture = new Bitmap(new MemoryStream(File.ReadAllBytes(uploaded))))
                using (var original = new Bitmap(picked))
                {
                    Assert.Equal(original.Size, picture.Size);
                }

                byte[] before = File.ReadAllBytes(uploaded);
                Assert.False(TakePicture(window => window.Close()));
                Assert.Equal(before, File.ReadAllBytes(uploaded));

                // Closed as soon as it shows, before the server waits for it: it still answers.
                var cached = TestApp.Field<FormTakePicture>(ZalvaZo.Common.DIContainer.Instance.Resolve<PrintingServer.IPrintServer>(), "formTakePicture");
                EventHandler close = (s, e) => { if (cached.Visible) cached.Close(); };
                cached.VisibleChanged += close;
                try
                {
                    Task<HttpResponseMessage> answer = Task.Run(() => client.SendAsync(Request(HttpMethod.Post, "TakePicture", new { ProjectID = 1, CardName = "Student", SSN = "1001" })));
                    using (ImageTests.Answer(picked))
                    {
                        Assert.True(TestApp.Pump(() => answer.IsCompleted, 30000), "no answer");
                    }
                    Assert.False(JsonConvert.DeserializeObject<bool>(Text(answer.Result)));
                }
                finally
                {
                    cached.VisibleChanged -= close;
                }
            });
        }
    }
}
