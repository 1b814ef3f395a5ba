using EldaRix.Logging;
using EldaRix.UX.ViewModel;
using EldaRix.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EldaRix.UX.Logging
{
  /// <summary>
  /// Top view model for one recorded data set. It holds one child group view model for each group
  /// in the style sheet.
  /// </summary>
  public class RecordedDataSetViewModel: UXItemViewModel
  {
    // ====================================================================
    // STYLE

    protected RecordedDataSetStyleSheetSettings m_stylesheetsettings;
    /// <summary>
    /// The saved sheet if the data set has one, otherwise one built from the settings and the
    /// selected timelines.
    /// </summary>
    protected RecordedDataSetStyleSheet m_stylesheet;

    // ====================================================================
    // OTHER DATA MEMBERS

    protected LinkedList<RecordedTimeline> m_selectedtimelines;

    // ====================================================================
    // CONTROLLED ACCESS TO THE MODEL

    public RecordedDataSet Model { get; protected set; }

    // ====================================================================
    // CONSTRUCTORS

    public RecordedDataSetViewModel( RecordedDataSet data, RecordedDataSetStyleSheetSettings defaultstylesettings )
    {
      // With no selection given, every timeline in the data set is plotted.
      create( data, defaultstylesettings, data.AllTimelines );
    }
    public RecordedDataSetViewModel( RecordedDataSet data, RecordedDataSetStyleSheetSettings defaultstylesettings, LinkedList<RecordedTimeline> selectedtimelines )
    {
      create( data, defaultstylesettings, selectedtimelines );
    }

    protected void create( RecordedDataSet data, RecordedDataSetStyleSheetSettings defaultstylesettings, LinkedList<RecordedTimeline> selectedtimelines )
    {
      // All three are needed: build and createstylesheet use them without checking again.
      if ( data == null || defaultstylesettings == null || selectedtimelines == null )
        throw new Exception( "RecordedDataSetViewModel() - no data and/or style sheet settings and/or selected timelines." );
      Model = data;
      m_stylesheetsettings = defaultstylesettings;
      m_selectedtimelines = selectedtimelines;
      // Must come last, because build reads Model, the settings and the selection set just above.
      build();
    }

    protected void build()
    {
      //? Is there a default style sheet in this data set?
      m_stylesheet = Model.ReadXmlFile<RecordedDataSetStyleSheet>( RecordedDataSet.DefaultStyleSheetFilename );
      //? In not then create a default based on what we were given
      if ( m_stylesheet == null )
      {
        // The settings only matter here. A sheet loaded from file keeps its own groups and
        // colours.
        m_stylesheet = createstylesheet();
      }
      if ( m_stylesheet == null )
        throw new Exception( "RecordedDataSetViewModel() - cannot continue without a style sheet." );
      //! For each style group in the sheet create a corresponding graphable group in the GUI
      for ( var eg = m_stylesheet.Groups.First; eg != null; eg = eg.Next )
      {
        var recordedchannelgroupvm = new RecordedChannelGroupViewModel( this, eg.Value );
        // Groups appear in the same order as in the sheet.
        Children.Add( recordedchannelgroupvm );
      }
    }

    /// <summary>
    /// Builds a sheet from the settings: one group in overlaid mode, otherwise one group per
    /// distinct channel key, each holding a style for every channel of every selected timeline.
    /// </summary>
    protected RecordedDataSetStyleSheet createstylesheet()
    {
      //? Start by initialising the sheet with the default settings
      var sheet = new RecordedDataSetStyleSheet( m_stylesheetsettings );
      //? Create a linked list of the channel keys in the timelines we are plotting
      var channelkeys = new LinkedList<string>();
      // Keys are collected once each, in first-seen order, so a channel shared by several
      // timelines gives a single group.
      for ( var tl = m_selectedtimelines.First; tl != null; tl = tl.Next )
      {
        for ( var cd = tl.Value.Channels.First; cd != null; cd = cd.Next )
        {
          if ( !channelkeys.Contains( cd.Value.Key ) )
          {
            channelkeys.AddLast( cd.Value.Key );
          }
        }
      }
      //! Determine the groups that we need
      //? If we are thinking about an overlaid startup presentation then we need one
      //? group containing evey single channel
      if ( m_stylesheetsettings.Arrangement == RecordedDataSheetInitialArrangement.Overlaid )
      {
        // This group has no key, so no lookup by key matches it. Every channel then falls through
        // to this first group.
        var recchanlgrp = new RecordedEventGroupStyle();
        sheet.Groups.Add( recchanlgrp );
      }
      //? If we are thinking about an one-channel-per group presentation so we need a number of groups
      else
      {
        for ( var ck = channelkeys.First; ck != null; ck = ck.Next )
        {
          var recchanlgrp = new RecordedEventGroupStyle();
          recchanlgrp.Key = ck.Value;
          sheet.Groups.Add( recchanlgrp );
        }
      }

      //? We have three possiblleparttern sheets depending on the pallete size in the settings
      var maxcolours = 0;
      switch ( m_stylesheetsettings.PaletteSize )
      {
        // Only the first maxcolours palette entries are used. A palette shorter than this makes
        // ElementAt throw.
        case RecordedDataSheetPaletteSize.EightColour:
          maxcolours = 8;
          break;
        case RecordedDataSheetPaletteSize.SixteenColour:
          maxcolours = 16;
          break;
        // Any other palette size uses six colours.
        default:
          maxcolours = 6;
          break;
      }
      //? This palette currently being determined
      var colourpallette = m_stylesheetsettings.DarkBackground ? m_stylesheetsettings.DarkBackgroundPalette : m_stylesheetsettings.LightBackgroundPalette;

      //! Now iterate over the timelines and their channels, and decide the display parameters of the channels
      var timelineindex = 0;
      // channelcount is counted but not read.
      var channelcount = 0;
      for ( var ti = m_selectedtimelines.First; ti != null; ti = ti.Next )
      {
        //! For each timeline iterate over its channels
        for ( var cd = ti.Value.Channels.First; cd != null; cd = cd.Next )
        {
          //! Get the group this graph is likely to me in
          var eventgroup = sheet.GetKeyedOrDefaultGroup( cd.Value.Key );
          // Null only when the sheet has no groups, for example no channels in separate mode. Such
          // channels get no style.
          if ( eventgroup != null )
          {
            //! Create the display style for this channel
            var cds = new RecordedChannelDisplayStyle( cd.Value.Key, timelineindex );
            //? Colour this graph
            //? If we have an overlaid graph then index the colour by the total size
            //? of all groups otherwise it's indexed by the current group size
            var groupindex = sheet.Groups.IndexOf( eventgroup );
            // Colour index is the group position plus the channels already in that group. Separate
            // mode: the second channel in group 3 gives 3+1=4. Overlaid mode: group 0, so the 10th
            // channel gives 9.
            var grouptotal = groupindex + eventgroup.ChannelStyles.Count;
            // Worked number: with 8 colours, index 9 wraps to colour 1.
            cds.Colour = colourpallette.ElementAt( grouptotal % maxcolours );
            // In overlaid mode, channels after the first maxcolours are kept but not graphed, so
            // no colour is repeated on one chart.
            if ( ( m_stylesheetsettings.Arrangement == RecordedDataSheetInitialArrangement.Overlaid ) &&
              ( grouptotal >= maxcolours ) )
              cds.DisplayMode = RecordedChannelDisplayMode.NotGraphed;
            //? Add the channel display style
            eventgroup.ChannelStyles.Add( cds );
          }
          channelcount++;
        }
        timelineindex++;
      }
      //! Return the generated sheet
      return sheet;
    }

  }

  /// <summary>
  /// View model for one style group. Its children are the channels that still resolve to a timeline
  /// and a channel definition.
  /// </summary>
  public class RecordedChannelGroupViewModel: UXItemViewModel
  {
    protected RecordedDataSetViewModel m_dataset
    {
      get
      {
        // Null if the parent is not a data set view model; build would then fail.
        return Parent as RecordedDataSetViewModel;
      }
    }
    protected RecordedEventGroupStyle m_groupstyle;

    public ViewModelProperty<RecordedChannelViewModel> LeftAxisChannel { get; protected set; }
    public ViewModelProperty<RecordedChannelViewModel> RightAxisChannel { get; protected set; }

    public RecordedChannelGroupViewModel( RecordedDataSetViewModel parent, RecordedEventGroupStyle groupstyle )
      : base( parent )
    {
      if ( groupstyle == null )
        throw new Exception( "RecordedChannelGroupViewModel() - cannot create view model for group if no style." );
      m_groupstyle = groupstyle;
      build();
    }

    protected void build()
    {
      for ( var channelstyle = m_groupstyle.ChannelStyles.First; channelstyle != null; channelstyle = channelstyle.Next )
      {
        //! Get the timeline from the parents underlying model
        var timeline = m_dataset.Model.FirstGroup.GetTimeline( channelstyle.Value.TimelineIndex );
        //! If this is a valid timeline then get the channel defintion
        if ( timeline != null )
        {
          // Styles from a saved sheet may name channels that are missing; those are skipped
          // quietly.
          var channeldefinition = timeline.GetChannelDefinition( channelstyle.Value.Key );
          //! If the channel exists then make a view model for it
          if ( channeldefinition != null )
          {
            var recordedchannelvm = new RecordedChannelViewModel( this, channeldefinition, channelstyle.Value );
            Children.Add( recordedchannelvm );
          }
        }
      }
    }

  }

  /// <summary>
  /// View model for one graphed channel. It exposes the title, line style and fixed axis range from
  /// the channel and its display style.
  /// </summary>
  public class RecordedChannelViewModel: UXItemViewModel
  {
    protected RecordedChannelDefinition m_model;
    protected RecordedChannelDisplayStyle m_style;

    public ViewModelProperty<string> DisplayTitle { get; protected set; }
    protected string m_displaytitle
    {
      get
      {
        // A title set by the user or the sheet takes priority over the channel's own title.
        if ( m_style.Title != null )
          return m_style.Title;
        var chantitle = m_model.Channel.Identity[GlobalIdentityFilterKey].Title;
        if ( m_style.TimelineIndex == 0 )
          return chantitle;
        // For timelines after the first, a 1-based marker is added. Index 2 gives "Speed [3]".
        return string.Format( "{0} [{1}]", chantitle, m_style.TimelineIndex + 1 );
      }
      set
      {
        // Setting a title stores it in the style, so it outlives this view model and overrides the
        // built title.
        m_style.Title = value;
      }
    }

    public ViewModelProperty<Chart2d.LineProperties> LineTemplate { get; protected set; }
    public ViewModelProperty<double> AxisStart { get; protected set; }
    public ViewModelProperty<double> AxisEnd { get; protected set; }

    public RecordedChannelViewModel( RecordedChannelGroupViewModel parent, RecordedChannelDefinition model, RecordedChannelDisplayStyle displaystyle )
      : base( parent )
    {
      // Only parent and style are checked; a null model fails later when the title or axis is
      // read.
      if ( parent == null )
        throw new Exception( "RecordedChannelViewModel() - null model." );
      if ( displaystyle == null )
        throw new Exception( "RecordedChannelViewModel() - style for channel or event missing." );
      m_model = model;
      m_style = displaystyle;
      DisplayTitle = AddProperty<string>( () => DisplayTitle, () => m_displaytitle, ( string n ) => { m_displaytitle = n; } );
      LineTemplate = AddProperty<Chart2d.LineProperties>( () => LineTemplate, () => m_style.LineTemplate, ( Chart2d.LineProperties n ) => { m_style.LineTemplate = n; } );
      // The axis range is read-only and comes from the channel's static display limits.
      AxisStart = AddProperty<double>( () => AxisStart, () => m_model.Channel.StaticDisplayMinimum, null );
      AxisEnd = AddProperty<double>( () => AxisEnd, () => m_model.Channel.StaticDisplayMaximum, null );
    }
  }



}
