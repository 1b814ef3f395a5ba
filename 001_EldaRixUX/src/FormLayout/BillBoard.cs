/*
 * A ContentControl subclass whose only added member is an empty constructor.
 */
using System.Windows;
using System.Windows.Controls;
using EldaRix.UX;

namespace EldaRix.UX.FormLayout
{
    public class BillBoard : ContentControl
    {
        public BillBoard()
        {

        }
    }
}
