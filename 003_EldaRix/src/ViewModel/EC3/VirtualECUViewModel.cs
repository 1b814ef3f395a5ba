using System;
using System.Linq;
using EldaRix.VirtualECUManagement;

namespace EldaRix.ViewModel.EC3
{
    /// <summary>
    /// Base VM for virtual ECUs combining hardware drivers and ec3 data sources.  In the view model
    /// a given VM object can adopt a number of ec3 users or sources.
    /// </summary>
    public abstract class VirtualECUViewModel : Ec3BaseViewModel
    {
        /// <summary>
        /// The wrapped device or logged file; the constructor never leaves it null, and make()
        /// reads it before any derived constructor body runs.
        /// </summary>
        public VirtualECU Model { get; protected set; }

        /// <summary>
        /// construct a virtual ECU wrapping a specific model pair of device and ec3ocument (if any) from DBase
        /// </summary>
        public VirtualECUViewModel(VirtualECU model, Ec3BaseViewModel parent, IItemViewModelFilter filter)
            : base(parent, filter)
        {
            // Checked before make() because make() dereferences Model; a null model would
            // otherwise fail later with a less useful error.
            if (model == null)
            {
                throw (new Exception("VirtualECUViewModel() - Cannot create with null model."));
            }
            this.Model = model;

            // Called from the base constructor, so overrides of make() run before a derived
            // class's own constructor body and must not rely on fields it sets.
            make();
        }

        /// <summary>
        /// Visitor method to client construct
        /// </summary>
        protected override void make()
        {
            // no template, nothing to parse
            if (Model.HasTemplate == false)
            {
                // Without a template there is nothing to build, so the view model stays without
                // children.
                return;
            }

        }
    }

    /// <summary>
    /// view model for a physical virtual device
    /// </summary>
    public class VirtualECUDeviceViewModel : VirtualECUViewModel
    {
        /// <summary>
        /// construct the view model from a phsyical device model
        /// </summary>
        public VirtualECUDeviceViewModel(VirtualECUDevice model, Ec3BaseViewModel parent, IItemViewModelFilter filter)
            : base(model, parent, filter)
        {
        }
    }

    /// <summary>
    /// view model for virtual logging file device
    /// </summary>
    public class VirtualECUDataFileViewModel : VirtualECUViewModel
    {
        /// <summary>
        /// construct the view model from a logging file model
        /// </summary>
        public VirtualECUDataFileViewModel(VirtualECUFileBase model, Ec3BaseViewModel parent, IItemViewModelFilter filter)
            : base(model, parent, filter)
        {
        }
    }

}
