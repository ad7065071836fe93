/*
 * Node of the navigation tree: an id, a name, an expansion state, a nullable parent and its
 * children, an image path, and an optional overlay key, with RefreshImage to update the image.
 */
using System.Collections.Generic;

namespace Welmeno.CardManager.ViewModels;

public interface INavigationTreeViewModel
{
    string NavigationId { get; }

    bool IsExpanded { get; }

    string Name { get; }

    INavigationTreeViewModel? Parent { get; }

    IEnumerable<INavigationTreeViewModel> Children { get; }

    string ImagePath { get; }

    string? OverlayImageKey { get; }

    void RefreshImage();
}
