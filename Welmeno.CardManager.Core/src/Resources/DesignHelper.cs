using System.ComponentModel;
using System.Windows;

namespace Welmeno.CardManager.Resources;

/// <summary>
/// Helper class to detect in design mode
/// </summary>
public static class DesignHelper
{
  /// <summary>
  /// Is in design mode?
  /// </summary>
  public static bool IsInDesignMode() => (bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue;
}
