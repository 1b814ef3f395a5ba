/*
 * Holds the saved display settings for one recorded channel and converts its line settings to and
 * from a chart LineProperties. XML attributes and elements store the key, timeline, display mode,
 * colour, width, drawing and marker styles and title. LineTemplate is not serialized; it is
 * rebuilt from Colour, LineWidth and DrawingStyle on every read.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Media;
using EldaRix.UX.Chart2d;

namespace EldaRix.UX.Logging
{
    #region RecordedChannelDisplayStyle class
    /// <summary>
    /// Class RecordedChannelDisplayStyle  is used to store the context detailing 
    /// how an individual channel is displayed.
    /// </summary>
    [XmlRootAttribute("RecordedChannelDisplayStyle")]
    public class RecordedChannelDisplayStyle
    {
        #region Public DataMembers
        /// <summary>
        /// Identifies the channel. The public constructor refuses a null or empty value, while the
        /// protected one leaves it null until the key attribute is read.
        /// </summary>
        [XmlAttributeAttribute("key")]
        public String Key { get; set; }

       
        [XmlAttributeAttribute("timeline")]
        public Int32 TimelineIndex { get; set; }

       
        [XmlAttributeAttribute("displaymode")]
        public RecordedChannelDisplayMode DisplayMode { get; set; }

        [XmlElement("colour")]
        public System.Windows.Media.Color Colour { get; set; }
        [XmlAttributeAttribute("linewidth")]
        public double LineWidth { get; set; }
        [XmlAttributeAttribute("drawstyle")]
        public RecordedEventDrawingSyle DrawingStyle { get; set; }
        [XmlAttributeAttribute("markerstyle")]
        public RecordedEventMarkerStyle MarkerStyle { get; set; }

        
        [XmlElement("Title")]
        public String Title { get; set; }
        #endregion

        #region  Ctors
        /// <summary>
        /// Parameterless ctor exists purely for serialization.
        /// Do not use.
        /// </summary>
        protected RecordedChannelDisplayStyle()
        {
        }

        /// <summary>
        /// Sets only the key, the timeline and an unset colour. LineWidth stays 0, so LineTemplate
        /// keeps the default width until a width is assigned.
        /// </summary>
        public RecordedChannelDisplayStyle(String key, Int32 timelineindex)
        {
            if (String.IsNullOrEmpty(key))
            {
                throw new Exception("RecordedEventDisplayStyle() - Key invalid.");
            }

            Key = key;
            TimelineIndex = timelineindex;

            // Transparent is the unset marker that LineTemplate tests for, so a new style applies
            // no fill of its own.
            Colour = System.Windows.Media.Colors.Transparent;


        }
        #endregion



        /// <summary>
        /// Each read builds a new LineProperties, so editing the returned object changes nothing
        /// here; assign it back to store the change.
        /// </summary>
        [XmlIgnore]
        public LineProperties LineTemplate
        {
            get
            {
                LineProperties prop = new LineProperties();
                // A colour set to transparent on purpose looks unset here too, so no fill is
                // applied for it.
                if (Colour != System.Windows.Media.Colors.Transparent)
                {
                    prop.Fill = new SolidColorBrush(Colour);
                }

                if(LineWidth != 0.0)
                {
                    prop.Width = LineWidth;
                }

                // Only dashed and dotted are mapped; SolidLine and any other value keep the
                // default style of the new LineProperties.
                switch(DrawingStyle)
                {
                    case RecordedEventDrawingSyle.DashedLine:
                         prop.Style = LineStyle.Dash;
                        break;
                     case RecordedEventDrawingSyle.DottedLine:
                        prop.Style = LineStyle.Dot;
                        break;
                    default:
                        break;

                }
                return prop;
                
            }
            set
            {
                // Null resets the line fields to an unset colour, width 1 and a solid line;
                // display mode, marker style and title are untouched.
                if (value == null)
                {
                    Colour = System.Windows.Media.Colors.Transparent;
                    LineWidth = 1.0;
                    DrawingStyle = RecordedEventDrawingSyle.SolidLine;
                }
                else
                {
                    LineProperties prop = value;

                    // Only a solid brush has a single colour to keep; any other brush leaves
                    // Colour as it was.
                    if(prop.Fill is SolidColorBrush)
                    {
                        Colour = (prop.Fill as SolidColorBrush).Color;
                    }

                    // Copied as is, so a width of 0 reads back later as the default width.
                    LineWidth = prop.Width;
                   
                    // A style other than Dash, Dot or Solid leaves DrawingStyle unchanged.
                    switch(prop.Style)
                    {
                        case LineStyle.Dash:
                            DrawingStyle = RecordedEventDrawingSyle.DashedLine;
                            break;
                        case LineStyle.Dot:
                            DrawingStyle = RecordedEventDrawingSyle.DottedLine;
                            break;
                        case LineStyle.Solid:
                            DrawingStyle = RecordedEventDrawingSyle.SolidLine;
                            break;
                    }

                }
                

              

            }
        }

        
        

        

         
       


    }

    #endregion
}
