/*
 * Marks classes or methods whose calls ValidatorInterceptor should validate.
 */
namespace Welmeno.Castle.Extensions.Interceptors;

using System;

public class ValidationAspectAttribute : Attribute
{
}
