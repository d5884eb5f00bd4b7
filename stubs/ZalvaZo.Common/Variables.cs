// Stand-in for the maker's ZalvaZo.Common library (ZalvaZo.Common.Variables): named values that a
// provider (the print server's Globals) looks up by name.
namespace ZalvaZo.Common.Variables
{
    public interface IVariableProvider
    {
        /// <summary>
        /// Null when the provider has no variable of that name.
        /// </summary>
        VariablePair FindVariable(string name);
    }

    public class VariablePair
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public static class Variables
    {
        /// <summary>
        /// The variable whose value is the name of the cloud system's auth cookie, which is also
        /// the header that carries the auth token to the print server.
        /// </summary>
        public const string AUTH_COOKIE_NAME = "AUTH_COOKIE_NAME";
    }

    public static class VariableProviderExtensions
    {
        /// <summary>
        /// The variable's value, or default(T) when there is no such variable.
        /// </summary>
        public static T GetVariable<T>(this IVariableProvider provider, string name)
        {
            var pair = provider.FindVariable(name);
            return pair == null ? default(T) : (T)pair.Value;
        }
    }
}
