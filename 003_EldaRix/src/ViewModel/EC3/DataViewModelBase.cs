using System;
using System.Collections.Generic;
using System.Linq;
using EldaRix.VirtualECUManagement;
using EldaRix.EC3.DataModel;

namespace EldaRix.ViewModel.EC3
{
    /// <summary>
    /// base for a view model to represent data being aggregated over time from the dataserver
    /// </summary>
    public class DataViewModelBase : ItemViewModel
    {
        /// <summary>
        /// a source to be interogated for data by key
        /// </summary>
        protected IVirtualECUServer m_dataserver;

        /// <summary>
        /// all the channels we have been requested to target on the datasource
        /// </summary>
        protected LinkedList<ChannelViewModel> m_channels;

        /// <summary>
        /// all the settings we ahve been requested to target on the datasource
        /// </summary>
        protected LinkedList<SettingViewModel> m_settings;

        /// <summary>
        /// all the tables we have been requested to target on the datasource
        /// </summary>
        protected LinkedList<TableViewModel> m_tables;


        /// <summary>
        /// construct this data viewmodel to collect data from the named device and ec3 key
        /// </summary>
        public DataViewModelBase(IVirtualECUServer dataserver)
        {
            // Every Add method asks this server for the device, so a missing server is rejected at
            // construction rather than at first use.
            if (dataserver == null)
            {
                throw (new Exception("BaseDataViewModel() - Must supply a data server object."));
            }
            this.m_dataserver = dataserver;
            // The three lists start empty so the Add and Remove methods can append and iterate
            // without null checks.
            this.m_channels = new LinkedList<ChannelViewModel>();
            this.m_settings = new LinkedList<SettingViewModel>();
            this.m_tables = new LinkedList<TableViewModel>();
        }


        /// <summary>
        /// add a new channel to get, return the view for it on success or null on error
        /// </summary>
        public ChannelViewModel AddChannel(string sourcekey, VirtualECUType sourcetype, string channelkey)
        {
            // not safe yet
            if (m_dataserver == null)
            {
                return null;
            }

            // get the device
            VirtualECU device = m_dataserver.GetVirtualECU(sourcekey, sourcetype);
            // An unknown source key or type yields no device; the caller gets null and nothing is
            // added to any list.
            if (device == null)
            {
                return null;
            }

            // add the channel
            UserItemModel channel = device.AddChannelModel(channelkey);
            // Only a channel the device actually accepted gets a view, so m_channels never holds a
            // view over a null model.
            if (channel == null)
            {
                return null;
            }

            // make a view for it
            ChannelViewModel channelview = new ChannelViewModel(channel);
            // Appended in request order; the list is what RemoveAllChannels later detaches.
            m_channels.AddLast(channelview);

            // register the interest in this view changeing
            this.AttachChild(channelview);

            // Callers must handle null as the failure result from any of the earlier checks.
            return channelview;
        }

        /// <summary>
        /// add a new setting to get, return the view for it on success or null on errors
        /// </summary>
        public SettingViewModel AddSetting(string sourcekey, VirtualECUType sourcetype, string settingkey, bool newcopy)
        {
            // not safe yet
            if (m_dataserver == null)
            {
                return null;
            }

            // get the device
            VirtualECU device = m_dataserver.GetVirtualECU(sourcekey, sourcetype);
            if (device == null)
            {
                return null;
            }

            // add the setting
            UserItemModel setting = device.AddSettingOrTable(settingkey, newcopy);
            if (setting == null)
            {
                return null;
            }

            // make a view for it
            SettingViewModel settingview = new SettingViewModel(setting);
            // Kept separately from channels so RemoveAllChannels leaves settings attached.
            m_settings.AddLast(settingview);

            // register the interest in this view changeing
            this.AttachChild(settingview);

            return settingview;
        }

        /// <summary>
        /// add a new table to get, return the view for it on success or null on errors
        /// </summary>
        public TableViewModel AddTable(string sourcekey, VirtualECUType sourcetype, string tablekey, bool newcopy)
        {
            // not safe yet
            if (m_dataserver == null)
            {
                return null;
            }

            // get the device
            VirtualECU device = m_dataserver.GetVirtualECU(sourcekey, sourcetype);
            if (device == null)
            {
                return null;
            }

            // add the setting
            UserItemModel setting = device.AddSettingOrTable(tablekey, newcopy);
            if (setting == null)
            {
                return null;
            }

            // make a view for it
            TableViewModel tableview = new TableViewModel(setting);
            m_tables.AddLast(tableview);

            // register the interest in this view changeing
            this.AttachChild(tableview);

            return tableview;
        }

        /// <summary>
        /// Detaches every channel view before clearing the list, so no channel stays attached as a
        /// child after the list is emptied; settings and tables are untouched.
        /// </summary>
        public void RemoveAllChannels()
        {
            foreach (ChannelViewModel cv in m_channels)
            {
                RemoveChild(cv);
            }
            // Cleared after the loop, since clearing during enumeration would invalidate the
            // enumerator.
            m_channels.Clear();
        }
    }


}
