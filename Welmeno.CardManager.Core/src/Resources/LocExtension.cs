/*
 * Provides a XAML markup extension that looks a resource key up through StaticResourceExtension
 * and returns placeholder text instead of throwing. In design mode it shows the key in brackets.
 * When the resource is missing or is not a string, it returns a not-found message. Exceptions
 * become the key followed by their message. The paired TypeConverter lets XAML serialization
 * rebuild the extension by calling the single-string constructor with Key.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

namespace Welmeno.CardManager.Resources
{
  /// <summary>
  /// Localization extension
  /// </summary>
  [MarkupExtensionReturnType(typeof(object))]
  [TypeConverter(typeof(LocExtensionConverter))]
  public class LocExtension : MarkupExtension
  {
    /// <summary>
    /// Localization extension
    /// </summary>
    public LocExtension()
    {
    }

    /// <summary>
    /// Localization extension with key
    /// </summary>
    /// <param name="key">The key defined in XAML resource</param>
    public LocExtension(string key)
    {
      this.Key = key;
    }

    /// <summary>
    /// Ties the positional constructor argument to Key, so the positional form and serialization
    /// both go through this property.
    /// </summary>
    [ConstructorArgument("key")]
    public string Key { get; set; }

    /// <summary>
    /// Provide value for localization key
    /// </summary>
    /// <param name="serviceProvider">Service provider</param>
    /// <returns>Localized object based on current culture</returns>
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      try
      {
        if (DesignHelper.IsInDesignMode())
        {
          return $"[{Key}]";
        }

        // Because of the "as string", a resource that exists but is not a string also yields the
        // not-found text.
        return new StaticResourceExtension(Key).ProvideValue(serviceProvider) as string
                 ?? $"Item [{Key}] not found";
      }
      catch (Exception ex)
      {
        return $"{Key}: {ex.Message}";
      }
    }
  }

  class LocExtensionConverter : TypeConverter
  {
    public LocExtensionConverter()
    {

    }

    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
    {
      if (destinationType == typeof(InstanceDescriptor))
      {
        return true;
      }

      return base.CanConvertTo(context, destinationType);
    }

    [System.Security.SecurityCritical]
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object? value, Type destinationType)
    {
      if (destinationType != typeof(InstanceDescriptor))
      {
        return base.ConvertTo(context, culture, value, destinationType);
      }

      LocExtension extension = value as LocExtension;

      if (extension == null)
      {
        throw new ArgumentException("Expected type LocExtension", "value");
      }

      // Must stay in step with the one-string constructor, whose single argument is Key.
      ConstructorInfo constructorInfo = typeof(LocExtension).GetConstructor(new Type[] { typeof(string) });
      ICollection arguments = new object[] { extension.Key };
      return new InstanceDescriptor(constructorInfo, arguments);
    }
  }
}
