/*
 * A WPF DataSourceProvider subclass whose BeginQuery only hands off to the base implementation.
 */
using System.Windows.Data;
using EldaRix.Collections;
using EldaRix.Logging;

namespace EldaRix.UX.Logging.ViewModel
{
    public class RecordedTimelineDataSourceProvider : DataSourceProvider
    {
        protected override void BeginQuery()
        {
            base.BeginQuery();
        }
    }
}
