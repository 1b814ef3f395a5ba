using System;

namespace EldaRix.Clipboard
{
    /// <summary>
    /// One step of an undo history. A derived action holds what it needs to reverse itself
    /// (Undo) and to apply itself again (Redo).
    /// </summary>
    public abstract class UndoableAction
    {
        public abstract void Undo();

        public abstract void Redo();
    }
}
