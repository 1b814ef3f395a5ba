/*
 * Checks the EC3 view models against small documents built in code. Ec3DocumentViewModel turns the
 * UserItemTree folders and item nodes into view-model children, and an IItemViewModelFilter can
 * hide nodes. ItemViewModel tracks property edits up to the root. Two more facts check address
 * lookup and table cells on the document model itself.
 */
using System;
using System.Linq;
using EldaRix.EC3;
using EldaRix.EC3.DataModel;
using EldaRix.IO;
using EldaRix.ViewModel;
using EldaRix.ViewModel.EC3;
using EldaRix.VirtualECUManagement;
using Xunit;

namespace EldaRix.Tests.Core
{
    public class Ec3ViewModelTests
    {
        /// <summary>
        /// Hides only the node titled "Injector trim", the title given to TRIM in the document
        /// below, and enables every other node.
        /// </summary>
        class HideByTitle : IItemViewModelFilter
        {
            public string IdentityKey { get { return "test"; } }

            public ItemViewModel.FilterAction Filter(ItemViewModel node)
            {
                return node.Title.Value == "Injector trim" ? ItemViewModel.FilterAction.Hide : ItemViewModel.FilterAction.Enable;
            }
        }

        /// <summary>
        /// Builds a RAM space with channels RPM (2 bytes at 0x100) and TRIM (1 byte at 0x102), plus
        /// a Rev limit setting LIMIT over a 16-bit item at 0x104. It then lists the three keys
        /// under one Engine folder, which GetFolder creates because its last argument is true. The
        /// list order fixes the child order checked later.
        /// </summary>
        static Ec3Document document()
        {
            Ec3Document doc = new Ec3Document();
            Assert.True(doc.DataStructure.CreateRAMSpace());
            Ec3AddressSpace ram = doc.DataStructure.GetAddressSpace(DataClass.RAM, 0, false);
            Assert.NotNull(doc.UserInterface.CreateDataChannel("RPM_D", "RPM", ram, 0x100, 2, false, "Engine speed", "RPM"));
            Assert.NotNull(doc.UserInterface.CreateDataChannel("TRIM_D", "TRIM", ram, 0x102, 1, true, "Injector trim", null));
            Ec3DataItem limit = ram.CreateDataItem("LIMIT_D", 0x104, Ec3DataItemDataType.Unsign_16, Ec3DataItemAccessType.Static, false);
            Assert.NotNull(doc.UserInterface.CreateUserItem("LIMIT", Ec3UserItemType.Setting, "Rev limit", limit));

            Ec3TreeNode engine = doc.UserInterface.UserItemTree.GetFolder("Engine", '|', true);
            foreach (string key in new[] { "RPM", "TRIM", "LIMIT" })
                engine.Nodes.AddLast(new Ec3TreeNode(doc, Ec3TreeNodeItemType.Item, key));
            return doc;
        }

        [Fact]
        public void DocumentViewModelListsTheUserItemsOfItsTree()
        {
            // The first and third constructor arguments are null here; the third is the filter
            // that the second half of the test supplies.
            Ec3DocumentViewModel vm = new Ec3DocumentViewModel(null, document(), null);

            ViewModelBase engine = vm.UserInterface.Tree.Children.Single();
            Assert.IsType<Ec3FolderTreeNodeViewModel>(engine);
            Assert.Equal("Engine", ((ItemViewModel)engine).Title.Value);
            Ec3UserItemTreeNodeViewModel[] items = engine.Children.Cast<Ec3UserItemTreeNodeViewModel>().ToArray();
            Assert.Equal(new[] { "RPM", "TRIM", "LIMIT" }, items.Select(i => i.UserItem.Key).ToArray());
            // The view-model type follows the item: the RPM channel becomes a numeric channel node
            // and the LIMIT setting a numeric setting node.
            Assert.IsType<Ec3NumericChannelTreeNodeViewModel>(items[0]);
            Assert.IsType<Ec3NumericSettingTreeNodeViewModel>(items[2]);
            Assert.Equal("Rev limit", items[2].Title.Value);

            // A node the filter hides is left out of the tree.
            vm = new Ec3DocumentViewModel(null, document(), new HideByTitle());
            Assert.Equal(new[] { "RPM", "LIMIT" },
                vm.UserInterface.Tree.Children.Single().Children.Cast<Ec3UserItemTreeNodeViewModel>().Select(i => i.UserItem.Key).ToArray());
        }

        [Fact]
        public void ReInitializedPropertyLeavesTheTreeUnmodified()
        {
            ItemViewModel root = new ItemViewModel();
            ItemViewModel item = root.AddChild("Idle speed");

            // Naming the child edits its title and marks the tree; a new baseline clears the marks.
            Assert.True(root.IsAnyDescendantPropertyModified);
            item.Title.ReInitialize("Idle speed");
            Assert.False(item.IsAnyDescendantPropertyModified);
            Assert.False(root.IsAnyDescendantPropertyModified);

            // A new baseline on an unedited property leaves the tree unmarked.
            item.Title.ReInitialize("Hot idle speed");
            Assert.False(item.Title.IsModified);
            Assert.False(item.IsAnyDescendantPropertyModified);
            Assert.False(root.IsAnyDescendantPropertyModified);
        }

        [Fact]
        public void UserItemsAtAnAddressAreNarrowedToTheRequestedSize()
        {
            Ec3Document doc = new Ec3Document();
            Assert.True(doc.DataStructure.CreateRAMSpace());
            Ec3AddressSpace ram = doc.DataStructure.GetAddressSpace(DataClass.RAM, 0, false);
            Assert.NotNull(doc.UserInterface.CreateDataChannel("WORD_D", "WORD", ram, 0x100, 2, false, "Word", null));
            // WORD covers 0x100 and 0x101, while BYTE covers only 0x100, so both items start at
            // the same address.
            Assert.NotNull(doc.UserInterface.CreateDataChannel("BYTE_D", "BYTE", ram, 0x100, 1, false, "Byte", null));

            // Asking for 2 bytes at 0x100 in RAM segment 0 returns only WORD; the one-byte item at
            // the same address is left out.
            Assert.Equal(new[] { "WORD" }, doc.UserInterface.GetAllRealUserItemsAtAddress(DataClass.RAM, 0, 0x100, 2).Select(i => i.Key).ToArray());
        }

        [Fact]
        public void ADataItemReachesEveryLayerOfItsTable()
        {
            Ec3Document doc = new Ec3Document();
            Assert.True(doc.DataStructure.CreateRAMSpace());
            Ec3AddressSpace ram = doc.DataStructure.GetAddressSpace(DataClass.RAM, 0, false);
            // The arguments 4, 1 and 3 after the access type give the table its shape, and the
            // cell read below uses index 2 in the third position.
            Ec3DataItem table = ram.CreateDataItem("TABLE_D", 0x200, Ec3DataItemDataType.Unsign_8, Ec3DataItemAccessType.Static, 4, 1, 3, false);
            // VirtualECUDevice.AddDataItem builds the runtime DataItem for the table. GetCell(0,
            // 0, 2) must then reach the last of the three layers.
            DataItem item = new VirtualECUDevice(doc).AddDataItem(table, 0, false);

            Assert.NotNull(item.GetCell(0, 0, 2));
        }
    }
}
