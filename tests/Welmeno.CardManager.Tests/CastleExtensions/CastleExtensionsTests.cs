/*
 * Tests two attribute-driven aspects from the Windsor extensions on classes resolved from a
 * container that CreateContainer builds. A recording logger factory is registered as an instance
 * and collects every log line in one shared queue, so the tests can assert on the exact logged
 * text. The logging test checks call, result and exception lines, including a masked argument and
 * a result that an async continuation logs. The validation tests check that a failing validator
 * blocks a call, that a valid argument passes, and that an argument type with no validator passes.
 * The last test checks the same behaviour on a hand-built proxy that uses a derived interceptor.
 */
using System.Collections.Concurrent;
using Castle.Core.Logging;
using Castle.DynamicProxy;
using Castle.MicroKernel;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using FluentValidation;
using FluentValidation.Results;
using Welmeno.Castle.Extensions;
using Welmeno.Castle.Extensions.Aspects;
using Welmeno.Castle.Extensions.Interceptors;
using Xunit;

namespace Welmeno.CardManager.Tests.CastleExtensions;

public class CastleExtensionsTests
{
    public interface ICalculator
    {
        int Add(int a, int secret);
        Task<string> EchoAsync(string text);
        void Fail();
    }

    [LoggingAspect]
    public class Calculator : ICalculator
    {
        /// <summary>
        /// Because secret carries [SkipLogging], the test expects Add(2, 3) to be logged as "Add(2,
        /// ###)".
        /// </summary>
        public int Add(int a, [SkipLogging] int secret) => a + secret;
        /// <summary>
        /// Task.Yield makes the returned task incomplete, so the result is logged later and the
        /// test has to poll for it.
        /// </summary>
        public async Task<string> EchoAsync(string text) { await Task.Yield(); return text + "!"; }
        /// <summary>
        /// Fail throws so the test can check the Error-level line that names the exception type and
        /// message.
        /// </summary>
        public void Fail() => throw new InvalidOperationException("boom");
    }

    public record Order(string Name);

    public interface IOrderService
    {
        string Place(Order order);
        string Note(string text);
    }

    [ValidationAspect]
    public class OrderService : IOrderService
    {
        public string Place(Order order) => "placed " + order.Name;
        /// <summary>
        /// No IValidator&lt;string&gt; is registered, so the test expects this call to pass
        /// unvalidated.
        /// </summary>
        public string Note(string text) => "noted " + text;
    }

    public class OrderValidator : AbstractValidator<Order>
    {
        /// <summary>
        /// An empty Name fails with this message, and the test expects it verbatim as the
        /// exception's Message.
        /// </summary>
        public OrderValidator() => RuleFor(o => o.Name).NotEmpty().WithMessage("Name is required");
    }

    /// <summary>An interceptor that only changes the exception, as CreateValidationException invites.</summary>
    public class ValidationExceptionInterceptor(IKernel kernel) : ValidatorInterceptor(kernel)
    {
        /// <summary>
        /// Swaps the exception that the base interceptor throws; without this override the second
        /// test sees ArgumentException.
        /// </summary>
        protected override Exception CreateValidationException(ValidationResult validationResult) =>
            new ValidationException(validationResult.Errors);
    }

    /// <summary>
    /// Writes each entry as "Level: message", the exact form the assertions match; returning itself
    /// as the child logger keeps every write in the same queue.
    /// </summary>
    private sealed class RecordingLogger(string name, ConcurrentQueue<string> lines) : LevelFilteredLogger(name, LoggerLevel.Debug)
    {
        public override ILogger CreateChildLogger(string loggerName) => this;
        protected override void Log(LoggerLevel loggerLevel, string loggerName, string message, Exception exception) =>
            lines.Enqueue($"{loggerLevel}: {message}");
    }

    private sealed class RecordingLoggerFactory : AbstractLoggerFactory
    {
        /// <summary>
        /// Concurrent because the async result is logged by a task continuation, which may run on
        /// another thread.
        /// </summary>
        public ConcurrentQueue<string> Lines { get; } = new();
        public override ILogger Create(string name) => new RecordingLogger(name, Lines);
        /// <summary>
        /// The requested level is ignored, so every logger records from Debug up.
        /// </summary>
        public override ILogger Create(string name, LoggerLevel level) => Create(name);
    }

    /// <summary>The container set up as App.InitializeCompositionRoot does it.</summary>
    private static (WindsorContainer, RecordingLoggerFactory) CreateContainer()
    {
        var loggers = new RecordingLoggerFactory();
        var container = new WindsorContainer();
        // Registered as an instance so the test reads the same Lines that the container's loggers
        // fill.
        container.Register(Component.For<ILoggerFactory>().Instance(loggers));
        container.InstallExtensions();
        container.Register(
            Component.For<ICalculator>().ImplementedBy<Calculator>(),
            Component.For<IOrderService>().ImplementedBy<OrderService>(),
            Component.For<IValidator<Order>>().ImplementedBy<OrderValidator>().LifestyleTransient());
        return (container, loggers);
    }

    [Fact]
    public async Task LoggingAspect_LogsCallsResultsAndExceptions_WithSkippedArgumentsMasked()
    {
        var (container, loggers) = CreateContainer();
        var calculator = container.Resolve<ICalculator>();

        Assert.Equal(5, calculator.Add(2, 3));
        Assert.Equal("hi!", await calculator.EchoAsync("hi"));
        Assert.Throws<InvalidOperationException>(() => calculator.Fail());

        // The async result is logged by a continuation of the task.
        for (int i = 0; i < 100 && !loggers.Lines.Any(l => l.Contains("result => \"hi!\"")); i++)
            await Task.Delay(20);

        // Snapshot taken after the wait, so a late async line is included.
        var lines = loggers.Lines.ToArray();
        // Add yields two lines, the call and its result, and both mask the skipped argument.
        Assert.Contains("Debug: Add(2, ###)", lines);
        Assert.Contains("Debug: Add(2, ###) : result => 5", lines);
        Assert.Contains("Debug: EchoAsync(\"hi\") : result => \"hi!\"", lines);
        Assert.Contains(lines, l => l.StartsWith("Error: Fail() exc: System.InvalidOperationException: boom"));
    }

    [Fact]
    public void ValidationAspect_RejectsInvalidArgument_PassesValidOne_AndOneWithNoValidator()
    {
        var (container, _) = CreateContainer();
        var service = container.Resolve<IOrderService>();

        Assert.Equal("placed pen", service.Place(new Order("pen")));
        // Equality with the bare message also shows that no parameter name was appended to
        // Message.
        var error = Assert.Throws<ArgumentException>(() => service.Place(new Order("")));
        Assert.Equal("Name is required", error.Message);
        Assert.Equal("noted pen", service.Note("pen"));
    }

    [Fact]
    public void ValidationAspect_ADerivedInterceptorStillValidates()
    {
        var (container, _) = CreateContainer();
        // The proxy bypasses the container and the attribute; the interceptor receives only the
        // kernel, yet the validator registered there still rejects the empty name.
        var service = new ProxyGenerator().CreateInterfaceProxyWithTarget<IOrderService>(
            new OrderService(), new ValidationExceptionInterceptor(container.Kernel));

        Assert.Equal("placed pen", service.Place(new Order("pen")));
        Assert.Throws<ValidationException>(() => service.Place(new Order("")));
    }
}
