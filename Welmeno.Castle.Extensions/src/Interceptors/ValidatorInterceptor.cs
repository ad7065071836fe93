/*
 * Validates the first argument of an intercepted call before it runs, using the FluentValidation
 * IValidator<T> registered in the Windsor kernel for that argument's runtime type. With no
 * argument, a null first argument or no registered validator, the call proceeds unchecked. A
 * failed result with errors throws from OnInvoking, outside the try in InterceptSync, so the
 * target never runs and OnInvokeException is not called. The validator is resolved and released on
 * every call.
 */
using global::Castle.MicroKernel;
using System.Reflection;
using global::FluentValidation;
using global::FluentValidation.Results;
using global::Castle.DynamicProxy;
using System;
using System.Linq;

namespace Welmeno.Castle.Extensions.Interceptors;

public class ValidatorInterceptor : AttributeBasedInterceptorBase
{
    private readonly IKernel kernel;

    public ValidatorInterceptor(IKernel kernel) => this.kernel = kernel;

    protected override void OnInvoking(IInvocation invocation)
    {
        AssertRequest(invocation);
        base.OnInvoking(invocation);
    }

    protected override Type AttributeType => typeof(ValidationAspectAttribute);

    private static ValidationResult ValidateTyped<T>(IValidator<T> validator, T request) => validator.Validate(request);

    private void AssertRequest(IInvocation invocation)
    {
        object request = invocation.Arguments.Length > 0 ? invocation.Arguments[0] : null;
        if (request == null) {
            return;
        }

        // Uses the runtime type, so a Customer passed through an object parameter looks up
        // IValidator<Customer>.
        Type vType = typeof(IValidator<>).MakeGenericType(request.GetType());
        object validator = this.kernel.HasComponent(vType) ? this.kernel.Resolve(vType) : null;
        if (validator == null) {
            return;
        }

        // ValidateTyped is called through reflection to turn the untyped validator and request
        // into a typed Validate call.
        var validateMethod = typeof(ValidatorInterceptor).GetMethod("ValidateTyped", BindingFlags.Static | BindingFlags.NonPublic);
        var validateResult = validateMethod?.MakeGenericMethod(request.GetType()).Invoke(null, new object[] { validator, request });

        // Releases the validator before any exception is thrown, so it is returned to the kernel
        // on both outcomes.
        this.kernel.ReleaseComponent(validator);

        if (validateResult is not ValidationResult result || result.IsValid) {
            return;
        }
        
        if (result.Errors.Any()) {
            throw this.CreateValidationException(result);
        }
    }

    /// <summary>
    /// Joins all error messages with commas into an ArgumentException, e.g. two failures give "Name
    /// is required,Age must be positive"; override this to throw a different exception type.
    /// </summary>
    protected virtual Exception CreateValidationException(ValidationResult validationResult)
    {
        return new ArgumentException(string.Join(",", validationResult.Errors.Select((ValidationFailure x) => x.ErrorMessage)));
    }
}
