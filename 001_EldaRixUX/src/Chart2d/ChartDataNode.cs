using System;
using System.Windows.Media;
using System.Windows;
using EldaRix.UX;

namespace EldaRix.UX.Chart2d
{
    public class ChartDataNode
    {
        public double X { get; set; } //X datapoint
        public double Y { get; set; } //Y datapoint
        public string Text { get; set; } //Data point label text
        public Color? Colour { get; set; } //If specified, colour of the data point
        public Object Info { get; set; }

        /// <summary>
        /// Leaves X and Y at 0 and Text, Colour and Info null.
        /// </summary>
        public ChartDataNode(){}
        /// <summary>
        /// Text, Colour and Info stay null here.
        /// </summary>
        public ChartDataNode(double x, double y)
        {
            X = x; Y = y;
        }
    }

    
}
