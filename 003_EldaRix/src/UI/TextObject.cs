/*
 * Draws a string stretched so that a reference string would exactly fill the target rectangle: the
 * horizontal and vertical scale factors are computed separately from measured sizes, so one glyph
 * scale is shared by texts of different lengths. Paint measures both strings, chooses the scales
 * by OversizeMode, records whether the scaled text overflows the area, and draws under a scale
 * transform. In Scroll mode, Paint sets up the scroll state when overflow begins, and separate
 * calls to UpdateScrollPosition move two copies of the text left so that one follows the other
 * across the area.
 */
using System.Drawing;

namespace EldaRix.UI
{
	public class TextObject
	{
		public TextObjectOversizeMode OversizeMode;
		public Font BaseFont;
		public Brush TextBrush;
		public string ReferenceText;
		public string Text;
		/// <summary>
		/// Offset of the first copy from its centred position, in area units; Paint divides it by
		/// scaleX along with the position.
		/// </summary>
		protected float m_scrollposition;
		protected float m_secondscrollposition;
		/// <summary>
		/// Scaled text width from the last Paint; UpdateScrollPosition derives its wrap range from
		/// it.
		/// </summary>
		protected float m_maxscroll;
		/// <summary>
		/// Gap between the two scrolling copies as a fraction of the scaled width: with 0.2 the
		/// second copy starts 1.2 widths along.
		/// </summary>
		protected float m_secondtextgap;
		protected bool m_overflow;
		public bool OverFlow
		{
			get
			{
				return this.m_overflow;
			}
		}
		/// <summary>
		/// With Text and ReferenceText left null, Paint finds zero scales and returns without
		/// drawing.
		/// </summary>
		public TextObject()
		{
			this.BaseFont = SystemFonts.DefaultFont;
			this.OversizeMode = TextObjectOversizeMode.Spill;
			this.m_overflow = false;
			this.m_scrollposition = 0f;
			this.m_secondtextgap = 0.2f;
		}
		public TextObject(TextObjectOversizeMode sizemode, Font basefont, Brush brush, string reference, string current)
		{
			this.OversizeMode = sizemode;
			this.BaseFont = basefont;
			this.TextBrush = brush;
			this.ReferenceText = reference;
			this.Text = current;
			this.m_overflow = false;
			this.m_scrollposition = 0f;
			this.m_secondtextgap = 0.2f;
		}
		public void Paint(Graphics g, Rectangle area)
		{
			this.Paint(g, new RectangleF((float)area.Left, (float)area.Top, (float)area.Width, (float)area.Height));
		}
		public void Paint(Graphics g, RectangleF area)
		{
			// A zero or negative area draws nothing.
			if (area.Width <= 0f || area.Height <= 0f)
			{
				return;
			}
			// The hint stays set on g after the call.
			g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
			SizeF referenceSize;
			if (this.ReferenceText != null && this.ReferenceText != "")
			{
				// GenericTypographic is used for every measure and draw, so measured sizes match
				// drawn sizes; the empty layout size means no wrapping.
				referenceSize = g.MeasureString(this.ReferenceText, this.BaseFont, default(SizeF), StringFormat.GenericTypographic);
			}
			else
			{
				referenceSize = default(SizeF);
			}
			SizeF textSize;
			if (this.Text != null && this.Text != "")
			{
				textSize = g.MeasureString(this.Text, this.BaseFont, default(SizeF), StringFormat.GenericTypographic);
			}
			else
			{
				textSize = default(SizeF);
			}
			double scaleX = 0.0;
			double scaleY = 0.0;
			bool wrapped = false;
			switch (this.OversizeMode)
			{
			case TextObjectOversizeMode.Spill:
			case TextObjectOversizeMode.Scroll:
				// Example: an area of 200x40 and a reference measuring 50x10 give scaleX 4 and
				// scaleY 4.
				if (!referenceSize.IsEmpty)
				{
					scaleX = (double)area.Width / (double)referenceSize.Width;
					scaleY = (double)area.Height / (double)referenceSize.Height;
				}
				break;
			case TextObjectOversizeMode.Shrink:
				// Text wider than the reference is scaled by its own size so it fits; for example,
				// text 100 wide in a 200-wide area gets scaleX 2 instead of 4.
				if (textSize.Width > referenceSize.Width)
				{
					if (!textSize.IsEmpty)
					{
						scaleX = (double)area.Width / (double)textSize.Width;
						scaleY = (double)area.Height / (double)textSize.Height;
					}
				}
				else
				{
					if (!referenceSize.IsEmpty)
					{
						scaleX = (double)area.Width / (double)referenceSize.Width;
						scaleY = (double)area.Height / (double)referenceSize.Height;
					}
				}
				break;
			case TextObjectOversizeMode.Wrap:
				if (this.Text != null && this.Text != "")
				{
					// Wider text is remeasured with its width limited to the reference width, so
					// it breaks into lines, and the wrapped block is stretched to the area. Empty
					// text leaves both scales at 0.
					if (textSize.Width > referenceSize.Width)
					{
						textSize = g.MeasureString(this.Text, this.BaseFont, (int)referenceSize.Width, StringFormat.GenericTypographic);
						if (textSize.Width > 0f && textSize.Height > 0f)
						{
							scaleX = (double)area.Width / (double)textSize.Width;
							scaleY = (double)area.Height / (double)textSize.Height;
							wrapped = true;
						}
					}
					else
					{
						scaleX = (double)area.Width / (double)referenceSize.Width;
						scaleY = (double)area.Height / (double)referenceSize.Height;
					}
				}
				break;
			}
			// Size in area units; in Spill mode, text 75 wide at scale 4 becomes 300 wide and
			// overflows a 200-wide area.
			SizeF scaledSize = new SizeF((float)(textSize.Width * scaleX), (float)(textSize.Height * scaleY));
			this.m_maxscroll = scaledSize.Width;
			if (scaledSize.Width > area.Width || scaledSize.Height > area.Height)
			{
				// Scroll state is reset only on entering overflow, so repeated Paints do not
				// restart the scroll; with width 300 the second copy starts at 360.
				if (!this.m_overflow)
				{
					this.m_overflow = true;
					this.m_scrollposition = 0f;
					this.m_secondscrollposition = this.m_maxscroll * (1f + this.m_secondtextgap);
				}
			}
			else
			{
				this.m_overflow = false;
			}
			double origin = 0.0;
			double secondX = origin;
			double y = origin;
			double x = origin;
			bool drawSecond = false;
			switch (this.OversizeMode)
			{
			case TextObjectOversizeMode.Spill:
			case TextObjectOversizeMode.Shrink:
				// Centres the scaled text, so overflowing Spill text extends equally past both
				// edges.
				x = (double)area.Left + (double)area.Width / 2.0 - (double)scaledSize.Width / 2.0;
				y = (double)area.Top + (double)area.Height / 2.0 - (double)scaledSize.Height / 2.0;
				break;
			case TextObjectOversizeMode.Scroll:
				x = (secondX = (double)area.Left + (double)area.Width / 2.0 - (double)scaledSize.Width / 2.0);
				y = (double)area.Top + (double)area.Height / 2.0 - (double)scaledSize.Height / 2.0;
				x += (double)this.m_scrollposition;
				secondX += (double)this.m_secondscrollposition;
				drawSecond = true;
				break;
			case TextObjectOversizeMode.Wrap:
				if (!wrapped)
				{
					x = (double)area.Left + (double)area.Width / 2.0 - (double)scaledSize.Width / 2.0;
					y = (double)area.Top + (double)area.Height / 2.0 - (double)scaledSize.Height / 2.0;
				}
				break;
			}
			g.ResetTransform();
			// A zero scale comes from an empty measured string; returning here avoids dividing by
			// zero.
			if (scaleX == 0.0 || scaleY == 0.0)
			{
				return;
			}
			// Positions are divided because ScaleTransform multiplies them back: x 40 at scaleX 4
			// becomes 10 and is drawn at 40.
			x /= scaleX;
			y /= scaleY;
			secondX /= scaleX;
			g.ScaleTransform((float)scaleX, (float)scaleY);
			if (!wrapped)
			{
				g.DrawString(this.Text, this.BaseFont, this.TextBrush, (float)x, (float)y, StringFormat.GenericTypographic);
				if (drawSecond)
				{
					g.DrawString(this.Text, this.BaseFont, this.TextBrush, (float)secondX, (float)y, StringFormat.GenericTypographic);
				}
			}
			else
			{
				if (scaleX > 0.0 && scaleY > 0.0)
				{
					// The layout rectangle is the area size in unscaled units plus one unit of
					// slack, placed at the transformed origin.
					g.DrawString(this.Text, this.BaseFont, this.TextBrush, new RectangleF(0f, 0f, (float)((double)area.Width / scaleX) + 1f, (float)((double)area.Height / scaleY) + 1f), StringFormat.GenericTypographic);
				}
			}
			g.ResetTransform();
		}
		/// <summary>
		/// A positive amount moves both copies left, and each copy wraps within minus one scaled
		/// width to 1 + 2×gap widths. With width 300 and gap 0.2 the range is -300 to 420, so a
		/// position of -290 moved by 20 reaches -310, overshoots by 10 and wraps to 410.
		/// </summary>
		public void UpdateScrollPosition(float amount)
		{
			float minScroll = this.m_maxscroll * -1f;
			float maxScroll = this.m_maxscroll * (1f + 2f * this.m_secondtextgap);
			this.m_scrollposition -= amount;
			float overshoot;
			if (this.m_scrollposition < minScroll)
			{
				overshoot = minScroll - this.m_scrollposition;
				this.m_scrollposition = maxScroll - overshoot;
			}
			// This catches a first copy still outside the range after wrapping, for example when
			// amount exceeds the whole range, and sets it back to 0.
			if (this.m_scrollposition < minScroll || this.m_scrollposition > maxScroll)
			{
				this.m_scrollposition = 0f;
			}
			this.m_secondscrollposition -= amount;
			if (this.m_secondscrollposition < minScroll)
			{
				overshoot = minScroll - this.m_secondscrollposition;
				this.m_secondscrollposition = maxScroll - overshoot;
			}
		}
	}
}
