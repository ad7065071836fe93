/*
 * Three severity levels for a reader status: information, warning and error.
 */
namespace Welmeno.CardManager.ViewModels;

public enum ReaderInfoStatusType
{
    Info,
    Warning,
    Error
}
