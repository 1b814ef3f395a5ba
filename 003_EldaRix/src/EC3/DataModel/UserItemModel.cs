using System;
using System.Collections.Generic;

using EldaRix.VirtualECUManagement;

namespace EldaRix.EC3.DataModel
{
	/// <summary>
	/// This is the key element in the virtual item. It calls on
	/// the model to evaluate the conditions for which base item source
	/// to return, and how to calculate the output value
	/// </summary>
	public class UserItemModel : BindableECUDataProvider
	{
		#region Fields

		protected ECUDataBinding m_defaultsource;
		protected ECUDataBinding m_currentsource;

		protected Ec3Identity m_defaultidentity;
		protected Ec3Identity m_currentidentity;

		protected UserItemRealAxis m_currentoutputaxis;
		protected UserItemRealAxis m_defaultoutputaxis;

		protected UserItemTableAxis m_currentfirstinputaxis;
		protected UserItemTableAxis m_defaultfirstinputaxis;

		protected UserItemTableAxis m_currentsecondinputaxis;
		protected UserItemTableAxis m_defaultsecondinputaxis;

		protected UserItemTableAxis m_currentthirdinputaxis;
		protected UserItemTableAxis m_defaultthirdinputaxis;

		protected ECUDataBinding m_safedatasource;

		protected LinkedList<UserItemCondition> m_conditions;
		protected UserItemCondition m_activecondition;

		#endregion Fields

		#region Properties

		public Ec3UserItem Definition
		{
			get
			{
				return m_bindingsourcedefinition as Ec3UserItem;
			}
			protected set
			{
				m_bindingsourcedefinition = value;
			}
		}

		/// <summary>
		/// Is the data in the raw data present resulting from reading the ECU local memory?
		/// </summary>
		public override bool IsInitialized
		{
			get
			{
				// Follows whichever source the active condition selected, not always the default
				// source.
				return m_currentsource.IsInitialized;
			}
		}

		public Ec3Identity BaseIdentity
		{
			get
			{
				return m_defaultidentity;
			}
		}

		public Ec3Identity Identity
		{
			get
			{
				return m_currentidentity;
			}
		}

		/// <summary>
		/// Is the data model being observed for displaying data, 
		/// or just as for retaining the item's dependencies.
		/// </summary>
		public IECUDataNode View { get; set; }

		public bool IsConditionActive { get; protected set; }

		public bool IsNumericOutput
		{
			get
			{
				if (m_currentoutputaxis == null)
				{
					return false;
				}

				// A state map makes the output enumerated rather than numeric.
				if (!m_currentoutputaxis.Definition.IsStateMapDefined)
				{
					return true;
				}

				return false;
			}
		}

		public ECUDataFormatter DefaultOutputFormatter
		{
			get
			{
				return m_currentoutputaxis != null ? m_currentoutputaxis.DefaultFormatter : null;
			}
		}
		#endregion Properties

		#region Construction

		/// <summary>
		/// Default constructor for use within another object.
		/// Requires initialization.
		/// </summary>
		public UserItemModel()
			: base()
		{

		}

		/// <summary>
		/// Initializing constructor.
		/// </summary>
		/// <param name="owner">The ECU object that owns the collection of data model root objects</param>
		/// <param name="definition"></param>
		/// <param name="copyindex">Which of the configured ECUs data copies are we part of</param>
		public UserItemModel(VirtualECU owner, Ec3UserItem definition, int copyindex)
			: base(owner, copyindex)
		{
			if (definition == null)
			{
				throw new Exception(@"ECUDataProvider derived type - Attempt to construct with no definition.");
			}

			Definition = definition;

			IsConditionActive = false;
			m_conditions = new LinkedList<UserItemCondition>();

			build();
		}

		/// <summary>
		/// Build in the various components.
		/// Need to know the owner's full structure before initializing these.
		/// </summary>
		public void build()
		{
			// The model is the Parent of its own source binding, so source updates flow back into
			// this model.
			m_currentsource = m_defaultsource = new ECUDataBinding(Owner, this, Definition.Source, CopyIndex);

			m_currentidentity = m_defaultidentity = Definition.Identity;

			if (Definition.OutputAxis != null)
			{
				m_currentoutputaxis = m_defaultoutputaxis = new UserItemRealAxis(Owner, CopyIndex, this, Definition.OutputAxis);
			}

			if (Definition.FirstInputAxis != null)
			{
				m_currentfirstinputaxis = m_defaultfirstinputaxis = new UserItemTableAxis(Owner, CopyIndex, this, Definition.FirstInputAxis);
			}

			if (Definition.SecondInputAxis != null)
			{
				m_currentsecondinputaxis = m_defaultsecondinputaxis = new UserItemTableAxis(Owner, CopyIndex, this, Definition.SecondInputAxis);
			}

			if (Definition.ThirdInputAxis != null)
			{
				m_currentthirdinputaxis = m_defaultthirdinputaxis = new UserItemTableAxis(Owner, CopyIndex, this, Definition.ThirdInputAxis);
			}

			if (Definition.SafeDataDefaultSource != null)
			{
				m_safedatasource = new ECUDataBinding(Owner, this, Definition.SafeDataDefaultSource, CopyIndex);
			}

			// Conditions keep their definition order, and the first one triggered wins.
			for (LinkedListNode<Ec3UserItemCondition> itm = Definition.Conditions.First; itm != null; itm = itm.Next)
			{
				UserItemCondition cond = new UserItemCondition(Owner, CopyIndex, this, itm.Value);

				m_conditions.AddLast(cond);
			}
		}

		public override bool RequestToLoad()
		{
			bool result = false;

			LoadPending = true;

			// True if any part queued a load. Every part is still asked; the |= does not stop
			// early.
			result |= m_defaultsource.RequestToLoad();

			if (m_safedatasource != null)
			{
				result |= m_safedatasource.RequestToLoad();
			}

			if (m_defaultoutputaxis != null)
			{
				result |= m_defaultoutputaxis.RequestToLoad();
			}

			if (m_defaultfirstinputaxis != null)
			{
				result |= m_defaultfirstinputaxis.RequestToLoad();
			}

			if (m_defaultsecondinputaxis != null)
			{
				result |= m_defaultsecondinputaxis.RequestToLoad();
			}

			if (m_defaultthirdinputaxis != null)
			{
				result |= m_defaultthirdinputaxis.RequestToLoad();
			}

			for (LinkedListNode<UserItemCondition> itm = m_conditions.First; itm != null; itm = itm.Next)
			{
				result |= itm.Value.RequestToLoad();
			}

			return result;
		}

		public override bool RequestToSave()
		{
			bool result = false;

			SavePending = true;

			// Saves cover the source, the safe-data source and the conditions; axes are only
			// loaded.
			result |= m_defaultsource.RequestToSave();

			if (m_safedatasource != null)
			{
				result |= m_safedatasource.RequestToSave();
			}

			for (LinkedListNode<UserItemCondition> itm = m_conditions.First; itm != null; itm = itm.Next)
			{
				result |= itm.Value.RequestToSave();
			}

			return result;
		}

		/// <summary>
		/// After loading from the ECU, the conditions are re-evaluated
		/// to trigger changes.
		/// </summary>
		protected void updateconditionalstate()
		{
			LinkedListNode<UserItemCondition> itm;
			UserItemCondition condition = null;

			// Earlier conditions take priority over later ones.
			for (itm = m_conditions.First; itm != null; itm = itm.Next)
			{
				if (itm.Value.IsTriggered)
				{
					condition = itm.Value;

					break;
				}
			}

			IsConditionActive = condition != null ? true : false;

			// The current fields are swapped only when the active condition changes; otherwise
			// they stay as they are.
			if (condition != m_activecondition)
			{
				m_activecondition = condition;

				if (m_activecondition == null)
				{
					// With no condition triggered, every current field goes back to its default.
					m_currentsource = m_defaultsource;
					m_currentidentity = m_defaultidentity;
					m_currentoutputaxis = m_defaultoutputaxis;
					m_currentfirstinputaxis = m_defaultfirstinputaxis;
					m_currentsecondinputaxis = m_defaultsecondinputaxis;
					m_currentthirdinputaxis = m_defaultthirdinputaxis;
				}
				else
				{
					// An alternate left unset by the new condition keeps the current value, which
					// may come from a previously active condition rather than the default.
					if (m_activecondition.AlternateSource != null)
					{
						m_currentsource = m_activecondition.AlternateSource;
					}

					if (m_activecondition.AlternateIdentity != null)
					{
						m_currentidentity = m_activecondition.AlternateIdentity;
					}

					if (m_activecondition.AlternateOutputAxis != null)
					{
						m_currentoutputaxis = m_activecondition.AlternateOutputAxis;
					}

					if (m_activecondition.AlternateFirstInputAxis != null)
					{
						m_currentfirstinputaxis = m_activecondition.AlternateFirstInputAxis;
					}

					if (m_activecondition.AlternateSecondInputAxis != null)
					{
						m_currentsecondinputaxis = m_activecondition.AlternateSecondInputAxis;
					}

					if (m_activecondition.AlternateThirdInputAxis != null)
					{
						m_currentthirdinputaxis = m_activecondition.AlternateThirdInputAxis;
					}
				}
			}
		}

		/// <summary>
		/// NB safe value has *not* been allowed for.
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="z"></param>
		/// <returns>Value formatted as per output axis specifiation</returns>
		public override ECURawDataCell GetCell(int x, int y, int z)
		{
			if (x < 0 || y < 0 || z < 0 || x >= Width || y >= Height || z >= Depth)
			{
				return null;
			}

			// Reads from the currently selected source; safe-data values are not used here.
			ECURawDataCell result = m_currentsource.GetCell(x, y, z);

			// Definitions without an output axis leave m_currentoutputaxis null; the source cell is returned as is.
			if (m_currentoutputaxis == null)
			{
				return result;
			}

			return m_currentoutputaxis.PreFormatCell(result);
		}

		/// <summary>
		/// NB safe value has not allowed for.
		/// Uses the source's formatted cell value calls and so
		/// enables formulas to be built over user items and also has
		/// access to their state maps and output axes
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="z"></param>
		/// <param name="formatter"></param>
		/// <returns>Value formatted as per output axis specifiation</returns>
		public ECUDataCell GetFormattedCell(int x, int y, int z, ECUDataFormatter formatter)
		{
			if (x < 0 || y < 0 || z < 0 || x >= Width || y >= Height || z >= Depth)
			{
				return null;
			}

			if (m_currentoutputaxis == null)
			{
				return null;
			}

			ECURawDataCell rawcell = m_currentsource.GetCell(x, y, z);
			ECUDataCell result = m_currentoutputaxis.FormatCell(rawcell, formatter);

			return result;
		}

		public ECUDataCell GetFormattedCell(int x, int y, ECUDataFormatter formatter)
		{
			return GetFormattedCell(x, y, 0, formatter);
		}

		public ECUDataCell GetFormattedCell(int x, ECUDataFormatter formatter)
		{
			return GetFormattedCell(x, 0, 0, formatter);
		}

		public ECUDataCell GetFormattedCell(ECUDataFormatter formatter)
		{
			return GetFormattedCell(0, 0, 0, formatter);
		}

		public override void ClearData()
		{
			// Clears only the currently selected source; default or alternate sources not in use
			// keep their data.
			m_currentsource.ClearData();
		}

		public ECUDataCellScale GetOutputScale(ECUDataFormatter formatter)
		{
			// Returns null when no output axis is defined, so callers must handle a missing scale.
			if (m_currentoutputaxis == null)
			{
				return null;
			}

			return m_currentoutputaxis.GetCurrentScaling(formatter);
		}

		#endregion Methods
	}
}
