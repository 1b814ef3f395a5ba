using System;

using EldaRix.Collections;
using EldaRix.VirtualECUManagement;

namespace EldaRix.EC3.DataModel
{
	/// <summary>
	/// This class encapsulates a binding to a data provider.
	/// </summary>
	public class ECUDataBinding : ECUDataProvider
	{
		#region Properties

		public Ec3Binding Definition { get; protected set; }

		public ECUDataNode Parent { get; protected set; }

		public BindableECUDataProvider Source { get; protected set; }

		public override int Width
		{
			get
			{
				return Definition.Width;
			}
		}

		public override int Height
		{
			get
			{
				return Definition.Height;
			}
		}

		public override int Depth
		{
			get
			{
				return Definition.Depth;
			}
		}

		public override bool IsInitialized
		{
			get
			{
				// A definition type that build() does not handle leaves Source null; its value
				// then comes from the definition and is always available.
				return Source != null ? Source.IsInitialized : true;
			}
		}

		#endregion Properties

		#region Construction

		/// <summary>
		/// Initializing constructor.
		/// Is *not* allowed to connect to self.
		/// 
		/// Derived classes inherit explicit access to this.
		/// </summary>
		/// <param name="owner">The ECU object that owns the collection of data model root objects</param>
		/// <param name="copyindex">Which of the configured ECUs data copies are we part of</param>
		public ECUDataBinding(VirtualECU owner, ECUDataNode parent, Ec3Binding definition, int copyindex)
			: base(owner, copyindex)
		{
			if (definition == null)
			{
				throw new Exception(@"ECUDataProvider derived type - Attempt to construct with no definition.");
			}

			if (parent == null)
			{
				throw new Exception(@"ECUDataBinding - No parent provided.");
			}

			// A binding may not be its own parent, since OnUpdate forwards to Parent and would
			// loop forever.
			if (parent == this)
			{
				throw new Exception(@"ECUDataBinding - cannot bind to self!");
			}

			// Parent and Definition must be set before build(), which reads Definition.
			Parent = parent;
			Definition = definition;

			build();
		}

		#endregion Construction

		#region Methods

		/// <summary>
		/// Build in the various components.
		/// Need to know the owner's full structure before initializing these.
		/// </summary>
		protected void build()
		{
			switch (Definition.SourceType)
			{
				case Ec3BindingType.DataItem:
					{
						// Data items come from the owner, so bindings to the same item with the
						// same copy index and live flag can share one instance.
						DataItem item = Owner.AddDataItem(Definition.SourceDataItem, CopyIndex, Definition.IsLive);
						Source = item;

						// The binding registers with its source so the source's updates reach
						// Parent through OnUpdate.
						item.AddBinding(this);
					}
					break;

				case Ec3BindingType.Bitfield:
					{
						DataItem root = Owner.AddDataItem(Definition.SourceDataItem, CopyIndex, Definition.IsLive);
						// A fresh Bitfield is made for each binding, over a data item shared
						// through the owner.
						Bitfield item = new Bitfield(Owner, Definition.SourceBitfield, root);

						Source = item;

						item.AddBinding(this);
					}
					break;

				// User, virtual and constant sources are not given a back-binding, so their
				// updates do not reach this binding through AddBinding.
				case Ec3BindingType.UserItem:
					Source = Owner.AddUserItem(Definition.SourceUserItem, CopyIndex);
					break;

				case Ec3BindingType.VirtualItem:
					// Boolean virtual items are served as flags; all other types as calculated
					// items.
					if (Definition.DataType != Ec3BindingDataType.Boolean)
					{
						Source = Owner.AddCalculatedItem(Definition.SourceVirtualItem, CopyIndex);
					}
					else
					{
						Source = Owner.AddFlag(Definition.SourceVirtualItem, CopyIndex);
					}
					break;

				case Ec3BindingType.ConstantItem:
					Source = Owner.AddConstantItem(Definition.SourceConstantItem);
					break;

				default:
					// Any other type, including InlineConstant, leaves Source null. The constant
					// is then served from the definition in GetCell.
					break;
			}
		}

		public override bool RequestToLoad()
		{
			LoadPending = true;

			// The pending flag is set even when no source exists; false then means nothing was
			// queued.
			return Source != null ? Source.RequestToLoad() : false;
		}

		public override bool RequestToSave()
		{
			SavePending = true;

			return Source != null ? Source.RequestToSave() : false;
		}

		public override void OnUpdate(DateTime updatetime)
		{
			base.OnUpdate(updatetime);

			Parent.OnUpdate(updatetime);
		}

		public override ECURawDataCell GetCell(int x, int y, int z)
		{
			// X1/Y1/Z1 shift the binding's window into the source. For example, X1 = 2 makes x = 0
			// read source column 2.
			if (Definition.SourceType != Ec3BindingType.InlineConstant)
			{
				int srcx, srcy, srcz;

				srcx = Definition.X1.HasValue ? Definition.X1.Value + x : x;
				srcy = Definition.Y1.HasValue ? Definition.Y1.Value + y : y;
				srcz = Definition.Z1.HasValue ? Definition.Z1.Value + z : z;

				return Source.GetCell(srcx, srcy, srcz);
			}

			switch (Definition.DataType)
			{
				case Ec3BindingDataType.Boolean:
					return new ECURawDataCell(Definition.BooleanConstant);

				case Ec3BindingDataType.Decimal:
					// A Decimal inline constant is returned as a Real cell, converted from its
					// long value.
					return new ECURawDataCell((double)Definition.LongConstant);

				case Ec3BindingDataType.Real:
					return new ECURawDataCell(Definition.DoubleConstant);

				case Ec3BindingDataType.StateKey:
					return new ECURawDataCell(Definition.StateKeyConstant);

				default:
					// Unknown data types give an empty cell rather than null.
					return new ECURawDataCell();
			}
		}

		/// <summary>
		/// For use by a formula binding.
		/// Invokes the source Axis/Item Formatter/GetFormattedCell(x,y)
		/// Or reads raw data otherwise.
		/// </summary>
		public double? GetSourceValue(int x, int y, int z, ECUDataFormatter formatter)
		{
			if (Source == null)
			{
				return null;
			}

			// User items return their formatted output, so formulas see values after output-axis
			// scaling and state maps.
			if (Source is UserItemModel)
			{
				UserItemModel model = Source as UserItemModel;
				ECUDataCell cell = model.GetFormattedCell(x, y, z, formatter);

				if (cell == null)
				{
					return null;
				}

				return cell.Value;
			}

			// Unlike GetCell, the X1/Y1/Z1 offsets are not applied on this path.
			ECURawDataCell rawcell = Source.GetCell(x, y, z);

			if (rawcell == null)
			{
				return null;
			}

			return rawcell.AsDouble;
		}

		/// <summary>
		/// For use by a formula binding.
		/// Invokes the source Axis/Item Formatter/GetFormattedCell(x,y)
		/// Or reads raw data otherwise.
		/// </summary>
		public double? GetSourceValue(int x, int y, ECUDataFormatter formatter)
		{
			return GetSourceValue(x, y, 0, formatter);
		}

		/// <summary>
		/// For use by a formula binding.
		/// Invokes the source Axis/Item Formatter/GetFormattedCell(x,y)
		/// Or reads raw data otherwise.
		/// </summary>
		public double? GetSourceValue(int x, ECUDataFormatter formatter)
		{
			return GetSourceValue(x, 0, 0, formatter);
		}

		/// <summary>
		/// For use by a formula binding.
		/// Invokes the source Axis/Item Formatter/GetFormattedCell()
		/// Or reads raw data otherwise.
		/// </summary>
		public double? GetSourceValue(ECUDataFormatter formatter)
		{
			return GetSourceValue(0, 0, 0, formatter);
		}

		public override DataSetResult SetValue<T>(int x, int y, int z, T val, bool testonly)
		{
			if (Definition.SourceType != Ec3BindingType.InlineConstant)
			{
				int srcx, srcy, srcz;

				srcx = Definition.X1.HasValue ? Definition.X1.Value + x : x;
				srcy = Definition.Y1.HasValue ? Definition.Y1.Value + y : y;
				srcz = Definition.Z1.HasValue ? Definition.Z1.Value + z : z;

				return Source.SetValue(srcx, srcy, srcz, val, testonly);
			}

			// Inline constants cannot be written.
			return DataSetResult.ReadOnly;
		}

		public override void ClearData()
		{
			if (Source != null)
			{
				Source.ClearData();
			}
		}

		#endregion Methods
	}
}
