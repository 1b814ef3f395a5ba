/*
 * User-item node that, once read, requires its user item to be a setting.
 */
using System;
using System.Xml.Serialization;
using EldaRix.EC3;

namespace EldaRix.Diagrams
{
    public class DiagramSetting : DiagramUserItem
    {
        public override void PostRead(DiagramNode root, DiagramNode parent, Ec3Document template)
        {
            base.PostRead(root, parent, template);
            // The check runs only after the base PostRead call, and a non-setting item throws a
            // plain Exception.
            if (!this.UserItem.IsSetting) throw new Exception("DiagramSetting() - Supplied user item is not a setting.");
        }

        public DiagramSetting(string key) : base(key) { }
    }
}
