// Stand-in for the maker's ZalvaZo.Common library (CGException): an error reported by the cloud
// system with its error code, and its conversion to the ErrorDTO the print server answers with.
using System;
using System.Text;
using ZalvaZo.Cloud.Protocol;

namespace ZalvaZo.Common
{
    public class CGException : Exception
    {
        public CGException(int errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }

    public static class ExceptionExtensions
    {
        /// <summary>
        /// A CGException keeps its code; any other exception gets code 1 and the messages of it
        /// and its inner exceptions.
        /// </summary>
        public static ErrorDTO ToErrorDTO(this Exception err)
        {
            var cge = err as CGException;
            if (cge != null)
            {
                return new ErrorDTO { ErrorCode = cge.ErrorCode, InternalMessage = cge.Message, UserMessage = "" };
            }

            var sb = new StringBuilder();
            for (; err != null; err = err.InnerException)
            {
                if (sb.Length > 0)
                {
                    sb.Append("\n\n");
                }

                sb.Append(err.Message);
            }

            return new ErrorDTO { ErrorCode = 1, InternalMessage = sb.ToString(), UserMessage = "" };
        }
    }
}
