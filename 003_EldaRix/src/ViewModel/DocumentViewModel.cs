/*
 * Adds a copy index and a display title to the item view model; the title is computed when read
 * from Title, the modified flag and the copy index.
 */
using System.Text;

namespace EldaRix.ViewModel
{
	public class DocumentViewModel : ItemViewModel
	{
		public  ViewModelProperty<int> CopyIndex
		{
			get;
			protected set;
		}
		public ViewModelProperty<string> DocumentTitle
		{
			get;
			protected set;
		}
		protected string m_fulltitletext
		{
			get
			{
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.Append(this.Title.Value);
				if (this.IsUserModified.Value)
				{
					stringBuilder.Append("*");
				}
				if (this.CopyIndex.Value > 0)
				{
					// Index 0 adds nothing; index 1 shows as "[2]", giving for example
					// "Report*[2]".
					stringBuilder.Append(string.Format("[{0}]", this.CopyIndex.Value + 1));
				}
				return stringBuilder.ToString();
			}
		}
		public DocumentViewModel()
		{
			this.defineproperties();
		}
		private void defineproperties()
		{
			this.CopyIndex = base.AddProperty<int>(() => this.CopyIndex, 0);
			this.DocumentTitle = base.AddProperty<string>(() => this.DocumentTitle, () => this.m_fulltitletext, null);
			// Changing CopyIndex refreshes DocumentTitle and notifies the owner for it.
			this.CopyIndex.AddDependant(this.DocumentTitle);
		}
	}
}
