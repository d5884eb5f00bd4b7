// Stand-in for the maker's ZalvaZo.Cloud.BL library (IHttpService): JSON calls to the cloud web
// server with the auth token, sent as the cloud system's auth cookie.
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using ZalvaZo.Cloud.Protocol;
using ZalvaZo.Common;
using ZalvaZo.Common.Variables;

namespace ZalvaZo.Cloud.BL
{
    public interface IHttpService : IDisposable
    {
        T Get<T>(string relativeUrl);
        TResp Post<TReq, TResp>(string relativeUrl, TReq body);
    }

    public class HttpService : IHttpService
    {
        private readonly WebClient client;

        public HttpService(string webServerUrl, string authToken, IVariableProvider variables)
        {
            client = new WebClient { BaseAddress = webServerUrl.TrimEnd('/') + "/", Encoding = Encoding.UTF8 };
            client.Headers[HttpRequestHeader.Cookie] = variables.GetVariable<string>(Variables.AUTH_COOKIE_NAME) + "=" + authToken;
        }

        public T Get<T>(string relativeUrl)
        {
            return Call<T>(() => client.DownloadString(relativeUrl));
        }

        public TResp Post<TReq, TResp>(string relativeUrl, TReq body)
        {
            client.Headers[HttpRequestHeader.ContentType] = "application/json";
            return Call<TResp>(() => client.UploadString(relativeUrl, JsonConvert.SerializeObject(body)));
        }

        /// <summary>
        /// A failed call throws CGException, with the server's ErrorDTO when it sent one and the
        /// HTTP status otherwise.
        /// </summary>
        private static T Call<T>(Func<string> call)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(call());
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                var response = (HttpWebResponse)ex.Response;
                ErrorDTO error = null;
                try
                {
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        error = JsonConvert.DeserializeObject<ErrorDTO>(reader.ReadToEnd());
                    }
                }
                catch (JsonException)
                {
                }

                if (error != null)
                {
                    throw new CGException(error.ErrorCode, error.InternalMessage);
                }

                throw new CGException((int)response.StatusCode, response.ResponseUri + ": " + (int)response.StatusCode + " " + response.StatusDescription);
            }
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
