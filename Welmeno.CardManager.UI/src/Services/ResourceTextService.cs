/*
 * Splits resource text containing inline tags into display items: plain text runs, action items
 * with a command name, text and optional parameter, and bold items. ReplaceTags scans left to
 * right from a moving start offset and always takes whichever tag occurs first. The text before
 * each tag becomes a plain item, with {lineBreak} turned into a newline. ToStringOnly reuses Parse
 * and keeps only the visible text of every item.
 */
namespace Welmeno.CardManager.Services
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Text.RegularExpressions;

    using Models;

    using Welmeno.Castle.Extensions.Aspects;

    [LoggingAspect]
    public class ResourceTextService : IResourceTextService
    {
        /// <summary>
        /// Matches an action tag with command and text attributes and an optional parameter
        /// attribute. The values cannot contain double quotes and must be non-empty, and both tag
        /// patterns ignore case.
        /// </summary>
        public const string ActionRegexPattern = "\\{action" + @"\s+command=\""(?<commandName>[^\""]+)\"" text=\""(?<text>[^\""]+)\""" + @"((\s+)?parameter=\""(?<parameter>[^\""]+)\"")?}";

        public const string BoldRegexPattern = "{bold text=\"(?<text>[^\"]+)\"}";

        public const string LineBreakPattern = "{lineBreak}";

        public ResourceTextService()
        {
            this.actionRegex = new Regex(ActionRegexPattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);
            this.boldRegex = new Regex(BoldRegexPattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);
        }

        private readonly Regex actionRegex;

        private readonly Regex boldRegex;

        public IEnumerable<ResourceTextItem> Parse([SkipLogging] string resourceText)
        {
            Guard.ThrowIfNullOrEmpty(resourceText, nameof(resourceText));

            return this.ReplaceTags(resourceText);
        }

        private IEnumerable<ResourceTextItem> ReplaceTags(string resourceText)
        {
            var start = 0;
            var end = resourceText.Length;
            var textItems = new List<ResourceTextItem>();
            // Tags are consumed in the order they appear in the text, and the text before each tag
            // is emitted as plain text.
            while (actionRegex.IsMatch(resourceText, start)
                   || boldRegex.IsMatch(resourceText, start))
            {
                var nextAction = actionRegex.Match(resourceText, start);
                var nextBold = boldRegex.Match(resourceText, start);
                // When both tags are found, the action is taken if it starts at or before the bold
                // tag, which keeps the items in text order.
                if (nextAction.Success && (!nextBold.Success || nextAction.Index <= nextBold.Index))
                {
                    var match = nextAction;
                    var index = match.Index;
                    var length = match.Length;
                    var commandName = match.Groups["commandName"].Value;
                    var text = match.Groups["text"].Value;
                    // An unmatched optional group still yields an empty Value, so a missing or
                    // blank parameter ends up as null.
                    var parameter = match.Groups["parameter"]?.Value;
                    if (string.IsNullOrWhiteSpace(parameter)) { parameter = null; }

                    if (start < index)
                    {
                        textItems.Add(
                            new ResourceTextItem()
                            {
                                TextItemType = ResourceTextItemType.Text,
                                Text = this.ReplaceNewLines(resourceText.Substring(start, index - start))
                            });
                    }

                    textItems.Add(
                        new ActionResourceTextItem()
                        {
                            Text = text,
                            CommandName = commandName,
                            CommandParameter = parameter
                        });

                    // Moving start past the consumed tag makes every iteration advance. The tag
                    // markup itself is never emitted as plain text.
                    start = index + length;
                }
                else if (boldRegex.IsMatch(resourceText, start))
                {
                    var match = boldRegex.Match(resourceText, start);
                    var index = match.Index;
                    var length = match.Length;
                    // Tag text is used as is, so a {lineBreak} inside a bold or action text is not
                    // converted.
                    var text = match.Groups["text"].Value;

                    if (start < index)
                    {
                        textItems.Add(
                            new ResourceTextItem()
                            {
                                TextItemType = ResourceTextItemType.Text,
                                Text = this.ReplaceNewLines(resourceText.Substring(start, index - start))
                            });
                    }

                    textItems.Add(
                        new BoldResourceTextItem()
                        {
                            Text = text,
                        });

                    start = index + length;
                }
            }

            // Trailing text after the last tag, or the whole input when it has no tags, becomes a
            // final plain item. For example, "Press {bold text=\"OK\"} now" gives Text "Press ",
            // Bold "OK" and Text " now".
            if (start < end)
            {
                textItems.Add(
                    new ResourceTextItem()
                    {
                        TextItemType = ResourceTextItemType.Text,
                        Text = this.ReplaceNewLines(resourceText.Substring(start, end - start))
                    });
            }

            return textItems;
        }

        private string ReplaceNewLines(string text)
        {
            return text?.Replace(LineBreakPattern, Environment.NewLine);
        }

        /// <summary>
        /// Flattens the parsed items to their text, so "Click {action command=\"Open\"
        /// text=\"here\"}" becomes "Click here". Null or empty input goes to
        /// Guard.ThrowIfNullOrEmpty in Parse.
        /// </summary>
        public string ToStringOnly([SkipLogging] string resourceText)
        {
            var resourceTextItems = this.Parse(resourceText);
            var result = new StringBuilder();
            foreach (var resourceTextItem in resourceTextItems)
            {
                result.Append(resourceTextItem.Text);
            }

            return result.ToString();
        }
    }
}
