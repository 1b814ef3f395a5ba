using System;
using System.Collections.Generic;

using EldaRix.Collections;
using EldaRix.VirtualECUManagement;

namespace EldaRix.EC3.DataModel
{
	/// <summary>
	/// The super-class of all objects that provide and receive data.
	/// </summary>
	public abstract class ECUDataProvider : ECUDataNode, IStringKeyedObject
	{
		#region Fields

		protected IEc3BindingSource m_bindingsourcedefinition;

		#endregion Fields

		#region Delegates/Events

		private IStringKeyedObjectKeyChangeHandler KeyChangedImpl;

		public event IStringKeyedObjectKeyChangeHandler KeyChanged
		{
			add
			{
				IStringKeyedObjectKeyChangeHandler keyChanged;
				IStringKeyedObjectKeyChangeHandler comparand;

				keyChanged = KeyChangedImpl;
				do
				{
					comparand = keyChanged;
					IStringKeyedObjectKeyChangeHandler newval = (IStringKeyedObjectKeyChangeHandler)Delegate.Combine(comparand, value);
					// Lock-free subscribe: if another thread changed the list between the read and
					// the swap, CompareExchange returns that newer value and the loop retries, so
					// no handler is lost.
					keyChanged = System.Threading.Interlocked.CompareExchange(ref KeyChangedImpl, newval, comparand);
				}
				while (keyChanged != comparand);
			}

			remove
			{
				IStringKeyedObjectKeyChangeHandler keyChanged;
				IStringKeyedObjectKeyChangeHandler comparand;

				keyChanged = KeyChangedImpl;
				do
				{
					comparand = keyChanged;
					IStringKeyedObjectKeyChangeHandler newval = (IStringKeyedObjectKeyChangeHandler)Delegate.Remove(comparand, value);
					// Same retry loop as add; removing a handler that was never added leaves the
					// list unchanged and the loop ends after one pass.
					keyChanged = System.Threading.Interlocked.CompareExchange(ref KeyChangedImpl, newval, comparand);
				}
				while (keyChanged != comparand);
			}
		}

		/// <summary>
		/// Raised with the key held before the change; the handler reads the new key from the
		/// sender.
		/// </summary>
		protected void NotifyKeyChanged(string oldkey)
		{
			// A null check guards the case with no subscribers. The field is read twice here,
			// unlike the add and remove accessors.
			if (KeyChangedImpl != null)
			{
				KeyChangedImpl(oldkey);
			}
		}

		#endregion Delegates/Events

		#region Properties

		/// <summary>
		/// Is the data in the raw data present resulting from reading the ECU local memory?
		/// </summary>
		public abstract bool IsInitialized { get; }

		public string Key
		{
			get
			{
				// A provider with no definition has no key, so it returns null rather than
				// throwing.
				if (m_bindingsourcedefinition != null)
				{
					return m_bindingsourcedefinition.Key;
				}

				return null;
			}
		}

		/// <summary>
		/// Requires an owner; providers built with the parameterless constructor have none until
		/// they are initialized.
		/// </summary>
		public bool IsConnected { get { return Owner.IsConnected; } }

		/// <summary>
		/// Horizontal extent of the data model, measured in number of entries
		/// </summary>
		public virtual int Width { get { return m_bindingsourcedefinition.Width; } }

		/// <summary>
		/// Vertical extent of the data model, measured in number of entries
		/// </summary>
		public virtual int Height { get { return m_bindingsourcedefinition.Height; } }

		/// <summary>
		/// Extent of the data model in a third dimenstion, measured in number of entries
		/// </summary>
		public virtual int Depth { get { return m_bindingsourcedefinition.Depth; } }

		#endregion Properties

		#region Construction

		/// <summary>
		/// Protected constructor enforcing this class as abstract.
		/// </summary>
		protected ECUDataProvider() : base()
		{

		}

		/// <summary>
		/// Protected constructor enforcing this class as abstract
		/// with data sufficient to construct the instance.
		/// </summary>
		/// <param name="owner">The ECU object that owns the collection of data model root objects</param>
		/// <param name="copyindex">Which of the configured ECUs data copies are we part of</param>
		public ECUDataProvider(VirtualECU owner, int copyindex)
			: base(owner, copyindex)
		{

		}

		#endregion Construction

		#region Get/Set values

		public abstract void ClearData();

		/// <summary>
		/// Return the ECURawDataCell at specified co-ordinate.
		/// This method must be overridden by derived classes.
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="z"></param>
		/// <returns></returns>
		public virtual ECURawDataCell GetCell(int x, int y, int z)
		{
			// The base returns null for every coordinate, so providers that do not override
			// GetCell look out of range to every caller.
			return null;
		}

		public ECURawDataCell GetCell(int x, int y)
		{
			// Each shorter overload pins the missing axes to 0, so a 1D item is read as (x, 0, 0).
			return GetCell(x, y, 0);
		}

		public ECURawDataCell GetCell(int x)
		{
			return GetCell(x, 0, 0);
		}

		public ECURawDataCell GetCell()
		{
			return GetCell(0, 0, 0);
		}

		/// <summary>
		/// An overloaded "square bracket" accessor that translates to GetCell.
		/// Refer GetCell.
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="z"></param>
		/// <returns></returns>
		public ECURawDataCell this[int x, int y, int z]
		{
			get { return GetCell(x, y, z); }
		}

		/// <summary>
		/// An overloaded "square bracket" accessor that translates to GetCell.
		/// Refer GetCell.
		/// </summary>
		/// <param name="x"></param>
		/// <returns></returns>
		public ECURawDataCell this[int x, int y]
		{
			get { return GetCell(x, y, 0); }
		}

		/// <summary>
		/// An overloaded "square bracket" accessor that translates to GetCell.
		/// Refer GetCell.
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="z"></param>
		/// <returns></returns>
		public ECURawDataCell this[int x]
		{
			get { return GetCell(x, 0, 0); }
		}

		/// <summary>
		/// The single-value accessor for scalar items, the same as GetCell(0, 0, 0).
		/// </summary>
		public ECURawDataCell Cell { get { return GetCell(0, 0, 0); } }

		/// <summary>
		/// Set a raw data value into the container as specified by generic type.
		/// This method must be overridden by derived classes.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="z"></param>
		/// <param name="val"></param>
		/// <param name="testonly"></param>
		/// <returns></returns>
		public virtual DataSetResult SetValue<T>(int x, int y, int z, T val, bool testonly)
		{
			// Providers that do not override SetValue reject every write, and SetMatrix passes
			// this result straight through.
			return DataSetResult.NotSupported;
		}

		public DataSetResult SetValue<T>(int x, int y, T val, bool testonly)
		{
			return SetValue(x, y, 0, val, testonly);
		}

		public DataSetResult SetValue<T>(int x, T val, bool testonly)
		{
			return SetValue(x, 0, 0, val, testonly);
		}

		public DataSetResult SetValue<T>(T val, bool testonly)
		{
			return SetValue(0, 0, 0, val, testonly);
		}

		/// <summary>
		/// Generic method to fetch matrix using zero-base indexes
		/// either, using x and y axis for plane 
		/// either, using y and z axis for plane, when isxyplane is false
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="z"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <param name="isxyplane"></param>
		/// <returns></returns>
		public Matrix<T> GetMatrix<T>(int x, int y, int z, int width, int height, bool isxyplane)
			where T : IConvertible
		{
			// An empty or negative request gives null instead of an empty matrix, so callers must
			// check for null.
			if (width < 1 || height < 1 || x < 0 || y < 0 || z < 0)
			{
				return null;
			}

			Matrix<T> result = new Matrix<T>(width, height);
			// At most one of these casts succeeds, and only when Matrix<T> is the matching
			// concrete type; the type checks below decide which one is used.
			LongMatrix ilongresult = (object)result as LongMatrix;
			DoubleMatrix idoubleresult = (object)result as DoubleMatrix;
			BoolMatrix iboolresult = (object)result as BoolMatrix;

			int sxstart, systart, sxextent;
			// In the XY plane, x runs across the matrix and z is fixed. Otherwise z runs across
			// and x is fixed. In both cases y runs down the rows.
			if (isxyplane)
			{
				sxstart = x;
				systart = y;
				sxextent = sxstart + width - 1;
			}
			else
			{
				sxstart = z;
				systart = y;
				sxextent = sxstart + width - 1;
			}

			for (int sy = y + height - 1, dy = systart; dy <= sy; dy++)
			{
				for (int sx = sxstart; sx <= sxextent; sx++)
				{
					ECURawDataCell cell = GetCell(isxyplane ? sx : x, dy, isxyplane ? z : sx);

					// A single unreadable cell, for example one past the provider's extent,
					// discards the whole matrix.
					if (cell == null)
					{
						return null;
					}

					if (typeof(T) == typeof(long))
					{
						// No conversion is done: a cell whose format does not match T fails the
						// whole read.
						if (cell.Format != ECURawDataCell.DataFormat.Integer)
						{
							return null;
						}

						ilongresult[sx - sxstart, dy - systart] = cell.Integer;
					}
					else if (typeof(T) == typeof(double))
					{
						if (cell.Format != ECURawDataCell.DataFormat.Real)
						{
							return null;
						}

						idoubleresult[sx - sxstart, dy - systart] = cell.Real;
					}
					else if (typeof(T) == typeof(bool))
					{
						if (cell.Format != ECURawDataCell.DataFormat.Boolean)
						{
							return null;
						}

						iboolresult[sx - sxstart, dy - systart] = cell.Boolean;
					}
					else
					{
						// Only long, double and bool are supported; any other T gives null.
						return null;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Write entire matrix to starting indices with matrix.
		/// Refer DataSetResult return value for failure modes.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="z"></param>
		/// <param name="matrix"></param>
		/// <param name="isxyplane"></param>
		/// <param name="testonly"></param>
		/// <returns></returns>
		public DataSetResult SetMatrix<T>(int x, int y, int z, Matrix<T> matrix, bool isxyplane, bool testonly)
			where T : IConvertible
		{
			// The start position is checked here; positions past the far edge are left to each
			// SetValue call to reject.
			if (x < 0 || y < 0 || z < 0)
			{
				return DataSetResult.OutOfRange;
			}

			if (matrix == null)
			{
				return DataSetResult.NoData;
			}

			// A matrix with zero rows or zero columns counts as missing data, not as a write that
			// does nothing.
			if (matrix.NumberColumns < 1 || matrix.NumberRows < 1)
			{
				return DataSetResult.NoData;
			}

			int dxstart, systart, dxextent;
			if (isxyplane)
			{
				dxstart = x;
				systart = y;
				dxextent = dxstart + matrix.NumberColumns - 1;
			}
			else
			{
				dxstart = z;
				systart = y;
				dxextent = dxstart + matrix.NumberColumns - 1;
			}

			// NotSupported stands for "no cell written yet". The first Success or NoChange
			// replaces it, and it is returned as-is only if no cell was visited.
			DataSetResult result = DataSetResult.NotSupported;

			for (int sy = y + matrix.NumberRows - 1, dy = systart; dy <= sy; dy++)
			{
				for (int sx = dxstart; sx <= dxextent; sx++)
				{
					DataSetResult setResult = SetValue<T>(isxyplane ? sx : x, dy, isxyplane ? z : sx, matrix[sx - dxstart, dy - systart], testonly);

					switch (setResult)
					{
						case DataSetResult.Success:
							if (result == DataSetResult.NotSupported)
							{
								result = DataSetResult.Success;
							}
							break;

						case DataSetResult.NoChange:
							if (result == DataSetResult.NotSupported)
							{
								result = DataSetResult.NoChange;
							}
							break;

						// Clipped wins over Success and NoChange and is never downgraded by a
						// later cell.
						case DataSetResult.Clipped:
							result = DataSetResult.Clipped;
							break;

						// The first other result stops the loop. Cells already written stay
						// written when testonly is false.
						default:
							return setResult;
					}
				}
			}

			return result;
		}

		#endregion Get/Set values
	}

	/// <summary>
	/// Models that provide data that can be used by other models derive from this.
	/// </summary>
	public abstract class BindableECUDataProvider : ECUDataProvider
	{
		#region Fields

		/// <summary>
		/// Holds the references to any data binding objects that
		/// hold references to instances of this.
		/// </summary>
		protected LinkedList<IECUDataNode> m_clientbindings;

		#endregion Fields

		#region Construction

		/// <summary>
		/// Protected constructor enforcing this class as abstract.
		/// </summary>
		protected BindableECUDataProvider() : base()
		{

		}

		/// <summary>
		/// Protected constructor enforcing this class as abstract
		/// with data sufficient to construct the instance.
		/// </summary>
		/// <param name="owner">The ECU object that owns the collection of data model root objects</param>
		/// <param name="copyindex">Which of the configured ECUs data copies are we part of</param>
		public BindableECUDataProvider(VirtualECU owner, int copyindex)
			: base(owner, copyindex)
		{
			// Only this constructor creates the list; instances from the parameterless constructor
			// have none.
			m_clientbindings = new LinkedList<IECUDataNode>();
		}

		#endregion Construction

		#region Methods

		/// <summary>
		/// Add a client object's reference here. Bindings whose source
		/// is not this object are rejected.
		/// </summary>
		/// <param name="binding"></param>
		public void AddBinding(IECUDataNode binding)
		{
			if (binding == null)
			{
				return;
			}

			// Duplicates are ignored, so a client is notified once per update even if it registers
			// twice.
			if (m_clientbindings.Contains(binding))
			{
				return;
			}

			// Only ECUDataBinding clients are checked against their Source; other node types are
			// accepted as they are.
			if (binding is ECUDataBinding)
			{
				ECUDataBinding bind = binding as ECUDataBinding;

				if(bind.Source != this)
				{
					return;
				}
			}

			m_clientbindings.AddLast(binding);
		}

		/// <summary>
		/// Remove client object's reference here.
		/// A little cleanup between renaming bindings in client objects.
		/// </summary>
		/// <param name="binding"></param>
		public void RemoveBinding(ECUDataBinding binding)
		{
			if (binding == null)
			{
				return;
			}

			// The Contains check makes removing an unknown binding do nothing.
			if (!m_clientbindings.Contains(binding))
			{
				return;
			}

			m_clientbindings.Remove(binding);
		}

		/// <summary>
		/// Propagate the display update call to all client objects.
		/// </summary>
		/// <param name="updatetime"></param>
		public override void OnUpdate(DateTime updatetime)
		{
			// The base update runs before the clients, so this node is current when they read from
			// it.
			base.OnUpdate(updatetime);

			// Clients are notified in the order they registered.
			for (LinkedListNode<IECUDataNode> itm = m_clientbindings.First; itm != null; itm = itm.Next)
			{
				itm.Value.OnUpdate(updatetime);
			}
		}

		#endregion Methods
	}
}
