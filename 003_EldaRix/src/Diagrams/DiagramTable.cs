/*
 * Two user-item node types that each require, after the base post-read step, that their user item
 * is a table. They differ only in class and exception text.
 */
using System;
using System.Xml.Serialization;
using EldaRix.EC3;

namespace EldaRix.Diagrams
{
    public class DiagramTable : DiagramUserItem
    {
        public override void PostRead(DiagramNode root, DiagramNode parent, Ec3Document template)
        {
            base.PostRead(root, parent, template);
            if (!this.UserItem.IsTable) throw new Exception("DiagramTable() - Supplied user item is not a table.");
        }

        public DiagramTable(string key) : base(key) { }
    }

    /// <summary>
    /// Derives from DiagramUserItem directly, not from DiagramTable, so a DiagramIndexTable is not
    /// a DiagramTable to type checks.
    /// </summary>
    public class DiagramIndexTable : DiagramUserItem
    {
        public override void PostRead(DiagramNode root, DiagramNode parent, Ec3Document template)
        {
            base.PostRead(root, parent, template);
            if (!this.UserItem.IsTable) throw new Exception("DiagramIndexTable() - Supplied user item is not a table.");
        }

        public DiagramIndexTable(string key) : base(key) { }
    }
}
