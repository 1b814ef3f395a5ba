using System.Windows;
using System.Windows.Controls;

namespace EldaRix.UX.Logging
{
  /// <summary>
  /// A grid that stacks its children in rows of equal share, with a splitter between each two
  /// rows so the user can give one strip more height than another.
  /// </summary>
  public class SplitterGridView : Grid
  {
    private bool m_arranging;

    protected override void OnVisualChildrenChanged( DependencyObject visualAdded, DependencyObject visualRemoved )
    {
      base.OnVisualChildrenChanged( visualAdded, visualRemoved );
      if ( m_arranging || visualAdded is GridSplitter || visualRemoved is GridSplitter ) return;
      m_arranging = true;
      try
      {
        arrangestrips();
      }
      finally
      {
        m_arranging = false;
      }
    }

    /// <summary>
    /// Rebuilds the rows: strip i goes in row 2i, and the splitter above it in row 2i-1.
    /// </summary>
    private void arrangestrips()
    {
      for ( int c = Children.Count - 1; c >= 0; c-- )
      {
        if ( Children[c] is GridSplitter ) Children.RemoveAt( c );
      }
      RowDefinitions.Clear();
      UIElement[] strips = new UIElement[Children.Count];
      Children.CopyTo( strips, 0 );
      for ( int i = 0; i < strips.Length; i++ )
      {
        if ( i > 0 )
        {
          RowDefinitions.Add( new RowDefinition() { Height = GridLength.Auto } );
          GridSplitter splitter = new GridSplitter() { Height = 4, HorizontalAlignment = HorizontalAlignment.Stretch, ResizeBehavior = GridResizeBehavior.PreviousAndNext };
          SetRow( splitter, RowDefinitions.Count - 1 );
          Children.Add( splitter );
        }
        RowDefinitions.Add( new RowDefinition() { Height = new GridLength( 1, GridUnitType.Star ) } );
        SetRow( strips[i], RowDefinitions.Count - 1 );
      }
    }
  }
}
