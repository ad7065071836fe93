/*
 * Hides a method call, an argument or a return value from debug logging output.
 */
using System;

namespace Welmeno.Castle.Extensions.Aspects
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Method | AttributeTargets.ReturnValue)]
    public class SkipLoggingAttribute : Attribute
    {
    }
}
