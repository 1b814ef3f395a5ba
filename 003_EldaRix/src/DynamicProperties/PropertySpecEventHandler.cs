namespace EldaRix.DynamicProperties
{
    /// <summary>
    /// Signature for property specification event handlers.
    /// </summary>
    /// <param name="sender">The object that fired the event</param>
    /// <param name="e">The property specification event data</param>
    public delegate void PropertySpecEventHandler(object sender, PropertySpecEventArgs e);
}
