/*
 * Base for view models that report validation errors to WPF bindings and expose commands by name.
 * Each RaisePropertyChanged raises the change and then revalidates the whole object with the
 * FluentValidation validator that a factory, resolved lazily from the service locator, returns for
 * the concrete type. The failures are stored per property and announced through ErrorsChanged, and
 * GetErrors and HasErrors read them back. Commands are registered as factories under names,
 * fetched by GetCommand and refreshed together by RaiseCanExecuteChanged on the dispatcher thread.
 */
using FluentValidation;
using Welmeno.CardManager.Commands;
using Welmeno.CardManager.Infrastructure;
using Welmeno.CardManager.Services;
using Welmeno.Castle.Extensions.Aspects;
using System.Collections;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Threading;

namespace Welmeno.CardManager.ViewModels;

public abstract class ViewModelBase : INotifyPropertyChanged, INotifyDataErrorInfo, IValidatableObject, INamedCommandResolver
{
    /// <summary>
    /// Maps a property name to its messages; after a validation pass each entry holds one message.
    /// </summary>
    private readonly ConcurrentDictionary<string, List<string>> errors = new();
    private readonly ConcurrentDictionary<string, Func<ICommandBase>> commandRegistry = new();

    /// <summary>
    /// Empty delegates keep both events non-null, so they are raised without a null check.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged = delegate { };
    public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged = delegate { };

    /// <summary>
    /// Static, so every view model instance serializes its error access on this one lock.
    /// </summary>
    private static readonly object errorsLock = new();

    private IValidatorFactory? validatorFactory;

    private readonly Lazy<IDispatcherProvider> dispatcherProvider = new(() => ServiceLocator.Instance
        .Resolve<IDispatcherProvider>());

    protected Dispatcher? GetDispatcher()
    {
        return dispatcherProvider.Value.GetDispatcher();
    }

    protected virtual void RaisePropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        Validate();
    }

    protected void RaiseErrorsChanged([CallerMemberName] string? propertyName = null)
    {
        ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
    }

    protected void RegisterCommand(string name, Func<ICommandBase> command)
    {
        Guard.ThrowIfNullOrEmpty(name, nameof(name));

        // A later registration under the same name replaces the earlier factory.
        commandRegistry[name] = command;
    }

    protected void RaiseCanExecuteChanged()
    {
        // Runs synchronously on the dispatcher and calls every registered factory; with no
        // dispatcher, nothing is raised.
        dispatcherProvider.Value.GetDispatcher()?.Invoke(() =>
        {
            foreach (KeyValuePair<string, Func<ICommandBase>> keyValuePair in commandRegistry)
            {
                keyValuePair.Value().RaiseCanExecuteChanged();
            }
        });
    }

    [SkipLogging]
    public IEnumerable GetErrors(string? propertyName)
    {
        lock (errorsLock)
        {
            // A null property name yields null instead of object-wide errors, and a name with no
            // entry also yields null.
            if (null == errors || null == propertyName)
            {
                return null!;
            }

            errors.TryGetValue(propertyName, out List<string>? results);

            return results!;
        }
    }

    public bool HasErrors
    {
        get
        {
            lock (errorsLock)
            {
                // Entries with empty lists are ignored, so only properties holding at least one
                // message count.
                return errors.Any(kv => null != kv.Value && kv.Value.Count > 0);
            }
        }
    }

    protected void Validate()
    {
        ValidateWithFluentValidator(this);
    }

    protected void ClearValidationErrors()
    {
        lock (errorsLock)
        {
            errors.Clear();
        }
    }

    [SkipLogging]
    public virtual IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        return Enumerable.Empty<ValidationResult>();
    }

    public IValidatorFactory? ValidatorFactory
    {
        get => validatorFactory;
        set
        {
            if (Equals(validatorFactory, value))
            {
                return;
            }
            validatorFactory = value;
            RaisePropertyChanged(nameof(ValidatorFactory));
        }
    }

    private void ValidateWithFluentValidator(object instance)
    {
        Guard.ThrowIfNull(instance, nameof(instance));

        lock (errorsLock)
        {
            if (validatorFactory == null)
            {
                // Assigning through the property raises PropertyChanged and so starts a nested
                // validation pass; the lock is reentrant on the same thread, so that pass finishes
                // before this one goes on.
                ValidatorFactory = ServiceLocator.Instance.Resolve<IValidatorFactory>();
            }

            IValidator validator = validatorFactory!.GetValidator(instance.GetType());
            if (null == validator)
            {
                return;
            }

            var context = new ValidationContext<object?>(instance);

            List<FluentValidation.Results.ValidationFailure> validationFailures =
                validator.Validate(context).Errors;

            // Remove all obsolete errors
            foreach (var kv in errors.ToList())
            {
                // A key is obsolete when no failure names it; removing it and raising
                // ErrorsChanged lets the binding clear that field's error display.
                bool isObsolete = validationFailures
                    .All(vr => vr.PropertyName != kv.Key);

                if (true == isObsolete)
                {
                    errors.TryRemove(kv.Key, out _);

                    RaiseErrorsChanged(kv.Key);
                }
            }

            foreach (FluentValidation.Results.ValidationFailure vr in validationFailures)
            {
                string propertyName = vr.PropertyName;

                // Each failure replaces the property's entry, so when a property fails several
                // rules only the message of the last failure in the list remains.
                if (errors.ContainsKey(propertyName))
                {
                    errors.TryRemove(propertyName, out _);
                }

                errors.TryAdd(propertyName, [vr.ErrorMessage]);

                RaiseErrorsChanged(propertyName);
            }
        }
    }

    public ICommand GetCommand(string commandName)
    {
        Guard.ThrowIfNullOrEmpty(commandName, nameof(commandName));

        // Unknown names throw; a known name returns whatever its factory yields on this call.
        if (!commandRegistry.ContainsKey(commandName))
        {
            throw new ArgumentOutOfRangeException("Unknown command name - " + commandName);
        }

        return commandRegistry[commandName]();
    }

    public bool QueryStop()
    {
        return DoQueryStop();
    }

    public void Stop()
    {
        DoStop();
    }

    /// <summary>
    /// Overridable hooks behind QueryStop and Stop; by default stopping is always allowed and does
    /// nothing.
    /// </summary>
    protected virtual bool DoQueryStop() => true;

    protected virtual void DoStop()
    { }
}
