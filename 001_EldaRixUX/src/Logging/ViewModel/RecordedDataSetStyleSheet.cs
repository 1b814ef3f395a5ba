/*
 * Holds display style choices and a style sheet that can be saved and loaded with XmlSerializer.
 * The settings carry the arrangement, palette size, background choice and a dark and a light
 * colour list, and the three-argument constructor fills both lists from the static defaults. The
 * style sheet's Create groups each selected timeline's channels into strip styles, one channel
 * style per channel, and each channel style records its channel's key and timeline id as XML
 * attributes. Back-references marked XmlIgnore are not restored on loading; PostRead sets a
 * channel style's Parent again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using EldaRix.Collections;
using EldaRix.Logging;

namespace EldaRix.UX.Logging.ViewModel
{
    [XmlRoot("RecordedDataSetViewModelSettings")]
    public class RecordedDataSetStyleSettings
    {
        /// <summary>
        /// Each settings instance built with the three-argument constructor copies these values into
        /// its own lists, so editing an instance's palette leaves the defaults untouched. Editing
        /// these arrays affects only instances built afterwards.
        /// </summary>
        public static uint[] DefaultDarkBackgroundPalette = 
        {
              0xFFFF0000, //Red
              0xFF00FF00, //Lime
              0xFF0000FF, //Blue
              0xFF800080, //Purple
              0xFFFFFF00, //Yellow
              0xFF00FFFF, //Aqua
              0xFFFF7F50, //Coral
              0xFF008000, //Green
              0xFF008080, //Teal
              0xFFFFA500, //Orange
              0xFF808000, //Olive
              0xFFB0C4DE, //Light Steel Blue
              0xFFA52A2A, //Brown
              0xFFDC1433, //Crimson
              0xFFDAA520, //Goldenrod
              0xFFDDA0DD, //Plum
        };

        /// <summary>
        /// Holds the same sixteen entries in the same order as the dark defaults, and is copied
        /// into LightBackgroundPalette in the same way.
        /// </summary>
        public static uint[] DefaultLightBackgroundPalette =
        {
              0xFFFF0000, //Red
              0xFF00FF00, //Lime
              0xFF0000FF, //Blue
              0xFF800080, //Purple
              0xFFFFFF00, //Yellow
              0xFF00FFFF, //Aqua
              0xFFFF7F50, //Coral
              0xFF008000, //Green
              0xFF008080, //Teal
              0xFFFFA500, //Orange
              0xFF808000, //Olive
              0xFFB0C4DE, //Light Steel Blue
              0xFFA52A2A, //Brown
              0xFFDC1433, //Crimson
              0xFFDAA520, //Goldenrod
              0xFFDDA0DD, //Plum
        };

        /// <summary>
        /// Decides, here in Create and in the layout view model, whether each new channel key gets
        /// its own strip.
        /// </summary>
        [XmlAttribute("arrange")]
        public RecordedDataSetStyleInitialArrangement Arrangement { get; set; }

        [XmlAttribute("palette")]
        public RecordedDataSetStylePaletteSize PaletteSize { get; set; }

        [XmlAttribute("darkbackground")]
        public bool DarkBackground { get; set; }

        [XmlArray("DarkPalette"), XmlArrayItem("Colour")]
        public SerializableLinkedList<uint> DarkBackgroundPalette { get; set; }

        [XmlArray("LightPalette"), XmlArrayItem("Colour")]
        public SerializableLinkedList<uint> LightBackgroundPalette { get; set; }

        /// <summary>
        /// The parameterless constructor gives XmlSerializer something to build. The defaults are
        /// Strip arrangement, a light background and the sixteen-colour palette size. Both palettes
        /// start empty, since XmlSerializer adds the saved colours to whatever the lists hold.
        /// </summary>
        public RecordedDataSetStyleSettings()
        {
            Arrangement = RecordedDataSetStyleInitialArrangement.Strip;
            DarkBackground = false;
            PaletteSize = RecordedDataSetStylePaletteSize.SixteenColour;
            DarkBackgroundPalette = new SerializableLinkedList<uint>();
            LightBackgroundPalette = new SerializableLinkedList<uint>();
        }

        /// <summary>
        /// Builds settings from explicit choices and gives each palette its own copy of the static
        /// defaults through makedefaultpalette.
        /// </summary>
        public RecordedDataSetStyleSettings(RecordedDataSetStyleInitialArrangement arrange,
                RecordedDataSetStylePaletteSize palette, bool darkbackground)
        {
            Arrangement = arrange;
            PaletteSize = palette;
            DarkBackground = darkbackground;
            makedefaultpalette();
        }

        /// <summary>
        /// Replaces both lists before copying, so calling it again resets any edited colours
        /// instead of appending a second set.
        /// </summary>
        protected void makedefaultpalette()
        {
            DarkBackgroundPalette = new SerializableLinkedList<uint>();
            LightBackgroundPalette = new SerializableLinkedList<uint>();
            for (int i = 0; i < DefaultDarkBackgroundPalette.Length; i++)
            {
                DarkBackgroundPalette.Add(DefaultDarkBackgroundPalette[i]);
            }
            for (int i = 0; i < DefaultLightBackgroundPalette.Length; i++)
            {
                LightBackgroundPalette.Add(DefaultLightBackgroundPalette[i]);
            }
        }
    }

    [XmlRoot("RecordedDataSetStyleSheet")]
    public class RecordedDataSetStyleSheet
    {
        [XmlElement("InitialSettings")]
        public RecordedDataSetStyleSettings InitialSettings { get; set; }

        [XmlArray("StripStyles"), XmlArrayItem("StripStyle")]
        public SerializableLinkedList<RecordedDataSetStripStyle> StripStyles { get; set; }

        /// <summary>
        /// Used by XmlSerializer. StripStyles stays null here until it is assigned or until Clear
        /// or Create runs.
        /// </summary>
        public RecordedDataSetStyleSheet()
        {
            InitialSettings = new RecordedDataSetStyleSettings();
        }

        /// <summary>
        /// Rejects null settings and starts with an empty strip list.
        /// </summary>
        public RecordedDataSetStyleSheet(RecordedDataSetStyleSettings settings)
        {
            if (settings == null)
            {
                throw new Exception("RecordedDataSetStyleSheet() - Must supply initial settings.");
            }
            InitialSettings = settings;
            Clear();
        }

        public void Clear()
        {
            StripStyles = new SerializableLinkedList<RecordedDataSetStripStyle>();
        }

        /// <summary>
        /// Rebuilds the strip styles from scratch and returns false only for a null list. A channel
        /// whose key is already in a strip style joins the first such strip. Otherwise a new strip
        /// is made when none exist yet or the arrangement is Strip, and in every other case the
        /// channel goes on the first strip. Under Overlaid, all new keys therefore share one strip.
        /// For example, under Strip, timelines with keys A,B and A,C give three strips: {A,A}, {B}
        /// and {C}.
        /// </summary>
        public bool Create(LinkedList<RecordedTimeline> selectedtimelines)
        {
            Clear();
            if (selectedtimelines == null)
            {
                return false;
            }
            for (LinkedListNode<RecordedTimeline> node = selectedtimelines.First; node != null; node = node.Next)
            {
                for (LinkedListNode<RecordedChannelDefinition> cnode = node.Value.Channels.First; cnode != null; cnode = cnode.Next)
                {
                    RecordedDataSetStripStyle stripstyle = getstripstyleforchannel(cnode.Value.Key);
                    if (stripstyle == null)
                    {
                        if ((StripStyles.Count == 0)
                                || (InitialSettings.Arrangement == RecordedDataSetStyleInitialArrangement.Strip))
                        {
                            stripstyle = new RecordedDataSetStripStyle(this);
                            StripStyles.AddLast(stripstyle);
                        }
                        else
                        {
                            stripstyle = StripStyles.First.Value;
                        }
                    }
                    RecordedDataSetChannelStyle chanstyle = new RecordedDataSetChannelStyle(stripstyle, cnode.Value);
                    stripstyle.AddChannelStyle(chanstyle);
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the first strip style, in list order, that holds a channel style with this key,
        /// or null if there is none.
        /// </summary>
        protected RecordedDataSetStripStyle getstripstyleforchannel(string key)
        {
            for (LinkedListNode<RecordedDataSetStripStyle> node = StripStyles.First; node != null; node = node.Next)
            {
                if (node.Value.ContainsChannel(key))
                {
                    return node.Value;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// One strip's group of channel styles. Parent is XmlIgnore'd, so a loaded strip has no Parent,
    /// and the protected constructor leaves ChannelStyles null until it is assigned.
    /// </summary>
    [XmlRoot("RecordedDataSetStripStyle")]
    public class RecordedDataSetStripStyle
    {
        [XmlIgnore]
        public RecordedDataSetStyleSheet Parent { get; protected set; }

        [XmlArray("Channels"), XmlArrayItem("Channel")]
        public SerializableLinkedList<RecordedDataSetChannelStyle> ChannelStyles { get; set; }

        protected RecordedDataSetStripStyle() { }

        public RecordedDataSetStripStyle(RecordedDataSetStyleSheet parent)
        {
            if (parent == null)
            {
                throw new Exception("RecordedDataSetStripStyle() - Must supply parent.");
            }
            Parent = parent;
            ChannelStyles = new SerializableLinkedList<RecordedDataSetChannelStyle>();
        }

        /// <summary>
        /// True when at least one channel style's Key equals key by exact, case-sensitive string
        /// comparison.
        /// </summary>
        public bool ContainsChannel(string key)
        {
            var members = from RecordedDataSetChannelStyle e in ChannelStyles where e.Key == key select e;
            if (members == null)
            {
                return false;
            }
            if (members.Count() < 1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A null style is ignored. Duplicates are not checked, so the same key can appear more
        /// than once.
        /// </summary>
        public void AddChannelStyle(RecordedDataSetChannelStyle style)
        {
            if (style == null)
            {
                return;
            }
            ChannelStyles.AddLast(style);
        }

        public void AssignColours(RecordedDataSetStyleSettings settings, int startvalue)
        {
            if (settings == null)
            {
                return;
            }
            for (LinkedListNode<RecordedDataSetChannelStyle> node = ChannelStyles.First; node != null; node = node.Next)
            {
            }
        }
    }

    /// <summary>
    /// Links one recorded channel to a strip. Only Key, TimelineId and Colour are written to XML;
    /// the rest are live references set by the constructor or PostRead.
    /// </summary>
    [XmlRoot("RecordedDataSetChannelStyle")]
    public class RecordedDataSetChannelStyle
    {
        [XmlAttribute("key")]
        public string Key { get; set; }

        [XmlAttribute("timeline")]
        public Guid TimelineId { get; set; }

        [XmlAttribute("colour")]
        public int Colour { get; set; }

        [XmlIgnore]
        public RecordedDataSetStripStyle Parent { get; protected set; }

        /// <summary>
        /// Reads through Parent, so it throws NullReferenceException while Parent is unset, as on a
        /// freshly loaded channel style before PostRead.
        /// </summary>
        [XmlIgnore]
        public RecordedDataSetStyleSheet Root
        {
            get { return Parent.Parent; }
        }

        [XmlIgnore]
        public RecordedChannelDefinition Channel { get; protected set; }

        [XmlIgnore]
        public RecordedTimeline Timeline { get; protected set; }

        protected RecordedDataSetChannelStyle() { }

        /// <summary>
        /// Requires a channel whose Parent timeline is set, because both the timeline and its Id
        /// are taken from channel.Parent.
        /// </summary>
        public RecordedDataSetChannelStyle(RecordedDataSetStripStyle parent, RecordedChannelDefinition channel)
        {
            if (parent == null)
            {
                throw new Exception("RecordedDataSetChannelStyle() - Must supply parent.");
            }
            if (channel == null)
            {
                throw new Exception("RecordedDataSetChannelStyle() - Must supply channel.");
            }
            Parent = parent;
            Channel = channel;
            TimelineId = channel.Parent.Id;
            Timeline = channel.Parent;
            Key = channel.Key;
        }

        /// <summary>
        /// Restores only Parent after loading. Channel and Timeline stay unset, and Key and
        /// TimelineId are left to identify them.
        /// </summary>
        public void PostRead(RecordedDataSetStripStyle parent)
        {
            if (parent == null)
            {
                throw new Exception("RecordedDataSetChannelStyle.PostRead() - Must supply parent.");
            }
            Parent = parent;
        }
    }
}
