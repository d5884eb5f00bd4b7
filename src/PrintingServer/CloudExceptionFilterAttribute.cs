/*
 * Action filter that handles an exception thrown by an action. It logs every exception in the
 * InnerException chain, each with its position, type name and message, then logs the full
 * ToString. It then replaces the response with a 500 whose body is an ErrorDTO.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Filters;
using ZalvaZo.Cloud.Protocol;
using ZalvaZo.Common;
using ZalvaZo.Common.Logging;

namespace CardProduction.PrintingServer
{
    public class CloudExceptionFilterAttribute : ActionFilterAttribute
    {
        public Task ExecuteExceptionFilterAsync(HttpActionExecutedContext actionExecutedContext, CancellationToken cancellationToken)
        {
            return null;
        }

        public override void OnActionExecuted(HttpActionExecutedContext context)
        {
            if (context.Exception != null)
            {
                var logger = DIContainer.Instance.Resolve<ILogger>();

                logger.Error("WebAPI exception caught by exception filter");

                var i = 1;
                var ex = context.Exception;

                // An exception with one inner exception logs "Exception 1" and "Exception 2", each
                // followed by its type and message lines.
                while (ex != null)
                {
                    logger.Error("Exception " + i);
                    logger.Error("    " + ex.GetType().FullName);
                    logger.Error("    " + ex.Message);

                    i++;
                    ex = ex.InnerException;
                }

                logger.Error(context.Exception.ToString());

                // Any response already on the context is overwritten.
                context.Response = context.Request.CreateResponse(HttpStatusCode.InternalServerError, this.ToErrorDTO(context.Exception));
            }
        }

        private ErrorDTO ToErrorDTO(Exception err)
        {
            // A CGException keeps its own error code and only its top-level message. UserMessage
            // is always empty.
            if (err is CGException cge)
            {
                return new ErrorDTO
                {
                    ErrorCode = (int)cge.ErrorCode,
                    InternalMessage = cge.Message,
                    UserMessage = ""
                };
            }
            else
            {
                // Every other exception gets code 1, with the messages of the whole chain joined.
                return new ErrorDTO
                {
                    ErrorCode = 1,
                    InternalMessage = this.AggregateAllMessages(err),
                    UserMessage = ""
                };
            }
        }

        private String AggregateAllMessages(Exception err)
        {
            var sb = new StringBuilder();

            // The separator goes only between messages. An outer "A" wrapping an inner "B" gives
            // "A\n\nB".
            for (; err != null; err = err.InnerException)
            {
                if (sb.Length > 0)
                {
                    sb.Append("\n\n");
                }

                sb.Append(err.Message);
            }

            return sb.ToString();
        }

    }


}
