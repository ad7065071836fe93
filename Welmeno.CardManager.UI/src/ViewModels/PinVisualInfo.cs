/*
 * Carries display strings for one PIN entry, plus the command that acts on it.
 */
using System.Windows.Input;

namespace Welmeno.CardManager.ViewModels;

public class PinVisualInfo
{
    public string Name { get; set; } = null!;
    public string NavigationId { get; set; } = null!;
    
    public string State { get; set; } = null!;
    public string StateLong { get; set; } = null!;
    public string ActionName { get; set; } = null!;
    public string TryLimit { get; set; } = null!;
    public string TryLimitLong { get; set; } = null!;
    public string PinLength { get; set; } = null!;

    public ICommand Command { get; set; } = null!;
    /// <summary>
    /// Command starts as null despite its non-nullable type, so this stays false until a caller
    /// assigns a command.
    /// </summary>
    public bool HasCommand => Command != null;
}
