/*
 * Marks a class so Windsor attaches the logging interceptor to it.
 */
using System;

namespace Welmeno.Castle.Extensions.Aspects
{
    [AttributeUsage(AttributeTargets.Class)]
    public class LoggingAspectAttribute : Attribute
    {
    }
}
