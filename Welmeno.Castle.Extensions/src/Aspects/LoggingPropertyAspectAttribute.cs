/*
 * Class marker that lets the logging interceptor log property getter and setter calls.
 */
using System;

namespace Welmeno.Castle.Extensions.Aspects
{
    [AttributeUsage(AttributeTargets.Class)]
    public class LoggingPropertyAspectAttribute : Attribute
    {
    }
}
