// Stand-in for the maker's ZalvaZo.Common library (DIContainer): the process-wide service
// container, a Castle Windsor container that CardProduction's DIConfig fills.
using Castle.MicroKernel;
using Castle.Windsor;

namespace ZalvaZo.Common
{
    public class DIContainer : WindsorContainer
    {
        /// <summary>
        /// DIConfig puts a newly filled container here each time it runs.
        /// </summary>
        public static DIContainer Instance { get; set; } = new DIContainer();

        /// <summary>
        /// Constructor arguments are given as the properties of an anonymous object and matched
        /// by name, e.g. new { webServerUrl, authToken }.
        /// </summary>
        public T Resolve<T>(object argumentsAsAnonymousType)
        {
            return base.Resolve<T>(Arguments.FromProperties(argumentsAsAnonymousType));
        }
    }
}
