/*
 * Delegate signature for close requests, receiving the sending view model and event args.
 */
using System;

namespace MobileNfcReader.Gui.ViewModels
{
    internal delegate void CloseRequestHandler(ViewModel sender, EventArgs e);
}
