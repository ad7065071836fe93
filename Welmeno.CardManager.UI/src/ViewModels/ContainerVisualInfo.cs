/*
 * Carries display data for one key container, wrapping a KeyInfo with text fields and an optional
 * command.
 */
using System.Windows.Input;
using Welmeno.CardManager.Card.Info;

namespace Welmeno.CardManager.ViewModels;

public class ContainerVisualInfo
{
    public string? Title { get; set; } = null!;

    public bool IsEmpty { get; set; } = true;
    /// <summary>
    /// True only when KeyUsage has a non-whitespace character; null, empty or blank text gives
    /// false.
    /// </summary>
    public bool HasKeyUsage => !string.IsNullOrWhiteSpace(KeyUsage);
    public bool IsQualified { get; set; }
    public ICommand? Command { get; set; }
    public KeyInfo KeyInfo { get; set; } = null!;
    public string Algorithm { get; set; } = null!;
    public string? KeyUsage { get; set; }
    public string ToolTip { get; set; } = null!;
}
