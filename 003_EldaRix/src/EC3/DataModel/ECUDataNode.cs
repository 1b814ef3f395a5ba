/*
 * Abstract base that tracks the load, save and update state of a data item owned by a VirtualECU.
 * It can only be built with an owner. RequestToLoad and RequestToSave raise pending flags, and
 * OnUpdate clears them, raises UpdatePending and advances LastUpdate.
 */
using System;

using EldaRix.Data;
using EldaRix.VirtualECUManagement;

namespace EldaRix.EC3.DataModel
{
    public abstract class ECUDataNode : IECUDataNode
    {
        public DateTime LastUpdate { get; protected set; }

        public VirtualECU Owner { get; protected set; }

        public int CopyIndex { get; protected set; }

        public bool LoadPending { get; protected set; }

        public bool SavePending { get; protected set; }

        public bool UpdatePending { get; protected set; }

        /// <summary>
        /// Always throws, so derived types cannot be created through deserialization or any other
        /// parameterless construction.
        /// </summary>
        protected ECUDataNode()
        {
            throw new Exception("ECUDataNode() - Do not deserialize types derived from ECUDataNode or call a creative Get() on KeyedList or otherwise use any call to the parameterless constructor.");
        }

        public ECUDataNode(VirtualECU owner, int copyindex)
        {
            if (owner == null)
                throw new Exception("ECUDataProvider() - Must provide an owner.");
            LastUpdate = DateTime.MinValue;
            Owner = owner;
            CopyIndex = copyindex;
            LoadPending = SavePending = false;
            UpdatePending = false;
        }

        /// <summary>
        /// The base version only marks the load as pending and reports false.
        /// </summary>
        public virtual bool RequestToLoad()
        {
            LoadPending = true;
            return false;
        }

        public virtual bool RequestToSave()
        {
            SavePending = true;
            return false;
        }

        public virtual void OnUpdate(DateTime updatetime)
        {
            // LastUpdate only moves forward. An older time still clears the pending flags but
            // leaves LastUpdate unchanged.
            if (updatetime > LastUpdate)
                LastUpdate = updatetime;
            LoadPending = SavePending = false;
            UpdatePending = true;
        }

    }
}
