/*
 * Code-behind for a window that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace SDLogUtility
{
    public partial class DataViewWindow : Window
    {
        public DataViewWindow()
        {
            this.InitializeComponent();
        }
    }
}
