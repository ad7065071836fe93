/*
 * Parses resource text into ResourceTextItem items, or reduces it to a plain string.
 */
using System.Collections.Generic;
using Welmeno.CardManager.Models;

namespace Welmeno.CardManager.Services
{
    public interface IResourceTextService
    {
        IEnumerable<ResourceTextItem> Parse(string resourceText);
        string ToStringOnly(string resourceText);
    }
}
