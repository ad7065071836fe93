/*
 * Lets markup or a binding move keyboard focus to an element by setting an attached boolean to
 * true. The change callback queues the focus call on the element's dispatcher rather than focusing
 * at once.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Welmeno.CardManager.Controls
{
    public static class FocusExtension
    {
        public static readonly DependencyProperty IsFocusedProperty =
            DependencyProperty.RegisterAttached("IsFocused", typeof(bool), typeof(FocusExtension),
                                                new UIPropertyMetadata(false, OnIsFocusedPropertyChanged));

        public static bool GetIsFocused(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFocusedProperty, value);
        }

        private static void OnIsFocusedPropertyChanged(DependencyObject d,
                                                DependencyPropertyChangedEventArgs e)
        {
            // Attaching the property to an object that is not a UIElement throws
            // InvalidCastException here.
            var uie = (UIElement)d;
            // Only a change to true acts. Because the callback fires only on a change, focusing
            // again needs the value to go false and then back to true. Input priority lets pending
            // binding, render and Loaded work run first.
            if ((bool)e.NewValue)
            {
                uie.Dispatcher.BeginInvoke(DispatcherPriority.Input,
                                           new Action(() =>
                                                      {
                                                          uie.Focus();
                                                          Keyboard.Focus(uie);
                                                      }));
            }
        }
    }
}
