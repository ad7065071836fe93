using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace Welmeno.CardManager.Resources
{
  /// <summary>
  /// Resource dictionary pro načítání zdrojů
  /// </summary>
  public class SharedResourceDictionary : ResourceDictionary
  {
    static Dictionary<Uri, ResourceDictionary> sharedDictionaries;
    static bool isInDesignerMode;

    static SharedResourceDictionary()
    {
      sharedDictionaries = new Dictionary<Uri, ResourceDictionary>();
      // The designer flag is read once per process and cached for every instance.
      isInDesignerMode = (bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue;
    }

    public static Dictionary<Uri, ResourceDictionary> SharedDictionaries => sharedDictionaries;

    Uri? sourceUri;

    public new Uri Source
    {
      // export the Source property so that it works with XAML
      get
      {
        return sourceUri;
      }
      set
      {
        if (value == null)
        {
          return;
        }

        sourceUri = value;

        // In the designer the cache is skipped, so edits to a dictionary are always loaded again.
        if (!sharedDictionaries.ContainsKey(value) || isInDesignerMode)
        {
          // It should be loaded but it is missing, thus load it into the cache
          try
          {
#pragma warning disable CA2137          
            base.Source = value;
#pragma warning restore CA2137
          }
          catch when (isInDesignerMode)
          {
            return;
          }

          if (!isInDesignerMode)
          {
            // The first instance for a URI becomes the cached copy; later instances merge it
            // instead of parsing the file again.
            sharedDictionaries.Add(value, this);
          }
        }
        else
        {
          // it is already in the cache, use it from the cache in next run.
          MergedDictionaries.Add(sharedDictionaries[value]);
        }
      }
    }
  }
}
