using System;

namespace EldaRix.Collections
{
    /// <summary>
    /// Raised by an IStringKeyedObject when its key changes, with the key it had before.
    /// </summary>
    public delegate void IStringKeyedObjectKeyChangeHandler(String oldkey);

    /// <summary>
    /// An object that a KeyedList holds and finds by its string key.
    /// </summary>
    public interface IStringKeyedObject
    {
        String Key { get; }

        event IStringKeyedObjectKeyChangeHandler KeyChanged;
    }
}
