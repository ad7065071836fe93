/*
 * Supplies the current local time and the current UTC time through an interface.
 */
using System;

namespace Welmeno.CardManager.Infrastructure
{
    public interface IDateTimeService
    {
        DateTime GetCurrent();

        DateTime GetCurrentUtc();
    }
}
