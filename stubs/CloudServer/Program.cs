// Stand-in for the cloud web server (the maker's cloud system) that commands the print server.
// It serves, on http://localhost:PORT/, the routes the print server calls, from files in a folder:
//   projects/ID/         a project: manifest.xml and the card designs it names (any files)
//   members/SSN.json     a member's fields, e.g. { "SSN": "123", "FirstName": "Dana" }
//   members/SSN.jpg      the member's photo, if any (UpdateImage writes it)
//   cards/ID.json        a card to print: { "SSN": "123", "CardType": "Student" }
// Routes:
//   GET  api/project/Download/ID                            ProjectDTO with the zipped folder
//   GET  api/print/GetDetailsByCardID/ID?lastModified=T     PrintDetailsDTO of the card
//   GET  api/print/GetDetails/SSN?cardType=C&lastModified=T PrintDetailsDTO of the member
//   POST api/member/UpdateImage/SSN                         UpdateImageRequestDTO -> members/SSN.jpg
// A card's project is the first (by ID) whose manifest has its card type; print details carry the
// project's package only when it changed after lastModified. Every call needs the auth cookie
// CloudAuth (any value): 401 without it, 404 for what the folder does not have, each with an
// ErrorDTO.
// Usage: mono CloudServer.exe FOLDER [PORT]   (PORT defaults to 4300)
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZalvaZo.Cloud.BL;
using ZalvaZo.Cloud.Protocol;

namespace CloudServer
{
    class NotFoundException : Exception
    {
        public NotFoundException(string message) : base(message)
        {
        }
    }

    static class Program
    {
        const string AuthCookieName = "CloudAuth";

        static string root;

        static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: CloudServer.exe FOLDER [PORT]");
                Environment.Exit(2);
            }

            root = Path.GetFullPath(args[0]);
            var prefix = "http://localhost:" + (args.Length > 1 ? args[1] : "4300") + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Cloud server stand-in on " + prefix + " serving " + root);

            while (true)
            {
                var context = listener.GetContext();
                int status;
                object body;
                try
                {
                    body = Handle(context.Request);
                    status = 200;
                }
                catch (NotFoundException ex)
                {
                    status = 404;
                    body = new ErrorDTO { ErrorCode = status, InternalMessage = ex.Message, UserMessage = ex.Message };
                }
                catch (UnauthorizedAccessException ex)
                {
                    status = 401;
                    body = new ErrorDTO { ErrorCode = status, InternalMessage = ex.Message, UserMessage = ex.Message };
                }
                catch (Exception ex)
                {
                    status = 500;
                    body = new ErrorDTO { ErrorCode = status, InternalMessage = ex.ToString(), UserMessage = ex.Message };
                }

                Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " -> " + status);
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        static object Handle(HttpListenerRequest request)
        {
            var cookie = request.Cookies[AuthCookieName];
            if (cookie == null || string.IsNullOrEmpty(cookie.Value))
            {
                throw new UnauthorizedAccessException("No " + AuthCookieName + " cookie");
            }

            var segments = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            var route = request.HttpMethod + " " + string.Join("/", segments.Take(segments.Length - 1)).ToLowerInvariant();
            var id = segments.Last();
            var lastModified = request.QueryString["lastModified"];

            switch (route)
            {
                case "GET api/project/download":
                    return GetProject(int.Parse(id), null);
                case "GET api/print/getdetailsbycardid":
                    var card = ReadJson(Path.Combine("cards", id + ".json"), "card " + id);
                    return GetDetails((string)card["SSN"], new CardDTO { ID = int.Parse(id), CardType = (string)card["CardType"] }, lastModified);
                case "GET api/print/getdetails":
                    return GetDetails(id, new CardDTO { CardType = request.QueryString["cardType"] }, lastModified);
                case "POST api/member/updateimage":
                    ReadJson(Path.Combine("members", id + ".json"), "member " + id);
                    UpdateImageRequestDTO update;
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        update = JsonConvert.DeserializeObject<UpdateImageRequestDTO>(reader.ReadToEnd());
                    }
                    File.WriteAllBytes(Path.Combine(root, "members", id + ".jpg"), update.Image);
                    return new UpdateImageResponseDTO();
                default:
                    throw new NotFoundException("No route " + request.HttpMethod + " " + request.Url.AbsolutePath);
            }
        }

        static PrintDetailsDTO GetDetails(string ssn, CardDTO card, string lastModified)
        {
            var member = ReadJson(Path.Combine("members", ssn + ".json"), "member " + ssn).ToObject<MemberDTO>();
            member.SSN = ssn;
            var photo = Path.Combine(root, "members", ssn + ".jpg");
            member.Image = File.Exists(photo) ? File.ReadAllBytes(photo) : null;

            var projectId = Directory.GetDirectories(Path.Combine(root, "projects"))
                .Select(dir => int.Parse(Path.GetFileName(dir)))
                .OrderBy(projectID => projectID)
                .Where(projectID => ReadManifest(projectID).Cards.Any(c => c.ID == card.CardType))
                .Select(projectID => (int?)projectID)
                .FirstOrDefault();
            if (projectId == null)
            {
                throw new NotFoundException("No project has card type " + card.CardType);
            }

            var since = lastModified == null ? (DateTime?)null : DateTime.Parse(lastModified, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToUniversalTime();
            return new PrintDetailsDTO { Project = GetProject(projectId.Value, since), Member = member, Card = card };
        }

        /// <summary>
        /// The project's time is that of its newest file; the package is left out when it is not
        /// newer than since.
        /// </summary>
        static ProjectDTO GetProject(int id, DateTime? since)
        {
            var dir = Path.Combine(root, "projects", id.ToString());
            if (!Directory.Exists(dir))
            {
                throw new NotFoundException("No project " + id);
            }

            var files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
            var project = new ProjectDTO { ID = id, LastModified = files.Select(File.GetLastWriteTimeUtc).DefaultIfEmpty(Directory.GetLastWriteTimeUtc(dir)).Max() };
            if (since != null && project.LastModified <= since)
            {
                return project;
            }

            using (var stream = new MemoryStream())
            {
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
                {
                    foreach (var file in files)
                    {
                        zip.CreateEntryFromFile(file, file.Substring(dir.Length + 1).Replace('\\', '/'));
                    }
                }

                project.Package = stream.ToArray();
            }

            return project;
        }

        static ProjectManifestXml ReadManifest(int projectId)
        {
            var path = Path.Combine(root, "projects", projectId.ToString(), "manifest.xml");
            if (!File.Exists(path))
            {
                return new ProjectManifestXml();
            }

            using (var stream = File.OpenRead(path))
            {
                return (ProjectManifestXml)new XmlSerializer(typeof(ProjectManifestXml)).Deserialize(stream);
            }
        }

        static JObject ReadJson(string relativePath, string what)
        {
            var path = Path.Combine(root, relativePath);
            if (!File.Exists(path))
            {
                throw new NotFoundException("No " + what);
            }

            return JObject.Parse(File.ReadAllText(path));
        }
    }
}
