/*
 * Models one ECU memory item as a blob of raw cells plus the address range it occupies, both built
 * from its definition. Load and save requests pass that blob and range to the owning VirtualECU.
 * Reads return integer cells sized by BitsPerCell, or real values when the item is floating point.
 * Long writes are clamped to the blob's decimal range, while double writes are accepted only by
 * floating-point items. A test-only write reports the outcome without touching the blob.
 * CheckForUpdate lets an update pass notify client bindings only when this blob was written at
 * that time.
 */
using System;

using EldaRix.Collections;
using EldaRix.Data;
using EldaRix.VirtualECUManagement;

namespace EldaRix.EC3.DataModel
{
	public class DataItem : BindableECUDataProvider
	{
		#region Fields

		/// <summary>
		/// Raw cell store; Bitfields built on this item read and write it directly through RawData.
		/// </summary>
		protected Blob m_data;
		protected IO.AddressRange m_address;

		#endregion Fields

		#region Proerties

		public Ec3DataItem Definition
		{
			get
			{
				return m_bindingsourcedefinition as Ec3DataItem;
			}
			protected set
			{
				m_bindingsourcedefinition = value;
			}
		}

		/// <summary>
		/// Is this data model being used as a measurement channel, 
		/// or just as individual element (e.g. clicked on by the user).
		/// </summary>
		public bool UseAsChannel { get; protected set; }

		public Blob RawData { get { return m_data; } }

		/// <summary>
		/// Is the data in the raw data present resulting from reading the ECU local memory?
		/// </summary>
		public override bool IsInitialized
		{
			get
			{
				// The blob stays Virgin until data has been read into it; ClearData sets it back.
				if (!m_data.Virgin)
				{
					return true;
				}

				return false;
			}
		}

		#endregion Properties

		#region Construction

		/// <summary>
		/// Default constructor for use within another object.
		/// Requires initialization.
		/// </summary>
		public DataItem()
			: base()
		{

		}

		/// <summary>
		/// Initializing constructor.
		/// </summary>
		/// <param name="owner"></param>
		/// <param name="definition"></param>
		/// <param name="copyindex">Which of the configured ECUs data copies are we part of</param>
		/// <param name="realtime">
		/// A flag which tells whether this instance is used as a measurement channel or just a standalone value
		/// (e.g. triggered by IsConnected event and by manual click on an element).
		/// </param>
		public DataItem(VirtualECU owner, Ec3DataItem definition, int copyindex, bool realtime)
			: base(owner, copyindex)
		{
			if (definition == null)
			{
				throw new Exception(@"ECUDataProvider derived type - Attempt to construct with no definition.");
			}

			Definition = definition;
			UseAsChannel = realtime;

			// build runs after Definition is set because it reads the blob and address range from
			// it.
			build();
		}

		#endregion Construction

		#region Methods

		protected void build()
		{
			m_data = Definition.GetBlob();
			m_address = Definition.GetAddressRange(false);
		}

		public override bool RequestToLoad()
		{
			LoadPending = true;

			// UseAsChannel tells the owner whether the item is being loaded as a measurement
			// channel.
			return Owner.RequestToLoad(m_data, m_address, UseAsChannel);
		}

		public override bool RequestToSave()
		{
			SavePending = true;

			return Owner.RequestToSave(m_data, m_address);
		}

		public bool CheckForUpdate(DateTime updatetime)
		{
			// Skip the update if this item was already updated at or after this time.
			if (LastUpdate >= updatetime)
			{
				return false;
			}

			// Only a blob whose last write matches this update time exactly counts as refreshed by
			// it.
			if (!m_data.LastWrite.Equals(updatetime))
			{
				return false;
			}

			// OnUpdate passes the update on to every client binding registered on this item.
			OnUpdate(updatetime);

			return true;
		}

		public override ECURawDataCell GetCell(int x, int y, int z)
		{
			if (x < 0 || y < 0 || z < 0 || x >= Width || y >= Height || z >= Depth)
			{
				return null;
			}

			if (m_data.Virgin)
			{
				return new ECURawDataCell();
			}

			ECURawDataCell result;

			if (!Definition.IsFloatingPoint)
			{
				result = new ECURawDataCell(m_data.GetCellData((uint)x, (uint)y, (uint)z), Definition.BitsPerCell);
			}
			else
			{
				result = new ECURawDataCell(m_data.GetValue((uint)x, (uint)y, (uint)z));
			}

			return result;
		}

		public override DataSetResult SetValue<T>(int x, int y, int z, T val, bool testonly)
		{
			if (x < 0 || y < 0 || z < 0 || x >= Width || y >= Height || z >= Depth)
			{
				return DataSetResult.OutOfRange;
			}

			// Only long and double values are handled, so bool and any other type get
			// NotSupported.
			if (typeof(T) == typeof(long))
			{
				long ival = Convert.ToInt64(val, System.Globalization.CultureInfo.CurrentCulture);

				return setlongvalue(x, y, z, ival, testonly);
			}
			else
				if (typeof(T) == typeof(double))
			{
				double ival = Convert.ToDouble(val, System.Globalization.CultureInfo.CurrentCulture);

				return setdoublevalue(x, y, z, ival, testonly);
			}

			return DataSetResult.NotSupported;
		}

		protected DataSetResult setlongvalue(int x, int y, int z, long val, bool testonly)
		{
			bool clipped = false;
			bool changed;

			bool result = false;

			// Example: if the blob's range were -128 to 127, writing 300 stores 127 and reports
			// Clipped unless the cell already held 127.
			if (val < m_data.DecimalMinimum)
			{
				val = m_data.DecimalMinimum;
				clipped = true;
			}

			if (val > m_data.DecimalMaximum)
			{
				val = m_data.DecimalMaximum;
				clipped = true;
			}

			if (!testonly)
			{
				// Floating-point items store the integer through the blob's value setter rather
				// than as raw cell data.
				if (!Definition.IsFloatingPoint)
				{
					result = m_data.SetCellData((uint)x, (uint)y, (uint)z, val, out changed);
				}
				else
				{
					result = m_data.SetValue((uint)x, (uint)y, (uint)z, val, out changed);
				}

				if (!result)
				{
					return DataSetResult.FormatError;
				}

				if (!changed)
				{
					return DataSetResult.NoChange;
				}

				if (clipped)
				{
					return DataSetResult.Clipped;
				}

				return DataSetResult.Success;
			}
			else
			{
				// Test mode compares the clamped value with the current contents, so its result
				// matches what a real write would return.
				if (!Definition.IsFloatingPoint)
				{
					if (m_data.GetCellData((uint)x, (uint)y, (uint)z) == val)
					{
						return DataSetResult.NoChange;
					}
				}
				else
				{
					if (m_data.GetValue((uint)x, (uint)y, (uint)z) == val)
					{
						return DataSetResult.NoChange;
					}
				}

				if (clipped)
				{
					return DataSetResult.Clipped;
				}

				return DataSetResult.Success;
			}
		}

		protected DataSetResult setdoublevalue(int x, int y, int z, double val, bool testonly)
		{
			bool changed;

			bool result = false;

			// An integer item rejects a double instead of converting or rounding it.
			if (!Definition.IsFloatingPoint)
			{
				return DataSetResult.NotSupported;
			}

			if (!testonly)
			{
				result = m_data.SetValue((uint)x, (uint)y, (uint)z, val, out changed);

				if (!result)
				{
					return DataSetResult.FormatError;
				}

				if (!changed)
				{
					return DataSetResult.NoChange;
				}

				return DataSetResult.Success;
			}
			else
			{
				if (m_data.GetValue((uint)x, (uint)y, (uint)z) == val)
				{
					return DataSetResult.NoChange;
				}

				return DataSetResult.Success;
			}
		}

		public override void ClearData()
		{
			// Marking the blob Virgin makes IsInitialized false and makes GetCell return default
			// cells until the item is reloaded.
			m_data.Virgin = true;
		}

		#endregion Methods
	}
}
