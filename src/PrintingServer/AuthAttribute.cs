/*
 * Action filter that lets an action run only when the request carries a non-empty value in the
 * header whose name is held in the AUTH_COOKIE_NAME variable. When that header is absent or its
 * value is empty, it answers 405 Method Not Allowed and the action never runs.
 */
using ZalvaZo.Common;
using ZalvaZo.Common.Variables;
using ZalvaZo.Cloud.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http.Filters;

namespace CardProduction.PrintingServer
{
    public class AuthAttribute : ActionFilterAttribute
    {
        private String cookieName;

        public AuthAttribute()
            : base()
        {
            var variableProvider = DIContainer.Instance.Resolve<IVariableProvider>();
            // The header name is resolved once per attribute instance, so IVariableProvider must
            // already be registered in DIContainer when the attribute is created.
            this.cookieName = variableProvider.GetVariable<String>(Variables.AUTH_COOKIE_NAME);
        }

        public override void OnActionExecuting(System.Web.Http.Controllers.HttpActionContext actionContext)
        {
            var request = actionContext.Request;

            IEnumerable<String> authTokens;

            if (!request.Headers.TryGetValues(this.cookieName, out authTokens))
            {
                // Setting Response short-circuits the pipeline, so the action is skipped.
                actionContext.Response = new HttpResponseMessage(System.Net.HttpStatusCode.MethodNotAllowed);
            }
            else
            {
                // SingleOrDefault throws if the header carries more than one value, so duplicated
                // headers end in an exception, not in 405.
                var authToken = authTokens.SingleOrDefault();

                if (String.IsNullOrEmpty(authToken))
                {
                    actionContext.Response = new HttpResponseMessage(System.Net.HttpStatusCode.MethodNotAllowed);
                }
                else
                {
                    base.OnActionExecuting(actionContext);
                }   
            }
        }
    }
}
