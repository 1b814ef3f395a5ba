/*
 * Exposes one formatted data cell of a user item as text, integer, real, unit and colour
 * properties. Initialize writes placeholders, and OnUpdate copies the cell as formatted by the
 * current Formatter value together with the unit of the model's output scale.
 */
using EldaRix.EC3.DataModel;
using System;
using System.Linq.Expressions;

namespace EldaRix.ViewModel.EC3
{
	public abstract class SingleCellUserItemViewModel : UserItemViewModel
	{
		public ViewModelProperty<string> Text
		{
			get;
			protected set;
		}
		public ViewModelProperty<string> TextWithUnitSymbol
		{
			get;
			protected set;
		}
		public ViewModelProperty<long> Integer
		{
			get;
			protected set;
		}
		public ViewModelProperty<double> Real
		{
			get;
			protected set;
		}
		public ViewModelProperty<string> UnitSymbol
		{
			get;
			protected set;
		}
		public ViewModelProperty<bool> HasUnit
		{
			get;
			protected set;
		}
		public ViewModelProperty<uint> HighlightColour
		{
			get;
			protected set;
		}
		public ViewModelProperty<uint> SecondaryColour
		{
			get;
			protected set;
		}
		public SingleCellUserItemViewModel(UserItemModel model) : base(model)
		{
			this.Text = base.AddProperty<string>(() => this.Text);
			this.TextWithUnitSymbol = base.AddProperty<string>(() => this.TextWithUnitSymbol);
			this.Integer = base.AddProperty<long>(() => this.Integer);
			this.Real = base.AddProperty<double>(() => this.Real);
			this.UnitSymbol = base.AddProperty<string>(() => this.UnitSymbol);
			this.HighlightColour = base.AddProperty<uint>(() => this.HighlightColour);
			this.SecondaryColour = base.AddProperty<uint>(() => this.SecondaryColour);
			this.HasUnit = base.AddProperty<bool>(() => this.HasUnit);
		}
		public override void OnUpdate(DateTime updatetime)
		{
			// Through UserItemViewModel.OnUpdate this calls the Initialize override below, so "-"
			// placeholders are written first and then overwritten by the cell values; each write
			// notifies.
			base.OnUpdate(updatetime);
			ECUDataCell formattedCell = base.Model.GetFormattedCell(base.Formatter.Value);
			ECUDataCellScale outputScale = base.Model.GetOutputScale(base.Formatter.Value);
			this.Text.Value = formattedCell.Text;
			// For non-integer data Integer keeps its previous value.
			if (formattedCell.RawData.IsIntegerType)
			{
				this.Integer.Value = formattedCell.RawData.AsInteger;
			}
			this.Real.Value = formattedCell.Value;
			this.UnitSymbol.Value = ((outputScale == null) ? null : outputScale.UnitSymbol);
			if (outputScale != null)
			{
				// Text "12.5" with unit "V" gives "12.5 V".
				this.TextWithUnitSymbol.Value = string.Format("{0} {1}", formattedCell.Text, outputScale.UnitSymbol);
			}
			else
			{
				this.TextWithUnitSymbol.Value = this.Text.Value;
			}
			this.HasUnit.Value = base.Model.IsNumericOutput;
			// A colour is overwritten only when the cell supplies one; otherwise the last colour
			// stays.
			uint? highlightColour = formattedCell.HighlightColour;
			if (highlightColour != null)
			{
				this.HighlightColour.Value = formattedCell.HighlightColour.Value;
			}
			uint? secondaryColour = formattedCell.SecondaryColour;
			if (secondaryColour != null)
			{
				this.SecondaryColour.Value = formattedCell.SecondaryColour.Value;
			}
		}
		/// <summary>
		/// Without an output scale, UnitSymbol stays "-" here, whereas OnUpdate sets it to null.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			this.Text.Value = "-";
			this.UnitSymbol.Value = "-";
			ECUDataCellScale outputScale = base.Model.GetOutputScale(base.Formatter.Value);
			if (outputScale != null)
			{
				this.UnitSymbol.Value = outputScale.UnitSymbol;
			}
			if (outputScale != null)
			{
				// With a unit "V" this yields "- V".
				this.TextWithUnitSymbol.Value = string.Format("{0} {1}", this.Text.Value, this.UnitSymbol.Value);
			}
			else
			{
				this.TextWithUnitSymbol.Value = this.Text.Value;
			}
			this.HasUnit.Value = base.Model.IsNumericOutput;
		}
	}
}
