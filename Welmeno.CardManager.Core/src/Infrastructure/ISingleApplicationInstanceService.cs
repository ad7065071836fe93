/*
 * Contract reporting whether this is the first application instance; it is also disposable.
 */
using System;

namespace Welmeno.CardManager.Infrastructure
{
    public interface ISingleApplicationInstanceService : IDisposable
    {
        bool CheckFirstInstance();
    }
}
