using System;

namespace PriraTor.Connectors.Laserfiche.Controls
{
    /// <summary>
    /// Represents the method that handles the RemoveRequested event.
    /// </summary>
    /// <param name="sender">The object that raised the event.</param>
    /// <param name="e">Event data.</param>
    public delegate void RemoveRequestedEventHandler(object sender, EventArgs e);
}
