/*
 * Resolves display texts by key, first from a WPF ResourceDictionary loaded from the URI given to
 * the constructor and then from StringResources, and can format them with arguments. The extension
 * class below builds PIN wording on any ILocalizationService, choosing a resource by PinType.
 */
using System;
using System.Windows;
using Castle.Core.Logging;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Resources;
using Welmeno.Castle.Extensions.Aspects;


namespace Welmeno.CardManager.Services
{
    [LoggingAspect]
    public class LocalizationService : ILocalizationService
    {
        public global::Castle.Core.Logging.ILogger Logger { get; set; }

        private readonly ResourceDictionary resourceDictionary;

        public LocalizationService(Uri resourceDictionaryUri)
        {
            Guard.ThrowIfNull(resourceDictionaryUri, nameof(resourceDictionaryUri));
            this.Logger = NullLogger.Instance;
            // Assigning Source loads the dictionary during construction, so a bad URI fails here
            // rather than at the first lookup.
            this.resourceDictionary = new ResourceDictionary
            {
                Source = resourceDictionaryUri
            };
        }

        public string GetLocalizedText(string key)
        {
            Guard.ThrowIfNullOrEmpty(key, nameof(key));

            // An entry in the dictionary wins over StringResources; a non-string entry would fail
            // the cast.
            var result = this.resourceDictionary[key];
            if (result != null)
            {
                return (string)result;
            }
            var value = StringResources.ResourceManager.GetString(key);
            if (value != null)
            {
                return value;
            }
            // When neither source has the key, a placeholder naming the key is returned instead of
            // an exception being thrown.
            return "LocalizationService[" + key + "] not found";

        }

        /// <summary>
        /// Performs the same lookup as GetLocalizedText(key) without arguments.
        /// </summary>
        public string Get(string key)
        {
            Guard.ThrowIfNullOrEmpty(key, nameof(key));

            var result = this.resourceDictionary[key];
            if (result != null)
            {
                return (string)result;
            }
            var value = StringResources.ResourceManager.GetString(key);
            if (value != null)
            {
                return value;
            }
            return "LocalizationService[" + key + "] not found";

        }

        /// <summary>
        /// The fixed-arity overloads pack their arguments into an array and forward to the params
        /// form.
        /// </summary>
        public string GetLocalizedText(string key, object arg0)
        {
            return GetLocalizedText(key, new object[] { arg0 });
        }

        public string GetLocalizedText(string key, object arg0, object arg1)
        {
            return GetLocalizedText(key, new object[] { arg0, arg1 });
        }

        public string GetLocalizedText(string key, object arg0, object arg1, object arg2)
        {
            return GetLocalizedText(key, new object[] { arg0, arg1, arg2 });
        }

        public string GetLocalizedText(string key, params object[] args)
        {
            try
            {
                // Fills placeholders in the looked-up text: "PIN {0}" with "User" gives "PIN
                // User". A text using {1} with only one argument throws FormatException, which is
                // logged and rethrown.
                return string.Format(GetLocalizedText(key), args);
            }
            catch (System.FormatException)
            {
                this.Logger.Error($"Format error for resource key [{key}], args: {args}");
                throw;
            }
            catch (System.Exception)
            {
                this.Logger.Error($"Unexpected error during localization, key [{key}], args: {args}");
                throw;
            }
        }
    }

    public static class LocalizationServiceExtensions
    {
        const string NamedPin_SecondForm = "PinInfo_NamedPin_SecondForm";
        const string AdminKey_FirstForm = "PinInfo_AdminKey_FirstForm";
        const string AdminKey_SecondForm = "PinInfo_AdminKey_SecondForm";

        public static string GetPinObjectFirstFormText(this ILocalizationService localizationService, PinType pinType)
        {
            switch (pinType)
            {
                case PinType.AdministratorKey: return localizationService.GetLocalizedText(AdminKey_FirstForm);
                // Only AdministratorKey has a localized first form; other types return the enum
                // name.
                default: return pinType.ToString();
            }
        }

        public static string GetPinObjectSecondFormText(this ILocalizationService localizationService, PinType pinType)
        {
            switch (pinType)
            {
                case PinType.AdministratorKey: return localizationService.GetLocalizedText(AdminKey_SecondForm);
                // Other types use one shared resource, with the PinType passed as its first format
                // argument.
                default: return localizationService.GetLocalizedText(NamedPin_SecondForm, pinType);
            }
        }
    }
}
