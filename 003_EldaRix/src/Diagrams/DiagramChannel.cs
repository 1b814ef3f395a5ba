/*
 * User-item node that, once read, requires its user item to be a channel.
 */
using System;
using System.Xml.Serialization;
using EldaRix.EC3;

namespace EldaRix.Diagrams
{
    public class DiagramChannel : DiagramUserItem
    {
        public override void PostRead(DiagramNode root, DiagramNode parent, Ec3Document template)
        {
            base.PostRead(root, parent, template);
            // The check runs only after the base PostRead call, and any non-channel item throws a
            // plain Exception.
            if (!this.UserItem.IsChannel) throw new Exception("DiagramChannel() - Supplied user item is not a channel.");  
        }

        public DiagramChannel(string key) : base(key) { }
    }
}
