using System;

namespace EldaRix.Document
{
    /// <summary>
    /// Marks a class that describes one kind of file the suite reads and writes.
    /// </summary>
    public interface IFileDescriber
    {
    }
}
