namespace Welmeno.CardManager.Services.Issues
{
    /// <summary>
    /// Položka vyhodnocení.
    /// </summary>
    public class IssueResolveItem
    {
        /// <summary>
        /// Získá nebo nastaví název.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Získá nebo nastaví hodnotu.
        /// </summary>
        public string Value { get; set; }
    }
}
