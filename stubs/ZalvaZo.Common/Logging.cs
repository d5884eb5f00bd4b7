// Stand-in for the maker's ZalvaZo.Common library (ZalvaZo.Common.Logging): the logger service,
// written to the program's log4net log.
namespace ZalvaZo.Common.Logging
{
    public interface ILogger
    {
        void Error(string message);
    }

    public class Log4NetLogger : ILogger
    {
        public void Error(string message)
        {
            global::Common.Logger.Instance.Error(message);
        }
    }
}
