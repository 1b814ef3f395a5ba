/*
 * Holds the options for a logger report as settable properties. The constructor gives every option
 * a default except StartDateTime and EndDateTime, which stay null.
 */
namespace EldaRix.Logging.Onboard
{
    public class Type3LoggerReportSettings
    {
        public Type3LoggerDateTimeReportType DateTimeType { get; set; }

        public Type3LoggerAddressReportType AddressType { get; set; }

        public Type3LoggerReportRowLimit RowLimit { get; set; }

        public bool FillIntermediate { get; set; }

        public bool ShowAsRaw { get; set; }

        public System.DateTime? StartDateTime { get; set; }

        public System.DateTime? EndDateTime { get; set; }

        public bool IsDebugMode { get; set; }

        public bool OutputRawFiles { get; set; }

        /// <summary>
        /// The defaults are ISO date/time, file-and-offset addresses, a Million row limit,
        /// intermediate filling and raw file output on, and raw display and debug mode off.
        /// </summary>
        public Type3LoggerReportSettings()
        {
            DateTimeType = Type3LoggerDateTimeReportType.ISODateTimeFormat;
            AddressType = Type3LoggerAddressReportType.FileAndOffset;
            RowLimit = Type3LoggerReportRowLimit.Million;
            FillIntermediate = true;
            ShowAsRaw = false;
            IsDebugMode = false;
            OutputRawFiles = true;
        }
    }
}
