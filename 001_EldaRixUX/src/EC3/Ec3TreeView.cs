using System.Windows.Controls;

namespace EldaRix.UX.EC3
{
	/// <summary>
	/// Provides a custom control that represents a TreeView.
	/// </summary>
	public class Ec3TreeView : TreeView
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public Ec3TreeView()
		{
		}
	}
}
