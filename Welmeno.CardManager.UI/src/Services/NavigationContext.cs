using System.Collections.Generic;

namespace Welmeno.CardManager.Services
{
    public class NavigationContext
    {
        /// <summary>
        /// Specifies context object for passing data between view models
        /// </summary>
        public object ObjectContext { get; set; }

        /// <summary>
        /// Specifies parameters for navigation.
        /// </summary>
        public IDictionary<string, object> Params { get; set; }

        /// <summary>
        /// Logs only the context type name and the number of parameters, never their values.
        /// </summary>
        public override string ToString() => $"{{ObjectContext={ObjectContext?.GetType()?.Name},Params.Length={Params?.Count}}}";
    }
}
