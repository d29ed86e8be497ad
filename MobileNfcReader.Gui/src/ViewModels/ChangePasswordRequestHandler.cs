/*
 * Delegate signature for password-change requests, receiving the sending view model and event
 * args.
 */
using System;

namespace MobileNfcReader.Gui.ViewModels
{
    internal delegate void ChangePasswordRequestHandler(ViewModel sender, EventArgs e);
}
