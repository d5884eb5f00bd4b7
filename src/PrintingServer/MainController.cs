/*
 * Web API endpoints of the print server, all wrapped by the CORS filter. Print, PrintMember and
 * TakePicture also require the auth header. Preview and Preview2 return one side of a card as JPEG
 * bytes or as a data URL. Most endpoints run their IPrintServer call through
 * Program.SynchronizationContext.Send, so the request thread waits until that call finishes there.
 * For the header-based calls, the web-server URL and the token come from the WebServerUrl and
 * CloudAuth headers. The preview calls take them as query parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using ZalvaZo.Common;
using ZalvaZo.Common.Variables;
using ZalvaZo.Cloud.Protocol;
using System.Windows.Forms;
using System.Threading;
using System.Net.Http.Headers;
using System.Drawing;

namespace CardProduction.PrintingServer
{
    public class CardPreviewResponse
    {
        public String Front;
        public String Back;
    }

    public class PrintRequestDTO
    {
        public int ProjectID { get; set; }
        public int CardID { get; set; }
    }

    public class PrintMemberRequestDTO
    {
        public String ProjectFilePath { get; set; }
        /// <summary>
        /// Passed to PrintMember as is, together with ProjectFilePath.
        /// </summary>
        public Dictionary<String, Object> Fields { get; set; }
    }

    public class TakePictureRequestDTO
    {
        public int ProjectID { get; set; }
        public string CardName { get; set; }
        public string SSN { get; set; }
    }

    [CORS]
    public class MainController : ApiController
    {
        [AcceptVerbs("POST", "OPTIONS")]
        public void Init(String webServerUrl)
        {

        }

        [AcceptVerbs("POST", "OPTIONS")]
        [Auth]
        public void Print(PrintRequestDTO dto)
        {
            // Send blocks until the delegate finishes. The header lookups inside it read
            // this.Request, so a missing header fails during the print call.
            Program.SynchronizationContext.Send(state =>
            {
                var printServer = DIContainer.Instance.Resolve<IPrintServer>();
                printServer.Print(this.GetWebServerUrl(), this.GetAuthToken(), dto.ProjectID, dto.CardID);
            }, null);
        }

        [AcceptVerbs("POST", "OPTIONS")]
        [Auth]
        public void PrintMember(PrintMemberRequestDTO dto)
        {
            Program.SynchronizationContext.Send(state =>
            {
                var printServer = DIContainer.Instance.Resolve<IPrintServer>();
                var result =   printServer.PrintMember(dto.ProjectFilePath, dto.Fields);
                // A false result becomes a 500, thrown from inside the delegate run by Send.
                if (!result)
                {
                    throw new HttpResponseException(HttpStatusCode.InternalServerError);
                }
            }, null);
        }

        /// <summary>
        /// Health check that returns 200 OK without the Auth filter.
        /// </summary>
        [AcceptVerbs("GET", "OPTIONS")]
        public IHttpActionResult IsAlive(PrintMemberRequestDTO dto)
        {
            return Ok();
        }


        [AcceptVerbs("POST", "OPTIONS")]
        [Auth]
        public bool TakePicture(TakePictureRequestDTO dto)
        {
            var printServer = DIContainer.Instance.Resolve<IPrintServer>();
            // Unlike the other print-server calls, this one runs directly on the request thread
            // and is not passed through the synchronization context.
            return printServer.TakePicture(
                this.GetWebServerUrl(),
                this.GetAuthToken(),
                dto.ProjectID, dto.SSN);
        }

        /// <summary>
        /// Accepts GET only, with the URL and token as query parameters, so the image can be
        /// fetched from a plain URL without custom headers.
        /// </summary>
        [AcceptVerbs("GET")]
        public HttpResponseMessage Preview(String webServerUrl, String authToken, Int32 projectId, String cardType, string ssn, bool front)
        {
            var response = new HttpResponseMessage();

            Program.SynchronizationContext.Send(state =>
            {
                var printServer = DIContainer.Instance.Resolve<IPrintServer>();
                var images = printServer.Preview(webServerUrl, authToken, projectId, cardType, ssn );

                // Preview returns the front at index 0 and the back at index 1.
                var bitmap = front ? images[0] : images[1];

                // If the chosen side is null, the response is a 200 with no content.
                if (bitmap != null)
                {
                    // A copy is encoded and only the copy is disposed, so the bitmaps returned by
                    // Preview are left untouched.
                    bitmap = (Bitmap)bitmap.Clone();

                    var imageBytes = bitmap.GetImageBytes();
                    bitmap.Dispose();

                    var memStream = new System.IO.MemoryStream(imageBytes);

                    response.Content = new StreamContent(memStream);

                    response.Content.Headers.ContentType = new MediaTypeHeaderValue("image/jpg");
                    response.Content.Headers.ContentLength = memStream.Length;
                }
            }, null);

            return response;
        }

        [AcceptVerbs("GET", "OPTIONS")]
        public string Preview2(String webServerUrl, String authToken, Int32 projectId, String cardType, string ssn, bool front)
        {
            string dataUrl = null;

            Program.SynchronizationContext.Send(state =>
            {
                var printServer = DIContainer.Instance.Resolve<IPrintServer>();
                var images = printServer.Preview(webServerUrl, authToken, projectId, cardType, ssn);

                var bitmap = front ? images[0] : images[1];

                if (bitmap != null)
                {
                    bitmap = (Bitmap)bitmap.Clone();

                    var imageBytes = bitmap.GetImageBytes();
                    bitmap.Dispose();

                    var base64String = Convert.ToBase64String(imageBytes);

                    // The result has the form "data:image/jpg;base64," followed by the JPEG bytes
                    // in Base64. It stays null when that side has no image.
                    dataUrl = "data:image/jpg;base64," + base64String;
                }
            }, null);

            return dataUrl;
        }

        private String GetValueFromHeader(String header)
        {
            // GetValues throws when the header is absent, so the check below only catches a header
            // whose first value is null.
            var value = this.Request.Headers.GetValues(header).FirstOrDefault();

            if (value == null)
            {
                throw new Exception("Header: " + header + " was not found");
            }

            return value;
        }

        private String GetAuthToken()
        {
            return this.GetValueFromHeader("CloudAuth");
        }

        private String GetWebServerUrl()
        {
            return this.GetValueFromHeader("WebServerUrl");
        }
    }
}
