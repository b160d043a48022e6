using System.Collections.Generic;

namespace ObraLor.Abstractions.Services
{
    /// <summary>
    /// Dependency injection service.
    /// </summary>
    public interface IDIService
    {
        /// <summary>
        /// Resolves the type.
        /// </summary>
        T Get<T>();

        /// <summary>
        /// Resolves the type.
        /// </summary>
        /// <param name="name">The name of the registration that was originally used.</param>
        T Get<T>(string name);

        /// <summary>
        /// Resolves the type using specified parameters to target its CTOR.
        /// </summary>
        T Get<T>(params KeyValuePair<string, object>[] constructorParameters);

        /// <summary>
        /// Resolves the type.
        /// </summary>
        /// <param name="name">The name of the registration that was originally used.</param>
        /// <param name="constructorParameters">A list of constructor parameters passed in as name-value pair.</param>
        T Get<T>(string name, params KeyValuePair<string, object>[] constructorParameters);
    }
}
