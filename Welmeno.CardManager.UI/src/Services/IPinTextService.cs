/*
 * Builds display info and a state string for a PIN view model; the change, unblock and initialize
 * commands are passed as delegates returning commands, and diagnostic defaults to false.
 */
using System;
using Welmeno.CardManager.ViewModels;
using Welmeno.CardManager.Commands;

namespace Welmeno.CardManager.Services
{
    public interface IPinTextService
    {
        PinVisualInfo GetPinVisualInfo(
            PinInfoViewModel pinInfo, 
            Func<ICommandBase> changeCommand,
            Func<ICommandBase> unblockCommand,
            Func<ICommandBase> initCommand,
            bool diagnostic = false);
            
        string GetPinState(PinInfoViewModel pinInfo, bool diagnostic = false);
    }
}
