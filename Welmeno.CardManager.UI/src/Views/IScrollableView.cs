/*
 * Views expose the vertical ScrollBarVisibility they ask for.
 */
using System.Windows.Controls;
using Welmeno.CardManager.Services;

namespace Welmeno.CardManager.Views;

public interface IScrollableView
{
    ScrollBarVisibility VerticalScrollMode { get; }
}
