/*
 * Adds an attached Text property that fills a FlowDocument from a XAML string: every new value
 * clears the document's blocks and parses the string into one Block that becomes its only content.
 * Setting it on anything other than a FlowDocument only stores the value.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;

namespace Welmeno.CardManager.Controls
{
    public class FlowDocumentExtensions
    {
        public static string GetText(DependencyObject obj)
        {
            return (string)obj.GetValue(TextProperty);
        }

        public static void SetText(DependencyObject obj, string value)
        {
            obj.SetValue(TextProperty, value);
        }

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.RegisterAttached("Text", typeof(string), typeof(FlowDocumentExtensions), new UIPropertyMetadata(new PropertyChangedCallback(OnTextChanged)));

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var document = d as FlowDocument;

            if (document != null)
            {
                // Cleared first so that a null or empty value leaves an empty document and a new
                // value never adds to old content.
                document.Blocks.Clear();
                var xaml = e.NewValue as string;
                if (string.IsNullOrEmpty(xaml))
                {
                    return;
                }

                try
                {
                    // The parsed root must be a Block, such as a Paragraph or Section; any other
                    // root fails the cast.
                    var content = (Block)XamlReader.Parse(xaml);
                    document.Blocks.Add(content);
                }
                catch (Exception ex)
                {
                    // Parse errors and failed casts alike are shown inside the document as the
                    // exception message instead of escaping the callback.
                    document.Blocks.Add(new Paragraph(new Run(ex.Message)));
                }
            }
        }
    }
}
