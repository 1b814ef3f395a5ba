/*
 * An empty SplitterGridView subclass whose behaviour comes entirely from its base class.
 */
using EldaRix.Logging;
using EldaRix.UX.Chart2d;
using System.Windows;
using System.Windows.Controls;

namespace EldaRix.UX.Logging
{
  public class RecordedDataViewChannelView: SplitterGridView
  {
    public RecordedDataViewChannelView()
    {

    }
  }
}
