/*
 * Presents one Type3LoggerSpan to the user interface as a view model. The constructor stores the
 * span and registers six properties through AddProperty, each pairing the property with a lambda
 * that reads the matching member of Source.
 */
using EldaRix.ViewModel;
using System;

namespace EldaRix.Logging.Onboard
{
    public class Type3LoggerSpanViewModel : ViewModelBase
    {
        public Type3LoggerSpan Source { get; protected set; }

        public ViewModelProperty<UInt32> Session { get; protected set; }

        public ViewModelProperty<string> StartDateTimeString { get; protected set; }

        public ViewModelProperty<string> StartEventText { get; protected set; }

        public ViewModelProperty<string> SizeString { get; protected set; }

        public ViewModelProperty<string> EstimatedEndDateTimeString { get; protected set; }

        public ViewModelProperty<string> EstimatedDurationString { get; protected set; }

        public Type3LoggerSpanViewModel(Type3LoggerSpan source)
        {
            if (source == null)
            {
                // A null span is refused here because each getter lambda below reads Source. The
                // single string argument becomes the exception's parameter name.
                throw new ArgumentNullException("Source null.");
            }

            Source = source;

            // The getter lambdas read Source when they run, not at registration, so they follow
            // whatever Source holds at that time.
            Session = AddProperty(() => Session, () => Source.Session, null);

            StartDateTimeString = AddProperty(() => StartDateTimeString, () => Source.StartDateTimeString, null);

            StartEventText = AddProperty(() => StartEventText, () => Source.StartEventText, null);

            SizeString = AddProperty(() => SizeString, () => Source.SizeString, null);

            EstimatedEndDateTimeString = AddProperty(() => EstimatedEndDateTimeString, () => Source.EstimatedEndDateTimeString, null);

            EstimatedDurationString = AddProperty(() => EstimatedDurationString, () => Source.EstimatedDurationString, null);
        }
    }
}
