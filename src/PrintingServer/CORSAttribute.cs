/*
 * Action filter for browser cross-origin calls. A request with an Origin header must name an
 * origin listed in the PrintServerAllowedOrigins setting, or it gets 403. An allowed OPTIONS
 * preflight is answered here by echoing the requested method and headers, so the action never
 * runs. After the action, an unhandled exception with no response becomes a 500 carrying an error
 * DTO. The request's origin is then echoed in Access-Control-Allow-Origin so the browser can read
 * the result.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http.Filters;
using System.Web.Http;
using ZalvaZo.Common;
using ZalvaZo.Common.Variables;
using ZalvaZo.Cloud.Protocol;

namespace CardProduction.PrintingServer
{
    public class CORSAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(System.Web.Http.Controllers.HttpActionContext actionContext)
        {
            var request = actionContext.Request;

            if (!request.Headers.Contains("Origin"))
            {
                return; //not CORS request
            }

            // SingleOrDefault throws if the request repeats the Origin header.
            var origin = request.Headers.GetValues("Origin")?.SingleOrDefault();

            // Only pages of the origins the setting lists may call the server from a browser.
            var allowedOrigins = Properties.Settings.Default.PrintServerAllowedOrigins.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);

            // The setting is split on spaces and commas with empty entries dropped, so "x, y"
            // gives ["x", "y"]. Matching ignores case. A null origin matches no entry and is
            // refused.
            if (!allowedOrigins.Contains(origin, StringComparer.OrdinalIgnoreCase))
            {
                actionContext.Response = new HttpResponseMessage(HttpStatusCode.Forbidden);
                return;
            }

            // The preflight reply copies Access-Control-Request-Method and
            // Access-Control-Request-Headers verbatim, so any method or header is granted to an
            // allowed origin. Assigning Response ends the request before the action.
            if (request.Method.Method == "OPTIONS" && origin != null)
            {
                var response = new HttpResponseMessage();
                response.Headers.Add("Access-Control-Allow-Origin", origin);

                var requestMethod = request.Headers.TryGetValues("Access-Control-Request-Method", out var requestMethods) ? requestMethods.SingleOrDefault() : null;

                if (requestMethod != null)
                {
                    response.Headers.Add("Access-Control-Allow-Methods", requestMethod);
                }

                var requestHeaders = request.Headers.TryGetValues("Access-Control-Request-Headers", out var requestHeaderValues) ? requestHeaderValues.SingleOrDefault() : null;

                if (requestHeaders != null)
                {
                    response.Headers.Add("Access-Control-Allow-Headers", requestHeaders);
                }

                actionContext.Response = response;
            }

            base.OnActionExecuting(actionContext);
        }

        public override void OnActionExecuted(HttpActionExecutedContext actionContext)
        {
            // A response already set by the action is kept. Only a bare exception is turned into a
            // 500 here.
            if (actionContext.Exception != null && actionContext.Response == null)
            {
                var request = actionContext.Request;
                var err = actionContext.Exception.ToErrorDTO();
                actionContext.Response = request.CreateResponse(HttpStatusCode.InternalServerError, err);
            }

            // This runs after the 500 is built, so error responses also get the origin header.
            this.HandleRequestWithOrigin(actionContext);
            base.OnActionExecuted(actionContext);
        }


        /// <summary>
        /// Handle request Origin
        /// </summary>
        /// <param name="context">Request context</param>
        private void HandleRequestWithOrigin(HttpActionExecutedContext context)
        {
            var request = context.Request;

            if (!request.Headers.Contains("Origin"))
            {
                return;
            }

            // An Origin header with an empty first value adds nothing. With no response there is
            // nothing to decorate.
            var headerOrigin = request.Headers.GetValues("Origin").FirstOrDefault();
            if (string.IsNullOrEmpty(headerOrigin))
                return;

            var response = context.Response;

            if (response == null)
                return;

            // Echoes the caller's origin instead of a wildcard. Preflight replies set this header
            // themselves in OnActionExecuting.
            response.Headers.Add("Access-Control-Allow-Origin", headerOrigin);
        }
    }
}
