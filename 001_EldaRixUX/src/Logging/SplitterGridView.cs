using System.Windows.Controls;

namespace EldaRix.UX.Logging
{
  /// <summary>
  /// Base of the channel group and channel strip views: a grid that holds the strips.
  /// </summary>
  public class SplitterGridView : Grid
  {
  }
}
