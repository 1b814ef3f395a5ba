using System;
using System.Collections.Generic;

namespace EldaRix.Clipboard
{
    /// <summary>
    /// The actions recorded by a view model, oldest first.
    /// </summary>
    public class UndoHistory
    {
        protected LinkedList<UndoableAction> m_actions;

        public UndoHistory()
        {
            m_actions = new LinkedList<UndoableAction>();
        }

        /// <summary>
        /// Records an action that has just been applied.
        /// </summary>
        public void NewAction(UndoableAction action)
        {
            m_actions.AddLast(action);
        }

        public void Clear()
        {
            m_actions.Clear();
        }
    }
}
