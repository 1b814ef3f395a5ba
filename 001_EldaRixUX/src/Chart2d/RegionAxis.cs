#region Using directives

using System;
using System.Windows;
using System.Windows.Media;
using System.Globalization;
using System.Windows.Controls;

#endregion

namespace EldaRix.UX.Chart2d
{
	/// <summary>
	/// RegionAxis plots a series of labelled regions along an axis.
	/// The axis always starts from data item 0 and sequentially plots
	/// them until the end of the axis. From tick n to tick n+1 data
	/// item n is plotted.
	/// </summary>
	public class RegionAxis:ChartAxis
	{
		static RegionAxis()
		{
			TickLengthProperty.OverrideMetadata
				(
					typeof(RegionAxis),
					new FrameworkPropertyMetadata
					(
						4.0, 
						FrameworkPropertyMetadataOptions.AffectsMeasure
					)
				);

			LabelGapProperty.OverrideMetadata
				(
					typeof(RegionAxis),
					new FrameworkPropertyMetadata
					(
						2.0,
						FrameworkPropertyMetadataOptions.AffectsMeasure
					)
				);
		}

		/// <summary>
		/// Label thinning starts at 1, so every label is shown until the first arrange pass works
		/// out a larger step.
		/// </summary>
		public RegionAxis(): base()
		{
			m_labeldisplaymod=1;
		}

		/// <summary>
		/// Returns the background brush to use for label n
		/// </summary>
		/// <param name="n">The label index</param>
		/// <returns>The brush</returns>

		public virtual Brush GetLabelBackground(int n)
		{
			// Even and odd regions alternate colours, so neighbouring bands stay distinct.
			// Overriding this to return null skips the band fill and its clip for that region.
			if ((n%2)==0)
				return Brushes.PaleGoldenrod;

			return Brushes.LightSteelBlue;
		}

		/// <summary>
		/// For tick position n, works out which label index should be applied to the label.
		/// Generally, however, in this type of axis that is just n except for the very
		/// last tick position.
		/// </summary>
		/// <param name="n">The tick position index</param>
		/// <returns>The label index</returns>

		public override int GetLabelIndexForTick(int n)
		{
			// N ticks bound N-1 regions, so the last tick has no region after it and gets no label
			// (-1).
			if (n>=(TickPointCount-1))
				return -1;

			return n;
		}

		/// <summary>
		/// Return true if the label is to be show, false if not,
		/// applying the regional count check
		/// </summary>
		/// <param name="n">The label index</param>
		/// <returns></returns>

		public override bool IsLabelShown(int n)
		{
			// Shows every m_labeldisplaymod-th label. With a step of 3, labels 0, 3, 6 and so on
			// are drawn. The step is never below 1, so the modulo cannot divide by zero.
			if ((n%m_labeldisplaymod)!=0)
				return false;
			
			return true;
		}

		/// <summary>
		/// Measure the size of the control and its children.
		/// This is overridden to include label text and tick geometry spacing
		/// into the measured size.
		/// </summary>
		/// <param name="constraint">The limiting size</param>
		/// <returns>A size measurement</returns>

		protected override Size MeasureOverride(Size constraint)
		{
			Size size;
			Size largestlabelsize;
			double alllabelssize;

			largestlabelsize=new Size();
			alllabelssize=0;

			// With no font or no labels, the largest label stays at zero size and the axis falls
			// back to tick and gap space plus MinWidth/MinHeight.
			if ((LabelFontProperties!=null) &&
				(LabelledValueCount>0))
			{
                int i,n;
			    Typeface tf;

                n=LabelledValueCount;

				tf=new Typeface(LabelFontProperties.Family,LabelFontProperties.Style,FontWeights.Regular,FontStretches.Normal);

				for (i=0;i<n;i++)
				{
					FormattedText ft;
					Point ftsize;

					ft=new FormattedText
						(
							GetLabel(i),
							CultureInfo.CurrentCulture,
							FlowDirection.LeftToRight,
							tf,
							LabelFontProperties.Size,
							LabelFontProperties.Fill
						);

					// A rotated label takes the bounding box of the rotated text. At 90 degrees a
					// 40x12 label measures 12x40.
					if (LabelRotation!=0)
					{
						Rect r,rf;
						RotateTransform rt;

						rt=new RotateTransform(LabelRotation);
						r=new Rect(0,0,ft.Width,ft.Height);
						rf=rt.TransformBounds(r);
						ftsize=new Point(rf.Width,rf.Height);
					}
					else
					{
						ftsize=new Point(ft.Width,ft.Height);
					}

					// The running total adds up along the axis direction: heights on a vertical
					// axis, widths on a horizontal one.
					if ((Orientation==ChartAxisOrientation.Left) || 
						(Orientation==ChartAxisOrientation.Right))
					{
						alllabelssize+=ftsize.Y;
					}
					else
					{
						alllabelssize+=ftsize.X;
					}

					if (ftsize.X>largestlabelsize.Width)
						largestlabelsize.Width=ftsize.X;
					if (ftsize.Y>largestlabelsize.Height)
						largestlabelsize.Height=ftsize.Y;
				}
			}


			// Kept for ArrangeOverride, which uses it to decide how many labels to skip.
			m_largestlabelsize=largestlabelsize;

			if ((Orientation==ChartAxisOrientation.Left) || 
				(Orientation==ChartAxisOrientation.Right))
			{
				m_alllabelssize=new Size(largestlabelsize.Width,alllabelssize);

				// Across the axis, the thickness is the widest label plus a gap and a tick on each
				// side. Along the axis only one label is asked for, because the length comes from
				// the layout.
				size=new Size(largestlabelsize.Width+LabelGap*2+TickLength*2,
							  largestlabelsize.Height);
			}
			else
			{
				m_alllabelssize=new Size(alllabelssize,largestlabelsize.Height);

				size=new Size(largestlabelsize.Width,
							  largestlabelsize.Height+LabelGap*2+TickLength*2);
			}
				
			size.Width=Math.Max(MinWidth,size.Width);
			size.Height=Math.Max(MinHeight,size.Height);

			return size;
		}

		/// <summary>
		/// Used by this class to calculate what labels should be displayed
		/// </summary>
		protected int m_labeldisplaymod;

		/// <summary>
		/// Arrange this control and its children
		/// </summary>
		/// <param name="arrangeBounds">The available space</param>
		/// <returns>The used space</returns>

		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			double realsize,maxsize;

			if ((Orientation==ChartAxisOrientation.Left) || 
				(Orientation==ChartAxisOrientation.Right))
			{
				maxsize=arrangeBounds.Height;
				// Space needed to show every label side by side, taken as the largest label times
				// the label count.
				realsize=m_largestlabelsize.Height*LabelledValueCount;
			}
			else
			{
				maxsize=arrangeBounds.Width;
				realsize=m_largestlabelsize.Width*LabelledValueCount;
			}

			// A non-positive arrange size leaves every label shown, which also avoids dividing by
			// zero.
			if (realsize<=maxsize || maxsize<=0)
			{
				m_labeldisplaymod=1;
			}
			else
			{
				// The step is rounded up past the overflow ratio. Needing 350 against 100
				// available gives a step of 4, so at most a quarter of the labels show.
				m_labeldisplaymod=(int)(realsize/maxsize)+1;
			}


			Size size=base.ArrangeOverride(arrangeBounds);
			return size;
		}

		/// <summary>
		/// Handle a request to draw the control.
		/// Handles display of all interal geometry and label text.
		/// </summary>
		/// <param name="drawingContext">The drawing context</param>

		protected override void OnRender(DrawingContext drawingContext)
		{		
			Rect rect=new Rect(0,0,ActualWidth,ActualHeight);
			Rect labeltrect;
			double left=rect.Left,top=rect.Top,right=rect.Right,bottom=rect.Bottom;
			RectangleGeometry clipgeom=new RectangleGeometry(rect);
			int ndpts=TickPointCount;
			double[] dpaxisvalues=new double[ndpts];
			double[] dpviewvalues=new double[ndpts];
			Point[] dpdevicepts=new Point[ndpts];
			ChartAxis.ChartAxisClipStatus[] dpdoescontainpt=new ChartAxis.ChartAxisClipStatus[ndpts];
			bool[] dpisvalidpt=new bool[ndpts];
			int i;

			for (i=0;i<ndpts;i++)
			{
				dpaxisvalues[i]=GetTickPointAxisPosition(i);
				dpviewvalues[i]=GetTickPointViewPosition(i);
				dpdevicepts[i]=GetTickPointDevicePosition(i,rect);

				// Tick 0 has no region before it. Tick i is checked through the span from tick i-1
				// to tick i, so the region is visible only when that span is in, overlaps or spans
				// the view.
				dpdoescontainpt[i]=(i==0) ? 
					ChartAxisClipStatus.Before : 
					GetViewClipStatus(dpaxisvalues[i-1],dpaxisvalues[i]);
				dpisvalidpt[i]=false;

				if (i!=0 && 
					(dpdoescontainpt[i]==ChartAxisClipStatus.In ||
					dpdoescontainpt[i]==ChartAxisClipStatus.Overlaps ||
					dpdoescontainpt[i]==ChartAxisClipStatus.Spans) 
					)
				{
					dpisvalidpt[i]=true;
				}
			}

			// Data structures

			Pen pn;
			pn=null;
			if (TickLineProperties!=null)
			{
				pn=TickLineProperties.DrawingPen;
			}

			Typeface tf;
			tf=null;
			if (LabelFontProperties!=null)
			{
				tf=new Typeface(LabelFontProperties.Family,LabelFontProperties.Style,FontWeights.Regular,FontStretches.Normal);
			}
		
			// Clips all drawing to the control bounds. This push is matched by the final Pop after
			// the loop.
			drawingContext.PushClip(clipgeom);

			for (i=1;i<ndpts;i++)
			{
				Point p1,p2,pc;
				ChartAxisClipStatus clipping;
				bool validpt;
				Brush bg=null;
				string label;


				p1=dpdevicepts[i-1];
				p2=dpdevicepts[i];

				clipping=dpdoescontainpt[i];
				validpt=dpisvalidpt[i];

				if (validpt)
				{
					// Region i-1 lies between ticks i-1 and i, so the band, its background and its
					// label all use index i-1.
					bg=GetLabelBackground(i-1);

					if (bg!=null)
					{
						if ((Orientation==ChartAxisOrientation.Left) || 
							(Orientation==ChartAxisOrientation.Right))
						{
							// The band rectangle runs from the smaller to the larger device
							// coordinate, so its height or width stays positive whichever end the
							// origin is at.
							if ((Origin==ChartAxisOrigin.TopLeft) ||
								(Origin==ChartAxisOrigin.TopRight))
							{
								labeltrect=new Rect(left+TickLength,p1.Y,rect.Width-TickLength*2,p2.Y-p1.Y);
							}
							else
							{
								labeltrect=new Rect(left+TickLength,p2.Y,rect.Width-TickLength*2,p1.Y-p2.Y);
							}
						}
						else
						{
							if ((Origin==ChartAxisOrigin.BottomLeft) ||
								(Origin==ChartAxisOrigin.TopLeft))
							{
								labeltrect=new Rect(p1.X,top+TickLength,p2.X-p1.X,rect.Height-TickLength*2);
							}
							else
							{
								labeltrect=new Rect(p2.X,top+TickLength,p1.X-p2.X,rect.Height-TickLength*2);
							}
						}

						drawingContext.DrawRectangle(bg,pn,labeltrect);
						// The label is clipped to its band. This clip is only pushed when validpt
						// is true and the brush is not null.
						drawingContext.PushClip(new RectangleGeometry(labeltrect));
					}
				}

				label=GetLabel(i-1);
			
				if (LabelFontProperties!=null && i>0)
				{
					double lengthadjust,heightadjust;
					
					if (validpt && !String.IsNullOrEmpty(label) && IsLabelShown(i-1))
					{
						FormattedText ft=new FormattedText
							(label,
							CultureInfo.CurrentCulture,
							FlowDirection.LeftToRight,
							tf,
							LabelFontProperties.Size,
							LabelFontProperties.Fill
							);

						lengthadjust=ft.Width/2;
						heightadjust=ft.Height/2;
						
						// When the region spans the whole view, its edges lie outside the control,
						// so the label is centred on the control instead of on the region.
						if (clipping!=ChartAxisClipStatus.Spans)
						{
							switch (Orientation)
							{
								case ChartAxisOrientation.Left:
									pc=new Point(left+rect.Width/2,p1.Y+(p2.Y-p1.Y)/2);
									break;
								case ChartAxisOrientation.Top:
									pc=new Point(p1.X+(p2.X-p1.X)/2,top+rect.Height/2);
									break;
								case ChartAxisOrientation.Right:
									pc=new Point(left+rect.Width/2,p1.Y+(p2.Y-p1.Y)/2);
									break;
								case ChartAxisOrientation.Bottom:
								default:
									pc=new Point(p1.X+(p2.X-p1.X)/2,top+rect.Height/2);
									break;
							}
						}
						else
						{
							pc=new Point(left+rect.Width/2,top+rect.Height/2);
						}

						// Turns the centre point into the text's top-left origin.
						pc.X-=lengthadjust;
						pc.Y-=heightadjust;

						if (LabelRotation!=0)
						{
							// Rotates about the label's own centre, so a rotated label stays
							// centred on its region.
							Point pr=new Point(pc.X+ft.Width/2,pc.Y+ft.Height/2);
							RotateTransform rt=new RotateTransform(LabelRotation);
							
							rt.CenterX=pr.X;
							rt.CenterY=pr.Y;

							drawingContext.PushTransform(rt);
						}

						drawingContext.DrawText(ft,pc);

						if (LabelRotation!=0)
						{
							drawingContext.Pop();
						}
					}
				}

				if (validpt && bg!=null)
				{
					// Pops the band clip pushed above. A null background pushes no clip, so this
					// Pop only runs when GetLabelBackground returned a brush.
					drawingContext.Pop();
				}

				// A tick line is drawn at the far end (p2) of each region, so tick 0 itself never
				// gets a line here.
				if (pn!=null)
				{
					if ((Orientation==ChartAxisOrientation.Left) || 
						(Orientation==ChartAxisOrientation.Right))
					{
						drawingContext.DrawLine(pn,new Point(left,p2.Y),new Point(right,p2.Y));
					}
					else
					{
						drawingContext.DrawLine(pn,new Point(p2.X,top),new Point(p2.X,bottom));
					}
				}
			}

			drawingContext.Pop();
		}
	}
}
