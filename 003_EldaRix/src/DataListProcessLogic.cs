/*
 * Folds pass/fail outcomes into one DataListProcessResult. UpdateResult adds a single item's
 * outcome, and AccumulateResult merges a summary already built for another list. Both change the
 * caller's value through ref, starting from NoData.
 */
namespace EldaRix
{
    /// <summary>
    /// Summary of a list of pass/fail outcomes.
    /// </summary>
    public enum DataListProcessResult
    {
        /// <summary>
        /// Starting value meaning nothing has been recorded. Merging it into any other value
        /// through AccumulateResult leaves that value unchanged.
        /// </summary>
        NoData,
        PassedAll,
        FailedAll,
        SomeFailedSomePassed,
    }

    public class DataListProcessLogic
    {
        /// <summary>
        /// Example: pass, pass, fail moves NoData to PassedAll, keeps PassedAll, then gives
        /// SomeFailedSomePassed, which no later outcome can leave. Values outside the enum match no
        /// case and stay as they are.
        /// </summary>
        static public void UpdateResult(ref DataListProcessResult current, bool itempassed)
        {
            if (itempassed == true)
            {
                switch (current)
                {
                    case DataListProcessResult.NoData: current = DataListProcessResult.PassedAll; break;
                    case DataListProcessResult.FailedAll: current = DataListProcessResult.SomeFailedSomePassed; break;
                    case DataListProcessResult.SomeFailedSomePassed: current = DataListProcessResult.SomeFailedSomePassed; break;
                    case DataListProcessResult.PassedAll: current = DataListProcessResult.PassedAll; break;
                }
            }
            else
            {
                switch (current)
                {
                    case DataListProcessResult.NoData: current = DataListProcessResult.FailedAll; break;
                    case DataListProcessResult.FailedAll: current = DataListProcessResult.FailedAll; break;
                    case DataListProcessResult.SomeFailedSomePassed: current = DataListProcessResult.SomeFailedSomePassed; break;
                    case DataListProcessResult.PassedAll: current = DataListProcessResult.SomeFailedSomePassed; break;
                }
            }
        }

        /// <summary>
        /// Merges whole summaries. PassedAll with FailedAll, either way round, becomes
        /// SomeFailedSomePassed, and a mixed result stays mixed whatever follows.
        /// </summary>
        static public void AccumulateResult(ref DataListProcessResult current, DataListProcessResult newresult)
        {
            switch (current)
            {
                // An empty running total simply adopts the incoming summary, NoData included.
                case DataListProcessResult.NoData: current = newresult; break;
                case DataListProcessResult.FailedAll:

                    if ((newresult == DataListProcessResult.SomeFailedSomePassed)
                       || (newresult == DataListProcessResult.PassedAll))
                        current = DataListProcessResult.SomeFailedSomePassed;

                    break;
                case DataListProcessResult.PassedAll:

                    if ((newresult == DataListProcessResult.SomeFailedSomePassed)
                        || (newresult == DataListProcessResult.FailedAll))
                        current = DataListProcessResult.SomeFailedSomePassed;

                    break;
                case DataListProcessResult.SomeFailedSomePassed: break;
            }


        }
    }
}
