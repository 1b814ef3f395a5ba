/*
 * Defines the XML-serialisable style data for a recorded data set. The settings hold the
 * arrangement, the palette size, the background choice and two colour palettes. A style sheet
 * holds those settings plus an ordered list of group styles, and each group style holds
 * per-channel display styles. The three-argument settings constructor fills both palettes from the
 * static default arrays, while the parameterless constructors leave data for XmlSerializer to
 * supply. GetKeyedOrDefaultGroup finds a group by key and falls back to the first group.
 */
using EldaRix.Collections;
using System;
using System.Linq;
using System.Windows.Media;
using System.Xml.Serialization;

namespace EldaRix.UX.Logging
{
  [XmlRoot( "RecordedDataSetStyleSheetSettings" )]
  public class RecordedDataSetStyleSheetSettings
  {
    [XmlAttribute( "arrange" )]
    public RecordedDataSheetInitialArrangement Arrangement { get; set; }
    [XmlAttribute( "palette" )]
    public RecordedDataSheetPaletteSize PaletteSize { get; set; }
    [XmlAttribute( "darkbackground" )]
    public bool DarkBackground { get; set; }

    [XmlArray( "DarkPalette" )]
    [XmlArrayItem( "Colour" )]
    public SerializableLinkedList<Color> DarkBackgroundPalette { get; set; }
    /// <summary>
    /// The light palette is serialised with XmlArray, like the dark palette.
    /// </summary>
    [XmlArray( "LightPalette" )]
    [XmlArrayItem( "Colour" )]
    public SerializableLinkedList<Color> LightBackgroundPalette { get; set; }

    public RecordedDataSetStyleSheetSettings()
    {
      // The parameterless constructor, also used by XmlSerializer, leaves both palettes empty,
      // since the serializer adds the saved colours to whatever the lists already hold.
      DarkBackgroundPalette = new SerializableLinkedList<Color>();
      LightBackgroundPalette = new SerializableLinkedList<Color>();
    }
    /// <summary>
    /// Copies the three options and then fills both palettes from the default arrays as they stand
    /// at the moment of the call.
    /// </summary>
    public RecordedDataSetStyleSheetSettings( RecordedDataSheetInitialArrangement arrange, RecordedDataSheetPaletteSize palette, bool darkbackground )
    {
      Arrangement = arrange;
      PaletteSize = palette;
      DarkBackground = darkbackground;
      makedefaultpalette();
    }

    /// <summary>
    /// Replaces both lists with new ones holding the default colours in array order, giving 16
    /// entries each with the arrays shown, and drops any colours held before.
    /// </summary>
    protected void makedefaultpalette()
    {
      DarkBackgroundPalette = new SerializableLinkedList<Color>();
      LightBackgroundPalette = new SerializableLinkedList<Color>();
      for ( int n = 0; n < DefaultDarkBackgroundPalette.Length; n++ )
        DarkBackgroundPalette.Add( DefaultDarkBackgroundPalette[n] );
      for ( int n = 0; n < DefaultLightBackgroundPalette.Length; n++ )
        LightBackgroundPalette.Add( DefaultLightBackgroundPalette[n] );
    }
    /// <summary>
    /// Public mutable static arrays. Changes affect every settings object created afterwards with
    /// the three-argument constructor.
    /// </summary>
    public static Color[] DefaultDarkBackgroundPalette = new Color[] {
      Colors.Red, Colors.Lime, Colors.Blue,
      Colors.Purple, Colors.Yellow, Colors.Cyan,
      Colors.Coral, Colors.Green, Colors.Teal,
      Colors.Orange, Colors.Olive, Colors.LightSteelBlue,
      Colors.Brown, Colors.Crimson, Colors.Goldenrod,
      Colors.Plum
    };
    public static Color[] DefaultLightBackgroundPalette = new Color[] {
      Colors.Red, Colors.Lime, Colors.Blue,
      Colors.Purple, Colors.Yellow, Colors.Cyan,
      Colors.Coral, Colors.Green, Colors.Teal,
      Colors.Orange, Colors.Olive, Colors.LightSteelBlue,
      Colors.Brown, Colors.Crimson, Colors.Goldenrod,
      Colors.Plum
    };


  }

  [XmlRoot( "RecordedDataSetStyleSheet" )]
  public class RecordedDataSetStyleSheet
  {
    [XmlElement( "Settings" )]
    public RecordedDataSetStyleSheetSettings Settings { get; set; }
    [XmlArray( "Groups" )]
    [XmlArrayItem( "Group" )]
    public Collections.SerializableLinkedList<RecordedEventGroupStyle> Groups { get; set; }

    /// <summary>
    /// Used for XmlSerializer; leaves Settings and Groups null.
    /// </summary>
    protected RecordedDataSetStyleSheet()
    {

    }

    /// <summary>
    /// Null settings are rejected, and the sheet starts with no groups.
    /// </summary>
    public RecordedDataSetStyleSheet( RecordedDataSetStyleSheetSettings settings )
    {
      if ( settings == null )
        throw new Exception( "RecordedDataSetStyleSheet() - null settings." );
      Settings = settings;
      Groups = new SerializableLinkedList<RecordedEventGroupStyle>();
    }

    /// <summary>
    /// Returns the group whose Key matches, and otherwise the first group, so a sheet with a single
    /// unkeyed group serves every key. For example, with groups "a" and "b", key "c" returns "a".
    /// It returns null only when Groups is empty.
    /// </summary>
    public RecordedEventGroupStyle GetKeyedOrDefaultGroup( string key )
    {
      var grp = getgroupwithkey( key );
      if ( grp != null )
        return grp;
      if ( Groups.Count > 0 )
        return Groups.First.Value;
      return null;
    }

    protected RecordedEventGroupStyle getgroupwithkey( string key )
    {
      // This uses string equality, so a null key matches a group whose Key is null, and the first
      // match in list order wins when keys repeat.
      var grps = Groups.Cast<RecordedEventGroupStyle>().Where( g => g.Key == key );
      if ( grps == null )
        return null;
      if ( grps.Count() < 1 )
        return null;
      return grps.First();
    }

  }

  [XmlRoot( "RecordedEventGroupStyle" )]
  public class RecordedEventGroupStyle
  {
    /// <summary>
    /// GetKeyedOrDefaultGroup matches groups on this value.
    /// </summary>
    [XmlAttribute( "key" )]
    public string Key { get; set; }
    [XmlAttribute( "height" )]
    public double? Height { get; set; }
    [XmlArray( "EventStyles" ), XmlArrayItem( "EventStyle" )]
    public SerializableLinkedList<RecordedChannelDisplayStyle> ChannelStyles { get; set; }

    /// <summary>
    /// ChannelStyles starts empty, so it is never null right after construction.
    /// </summary>
    public RecordedEventGroupStyle()
    {
      ChannelStyles = new SerializableLinkedList<RecordedChannelDisplayStyle>();
    }

  }



}
