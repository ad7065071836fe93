/*
 * Fills a TextBlock's inline content from a sequence of resource text items. Action items become
 * hyperlinks whose commands are looked up by name through an INamedCommandResolver.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Documents;
using Welmeno.CardManager.Models;
using Welmeno.CardManager.ViewModels;

namespace Welmeno.CardManager.Extensions
{
    public static class TextBlockExtensions
    {
        public static void SetResourceTextItems(this TextBlock control, IEnumerable<ResourceTextItem> resources, INamedCommandResolver commandResolver)
        {
            // All inlines are built before the existing ones are cleared, so an item that throws
            // leaves the text block's current content unchanged.
            var inlines = CreateInformationTextBlockContent(resources, commandResolver);

            control.Inlines.Clear();
            control.Inlines.AddRange(inlines);
        }

        /// <summary>
        /// Each item becomes one inline: plain run, hyperlink bound to a named command, bold run,
        /// or line break.
        /// </summary>
        private static IList<Inline> CreateInformationTextBlockContent(IEnumerable<ResourceTextItem> resource, INamedCommandResolver namedCommandResolver)
        {
            var result = new List<Inline>();
            foreach (var item in resource)
            {
                switch (item.TextItemType)
                {
                    // Each case is chosen by TextItemType; the Action and Bold cases also require
                    // the item's runtime class to match.
                    case ResourceTextItemType.Text:
                        result.Add(new Run(item.Text));
                        break;

                    case ResourceTextItemType.Action:
                        // An item marked Action but of another class throws rather than producing
                        // a link without a command.
                        var actionResourceItem = item as ActionResourceTextItem;
                        if (actionResourceItem == null)
                        {
                            throw new InvalidOperationException("Resource with ItemType=ResourceItemType.Action is not a ActionResourceItem");
                        }

                        var run = new Run { Text = item.Text };
                        // Clicking the hyperlink executes the resolved command with the item's
                        // CommandParameter.
                        result.Add(new Hyperlink(run)
                        {
                            CommandParameter = actionResourceItem.CommandParameter,
                            Command = GetCommandByName(namedCommandResolver, actionResourceItem.CommandName)
                        });
                        break;

                    case ResourceTextItemType.Bold:
                        // Only the class is checked; the bold run takes its text from the base
                        // Text property.
                        var boldResourceItem = item as BoldResourceTextItem;
                        if (boldResourceItem == null)
                        {
                            throw new InvalidOperationException("Resource with ItemType=ResourceItemType.Action is not a BoldResourceTextItem");
                        }

                        result.Add(new Run(item.Text) { FontWeight = System.Windows.FontWeights.Bold });
                        break;

                    case ResourceTextItemType.LineBreak:
                        result.Add(new LineBreak());
                        break;

                    default:
                        // Any enum value not handled above aborts the whole build.
                        throw new InvalidOperationException($"Unknown ResourceItemType {item.TextItemType}");
                }
            }

            return result;
        }

        private static System.Windows.Input.ICommand GetCommandByName(INamedCommandResolver namedCommandResolver, string commandName)
        {
            // A null resolver is tolerated until an Action item appears, so text-only content
            // needs none.
            if (namedCommandResolver == null)
            {
                throw new InvalidOperationException("CommandResolver not set");
            }

            // The resolver alone maps the name to a command.
            return namedCommandResolver.GetCommand(commandName);
        }
    }
}
