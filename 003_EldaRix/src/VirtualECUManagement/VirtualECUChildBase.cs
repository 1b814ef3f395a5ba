/*
 * Virtual ECU placed under another one; the base constructor requires a non-null template, while
 * Root and Parent are stored as given.
 */
using EldaRix.EC3;

namespace EldaRix.VirtualECUManagement
{
    public abstract class VirtualECUChildBase : VirtualECU
    {
        public VirtualECU Root { get; protected set; }
        public VirtualECU Parent { get; protected set; }

        public VirtualECUChildBase(Ec3Document template, VirtualECU root, VirtualECU parent)
            : base(template)
        {
            Root = root;
            Parent = parent;
        }
    }
}
