// Stand-in for the maker's Common library: the process-wide log4net logger.
using log4net;

namespace Common
{
    public static class Logger
    {
        public static ILog Instance { get; } = LogManager.GetLogger("CardProduction");
    }
}
