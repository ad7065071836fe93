using System;

namespace Welmeno.CardManager.Card.Logging
{
    /// <summary>
    /// Creates the loggers <see cref="LogManager"/> hands out.
    /// </summary>
    public interface ILogFactory
    {
        ILog Create<T>();

        ILog Create(Type type);

        ILog Create(string name);
    }
}
