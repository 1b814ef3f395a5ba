using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EldaRix.UX.Logging;

namespace EldaRix.UX.Chart2d
{
	/// <summary>
	/// A chart area control.
	/// </summary>
	public class ChartArea : Control
	{
		#region XAML declarations

		/// <summary>
		/// Origin property - how the ChartArea valuates its own coordinate system.
		/// </summary>
		public static readonly DependencyProperty OriginProperty =
			DependencyProperty.Register("Origin", typeof(ChartAxisOrigin), typeof(ChartArea),
			new FrameworkPropertyMetadata(ChartAxisOrigin.BottomLeft, FrameworkPropertyMetadataOptions.AffectsMeasure));
		/// <summary>
		/// The origin of the chart.
		/// </summary>
		[  Category("Layout")
		,  Description("Origin of chart.")
		] 
		public ChartAxisOrigin Origin
		{
			// A change of origin affects measure, so it triggers a new layout pass, not just a
			// redraw.
			get { return (ChartAxisOrigin)GetValue(OriginProperty); }
			set { SetValue(OriginProperty, value); }
		}

		/// <summary>
		/// The LeftAxis dependency property.
		/// </summary>
		public static readonly DependencyProperty LeftAxisProperty =
			DependencyProperty.Register("LeftAxis", typeof(ChartAxis), typeof(ChartArea),
			new FrameworkPropertyMetadata((ChartAxis)null, FrameworkPropertyMetadataOptions.AffectsMeasure));
		/// <summary>
		/// The left axis of the chart.
		/// </summary>
		[  Category("Axises")
		,  Description("Left axis component of the chart.")
		] 
		public ChartAxis LeftAxis
		{
			// Each axis may be null, which is the registered default.
			get { return (ChartAxis)GetValue(LeftAxisProperty); }
			set { SetValue(LeftAxisProperty, value); }
		}

		/// <summary>
		/// The TopAxis dependency property.
		/// </summary>
		public static readonly DependencyProperty TopAxisProperty =
			DependencyProperty.Register("TopAxis", typeof(ChartAxis), typeof(ChartArea),
			new FrameworkPropertyMetadata((ChartAxis)null, FrameworkPropertyMetadataOptions.AffectsMeasure));
		/// <summary>
		/// The top axis of the chart.
		/// </summary>
		[  Category("Axises")
		,  Description("Top axis component of the chart.")
		] 
		public ChartAxis TopAxis
		{
			get { return (ChartAxis)GetValue(TopAxisProperty); }
			set { SetValue(TopAxisProperty, value); }
		}
	
		/// <summary>
		/// The RightAxis dependency property.
		/// </summary>
		public static readonly DependencyProperty RightAxisProperty =
			DependencyProperty.Register("RightAxis", typeof(ChartAxis), typeof(ChartArea),
			new FrameworkPropertyMetadata((ChartAxis)null, FrameworkPropertyMetadataOptions.AffectsMeasure));
		/// <summary>
		/// The right axis of the chart.
		/// </summary>
		[  Category("Axises")
		,  Description("Right axis component of the chart.")
		] 
		public ChartAxis RightAxis
		{
			get { return (ChartAxis)GetValue(RightAxisProperty); }
			set { SetValue(RightAxisProperty, value); }
		}


		/// <summary>
		/// The BottomAxis dependency property.
		/// </summary>
		public static readonly DependencyProperty BottomAxisProperty =
			DependencyProperty.Register("BottomAxis", typeof(ChartAxis), typeof(ChartArea),
			new FrameworkPropertyMetadata((ChartAxis)null, FrameworkPropertyMetadataOptions.AffectsMeasure));
		/// <summary>
		/// The bottom axis of the chart.
		/// </summary>
		[  Category("Axises")
		,  Description("Bottom axis component of the chart.")
		] 
		public ChartAxis BottomAxis
		{
			get { return (ChartAxis)GetValue(BottomAxisProperty); }
			set { SetValue(BottomAxisProperty, value); }
		}

		#endregion XAML declarations

		/// <summary>
		/// On a render mode.
		/// </summary>
		/// <param name="drawingContext">What drawing context.</param>
		protected override void OnRender(DrawingContext drawingContext)
		{
		}

		/// <summary>
		/// Draws grid lines at the tick points of a given axis.
		/// </summary>
		protected void drawgridlines(DrawingContext drawingContext, Rect bounds, ChartAxis axis)
		{
			// draws gridlines according to the position of major tick marks
			for (int i = 0; i < axis.TickPointCount; i++)
			{
				// grab the normalised position of the tick that we should draw it at
				double d = axis.GetTickPointViewPosition(i);

				// draws the grid line when inside the bounds
				if (!(d <= 0.0) && !(d >= 1.0))
				{
					// work out some positions - determine where this tick point would be
					Point pn = axis.GetPointDevicePosition(d, bounds);

					// a point to start from and a point to end
					Point pnLine0, pnLineN;

					// line pen
					Pen p = axis.GetGridLinePropertiesForTick(i).DrawingPen;

					// work out the end points - dependon which orienation we are
					switch (axis.Orientation)
					{
						// Ticks on a left axis give horizontal lines drawn across the full width
						// of the bounds at the tick's Y position.
						case ChartAxisOrientation.Left:
						{
							pnLine0 = new Point(bounds.Left, pn.Y);
							pnLineN = new Point(bounds.Right, pnLine0.Y);

							break;
						}

						// Ticks on a top axis give vertical lines running from the top edge to the
						// bottom edge.
						case ChartAxisOrientation.Top:
						{
							pnLine0 = new Point(pn.X, bounds.Top);
							pnLineN = new Point(pnLine0.X, bounds.Bottom);

							break;
						}

						// Right-axis lines are horizontal like left-axis lines, but drawn from the
						// right edge to the left.
						case ChartAxisOrientation.Right:
						{
							pnLine0 = new Point(bounds.Right, pn.Y);
							pnLineN = new Point(bounds.Left, pnLine0.Y);
							break;
						}

						// Any other orientation, including bottom, is drawn as a vertical line
						// from the bottom edge to the top.
						default:
						{
							pnLine0 = new Point(pn.X, bounds.Bottom);
							pnLineN = new Point(pnLine0.X, bounds.Top);

							break;
						}
					}

					// draw the element
					drawingContext.DrawLine(p, pnLine0, pnLineN);
				}
			}
		}

	}
}
