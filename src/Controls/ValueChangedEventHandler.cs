using System;

namespace PriraTor.Connectors.Laserfiche.Controls
{
    /// <summary>
    /// Represents the method that will handle the ValueChanged event.
    /// </summary>
    /// <param name="sender">The object that raised the event.</param>
    /// <param name="e">Event data.</param>
    public delegate void ValueChangedEventHandler(object sender, EventArgs e);
}
