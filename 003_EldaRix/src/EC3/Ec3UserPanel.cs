using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

using EldaRix.Collections;

namespace EldaRix.EC3
{
   /// <summary>
   /// A user item is a visual element in a user panel that performs an action
   /// related to a ECU data item. Typical examples would be switches, gauges and tables.
   /// The item may have multiple visual conditions if it is to appear differently in
   /// different circumstances. This is typically the case for selectors, which change their
   /// labels depending on the displayed value.
   /// </summary>
   [XmlRoot("Ec3UserItem")]
   public class Ec3UserItem : Ec3DocumentNamedElement, IEc3BindingSource
   {
      /// <summary>
      /// Keywords that can be used to group items in various panels.
      /// </summary>
      [XmlElement("Membership")]
      public Ec3KeywordList KeywordList;

      /// <summary>
      /// Describes the type of item that is being modelled. This will be the determinant in
      /// the identity of the appearance and functionality, and the number of input axes required
      /// to define the output conditions.
      /// </summary>
      [XmlAttribute("type")]
      public Ec3UserItemType UserItemType { get; set; }

      /// <summary>
      /// Color to be applied to highlighted changes in a user item. The highlight value field
      /// values should be passed in as an ARGB (32-bit,a=255) integer as per System.Drawing.Color. It can read as
      /// PC32 raw (FF0000FF) or as a string in reversed order (FF:RR:GG:BB), e.g. 0xFF0000FF looks BLUE.
      /// </summary>
      [XmlElement("HighlightColour")]
      public uint? HighlightColour;

      /// <summary>
      /// Color applied to 2nd level highlight items, such as to indicate that a
      /// table cell has a prediction greater than 0, though not necessarily equal to 1.
      /// </summary>
      [XmlElement("SecondaryColour")]
      public uint? SecondaryColour;

      /// <summary>
      /// Indicates that this user item can/should be accessed.
      /// </summary>
      [XmlAttribute("browsable")]
      public bool Browsable { get; set; }

      /// <summary>
      /// The contents of the user item must be defined by either a variable, or a virtual variable, if a bitwise operator is required.
      /// </summary>
      [XmlElement("Source")]
      public Ec3Binding Source { get; set; }

      /// <summary>
      /// pings user itemvariable value with an alternate definition
      /// </summary>
      [XmlElement("AltDef")]
      public bool? AltDefinition;

      /// <summary>
      /// Conditions that change the appearance or behaviour of this user item.
      /// </summary>
      [XmlArray("Conditions")]
      [XmlArrayItem("Condition")]
      public SerializableLinkedList<Ec3UserItemCondition> Conditions;

      /// <summary>
      /// Binding supplying the safe default for the source data.
      /// </summary>
      [XmlElement("SafeDataDefault")]
      public Ec3Binding SafeDataDefaultSource;

      /// <summary>
      /// Wrapper to access Source from IEc3BindingSource interface
      /// </summary>
      [XmlIgnore]
      public Ec3DataItem DataItem
      {
         get
         {
            if (Source == null)
               return null;
            return Source.SourceDataItem;
         }
         set
         {
            if (value == null)
            {
               Source = null;
            }
            else
            {
               // Assigning a data item always wraps it in a new binding on this item's root, so
               // any other settings on the old Source binding are lost.
               Source = new Ec3Binding(m_root, value);
            }
         }
      }

      /// <summary>
      /// The output axis is the region where the results of the user panel appear.
      /// It might be a <c>GaugeFace</c> or a <c>SelectorGroup</c> or <c>RealAxis</c> visual item.
      /// For Switch and Slider user items, the output axis is not visual, but defines the
      /// behaviour of the activation of the switch or validation of the scrolling motion,
      /// with movements perceptible by the user.
      /// </summary>
      [XmlElement("OutputAxis")]
      public Ec3RealAxis OutputAxis { get; set; }

      /// <summary>
      /// The first input axis is specified only for Table types. This is the precursor to live monitoring.
      /// </summary>
      [XmlElement("FirstInputAxis")]
      public Ec3TableAxis FirstInputAxis { get; set; }

      /// <summary>
      /// The second input axis is specified for Table3d and Table4d types.
      /// </summary>
      [XmlElement("SecondInputAxis")]
      public Ec3TableAxis SecondInputAxis { get; set; }

      /// <summary>
      /// The third input axis is specified for Table4d types.
      /// </summary>
      [XmlElement("ThirdInputAxis")]
      public Ec3TableAxis ThirdInputAxis { get; set; }

      /// <summary>
      /// Wrapper for testing FirstInputAxis.
      /// </summary>
      [XmlIgnore]
      public bool HasFirstInputAxis
      {
         get
         {
            if( FirstInputAxis == null)
               return false;
            return true;
         }
      }
      /// <summary>
      /// Wrapper for testing SecondInputAxis.
      /// </summary>
      [XmlIgnore]
      public bool HasSecondInputAxis
      {
         get
         {
            if( SecondInputAxis == null)
               return false;
            return true;
         }
      }
      /// <summary>
      /// Wrapper for testing ThirdInputAxis.
      /// </summary>
      [XmlIgnore]
      public bool HasThirdInputAxis
      {
         get
         {
            if( ThirdInputAxis == null)
               return false;
            return true;
         }
      }

      /// <summary>
      /// A E3 User Item is Virtual if the source data item is a virtual item
      /// </summary>
      [XmlIgnore]
      public bool IsVirtual
      {
         get
         {
            if (Source == null)
            {
               return false;
            }
            if (Source.SourceType != Ec3BindingType.VirtualItem)
            {
               return false;
            }
            return true;
         }
      }

      [XmlIgnore]
      public Ec3UserItemSourceType SourceType
      {
         get
         {
            if (Source == null)
               return Ec3UserItemSourceType.None;
            switch (Source.SourceType)
            {
               case Ec3BindingType.DataItem:
                  return Ec3UserItemSourceType.DataItem;
               case Ec3BindingType.Bitfield:
                  return Ec3UserItemSourceType.Bitfield;
               case Ec3BindingType.VirtualItem:
                  return Ec3UserItemSourceType.Virtual;
            }
            return Ec3UserItemSourceType.None;
         }
      }

      /// <summary>
      /// Channels represent a single integer or floating point value that is scaled and tied to user-interface
      /// input and output.
      /// </summary>
      [XmlIgnore]
      public bool IsChannel
      {
         get
         {
            if (UserItemType != Ec3UserItemType.Channel)
            {
               return false;
            }
            return true;
         }
      }
      /// <summary>
      /// Parameterless constructor for serialization. This should not be called directly by users of the library
      /// </summary>
      public Ec3UserItem() //constructor for serialization
      { }

      /// <summary>
      /// Generic constructor for user construction
      /// </summary>
      /// <param name="root"></param>
      /// <param name="key"></param>
      /// <param name="type"></param>
      /// <param name="title"></param>
      /// <param name="maindata"></param>
      public Ec3UserItem( Ec3Document root, string key, Ec3UserItemType type, string title, Ec3DataItem maindata) : base( root, key)
      {
         UserItemType = type;
         Identity = new Ec3Identity( root, title);

         // A binding is created even when maindata is null, so Source is never null for items made
         // through this constructor.
         Source = new Ec3Binding( root, maindata);
         Browsable = true;
         OutputAxis = new Ec3RealAxis( root);

         Conditions = new SerializableLinkedList<Ec3UserItemCondition>();

         // The input axes nest by table type: Table2d gets one, Table3d two and Table4d three.
         // Every other type gets none.
         if( type == Ec3UserItemType.Table2d || type == Ec3UserItemType.Table3d || type == Ec3UserItemType.Table4d)
            FirstInputAxis = new Ec3TableAxis( root);

         if( type == Ec3UserItemType.Table3d || type == Ec3UserItemType.Table4d)
            SecondInputAxis = new Ec3TableAxis( root);

         if( type == Ec3UserItemType.Table4d)
            ThirdInputAxis = new Ec3TableAxis( root);
      }

      /// <summary>
      /// Called by <c>Ec3Document</c> classes after XML-deserialization.
      /// </summary>
      /// <param name="root">Document that has been deserialized</param>
      public override void PostRead(Ec3Document root)
      {
         // -------------- update values etc ------------
         m_root = root;

         if (Source != null)
            Source.PostRead(root);

         if( OutputAxis != null)
            OutputAxis.PostRead( root);
         if( FirstInputAxis != null)
            FirstInputAxis.PostRead( root);
         if( SecondInputAxis != null)
            SecondInputAxis.PostRead( root);
         if( ThirdInputAxis != null)
            ThirdInputAxis.PostRead( root);

         // Conditions is null-checked here because deserialization may leave it null.
         // GetDescendantDataItemsForPresentation applies the same check.
         if( Conditions != null)
            for( LinkedListNode<Ec3UserItemCondition> ic = Conditions.First; ic != null; ic = ic.Next)
            ic.Value.PostRead( root);
      }

      public bool IsTextBased
      {
         get{
                  // Text presentation needs both an Auto or Text format and a state map. Throws if
                  // OutputAxis is null.
                  if( OutputAxis.DefaultDataFormat != Ec3DataFormat.Auto && OutputAxis.DefaultDataFormat != Ec3DataFormat.Text)
                     return false;
                  if( OutputAxis.StateMap == null)
                     return false;
                  return true;
               }
      }

      /// <summary>
      /// Some user items have a simple default unit that is independent of conditions.
      /// This is exposed as a convenience method.
      /// </summary>
      public string DefaultUnitSymbol
      {
         get {
                  if( OutputAxis == null)
                     return null;
                  // Without a scale there is no unit, so this returns null rather than an empty
                  // symbol.
                  if( !OutputAxis.IsScalingDefined)
                     return null; 
                  return OutputAxis.Scaling.Unit.Symbol;
              }
      }

      /// <summary>
      /// Some data item types are primitive or compound, and others are arrays.
      /// This value indicates the number of cells that data consists of [1-65536]
      /// if it is valid and is taken as a part of checking its legibility.
      /// </summary>
      [XmlIgnore]
      public int NumberCells
      {
         get{
               // Virtual sources are not supported and always throw. For other bindings, DataItem
               // can still be null (a bitfield, a constant or an absent Source), which throws
               // before reaching the data item.
               if( IsVirtual == false)
                  return DataItem.NumberCells;
               throw new Exception( "Not implemented for virtual variables yet.");
            }
      }

      /// <summary>
      /// Some data item types are primitive or compound, and others are arrays.
      /// This value indicates the number of bytes that data consists of. Some types
      /// have both unsigned and signed equivalents, and this is not reflected in the length.
      /// </summary>
      [XmlIgnore]
      public int NumberBytes
      {
         get{
               if( IsVirtual == false)
                  return DataItem.NumberBytes;
               throw new Exception( "Not implemented for virtual variables yet.");
            }
      }

      /// <summary>
      /// wrapper for Width
      /// </summary>
      [XmlIgnore]
      public int Width
      {
         get{ 
               // Throws if Source is null. For a virtual source, the Width getter on the item
               // throws as well.
               return Source.Width;
            }
      }

      /// <summary>
      /// wrapper for Height
      /// </summary>
      [XmlIgnore]
      public int Height
      {
         get{
               return Source.Height;
            }
      }

      /// <summary>
      /// wrapper for Depth
      /// </summary>
      [XmlIgnore]
      public int Depth
      {
         get{return Source.Depth;}
      }

      /// <summary>
      /// Tests to see if this user item is some type of table
      /// </summary>
      [XmlIgnore]
      public bool IsTable
      {
         get{
               if( UserItemType != Ec3UserItemType.Table2d && UserItemType != Ec3UserItemType.Table3d && UserItemType != Ec3UserItemType.Table4d)
                  return false;
               return true;
            }
      }

      /// <summary>
      /// Tests to see if this user item is monitorable
      /// </summary>
      [XmlIgnore]
      public bool IsSetting
      {
         get {
                  if( UserItemType != Ec3UserItemType.Setting)
                     return false;
                  return true;
             }
      }

      /// <summary>
      /// Tests to see if this user item has a reference to rows for lookup
      /// </summary>
      [XmlIgnore]
      public bool HasRows
      {
         get{
               if( UserItemType != Ec3UserItemType.Table3d && UserItemType != Ec3UserItemType.Table4d)
                  return false;
               return true;
            }
      }

      /// <summary>
      /// Tests to see if this user item has a reference to levels for lookup
      /// </summary>
      [XmlIgnore]
      public bool HasLevels
      {
         get{
               if( UserItemType != Ec3UserItemType.Table4d)
                  return false;
               return true;
            }
      }

      /// <summary>
      /// One of the primitive data types types. Only basic data types that are
      /// the static type of a data item or can be monitored will have this value;
      /// user-defined structures cannot have a type.
      /// </summary>
      public Ec3DataItemDataType DataType
      {
         get{
               if( IsVirtual == false)
                  return DataItem.DataType;
               throw new Exception( "Not implemented for virtual variables yet.");
            }
      }


      /// <summary>
      /// Minimum value if a data type is decimal
      /// </summary>
      public long DecimalMinimum
      {
         get
         {
            if (Source == null)
               return 0;
            switch (Source.SourceType)
            {
               // Only a data item binding supplies its own minimum. A bitfield starts at 0, and
               // other kinds are left unbounded.
               case Ec3BindingType.DataItem:
                  return Source.SourceDataItem.DecimalMinimum;
               case Ec3BindingType.Bitfield:
                  return 0;
               case Ec3BindingType.VirtualItem:
                  return long.MinValue;
               case Ec3BindingType.ConstantItem:
                  return long.MinValue;
               default:
                  return long.MinValue;
            }
         }
      }


      /// <summary>
      /// Maximum value if a data type is decimal
      /// </summary>
      public long DecimalMaximum
      {
         get
         {
            // A missing source gives a 0..0 range, not an unbounded one.
            if (Source == null)
               return 0;
            switch (Source.SourceType)
            {
               case Ec3BindingType.DataItem:
                  return Source.SourceDataItem.DecimalMaximum;
               case Ec3BindingType.Bitfield:
                  // A bitfield's maximum comes from the bitfield itself, while its minimum is
                  // always 0.
                  return Source.SourceBitfield.DecimalMaximum;
               case Ec3BindingType.VirtualItem:
                  return long.MaxValue;
               case Ec3BindingType.ConstantItem:
                  return long.MaxValue;
               default:
                  return long.MaxValue;
            }
         }
      }

      /// <summary>
      /// Some user items have pre-defined limits that are independent of conditions in the axis.
      /// If so, the limits can be returned directly with this method. If not, default to the
      /// underlying variable limits
      /// </summary>
      public double StaticDisplayMinimum
      {
         get{
               // Only a constant lower bound counts as static. A bound bound to a variable falls
               // back to the source's decimal minimum converted to double.
               if (OutputAxis.DefaultRange != null && OutputAxis.DefaultRange.LowerBound != null && OutputAxis.DefaultRange.LowerBound.SourceType == Ec3BindingType.ConstantItem)
                  return OutputAxis.DefaultRange.LowerBound.DoubleConstant;

               // Converting long.MinValue to double keeps the unbounded end as a large negative
               // value.
               return (double)DecimalMinimum;
            }
      }

      /// <summary>
      /// Some user items have pre-defined limits that are independent of conditions in the axis.
      /// If so, the limits can be returned directly with this method. If not, default to the
      /// underlying variable limits
      /// </summary>
      public double StaticDisplayMaximum
      {
         get{
               // The same rule as the minimum: only a constant upper bound overrides the source's
               // decimal maximum.
               if( OutputAxis.DefaultRange != null && OutputAxis.DefaultRange.UpperBound != null && OutputAxis.DefaultRange.UpperBound.SourceType == Ec3BindingType.ConstantItem)
                  return OutputAxis.DefaultRange.UpperBound.DoubleConstant;
               return (double)DecimalMaximum;
            }
      }

      /// <summary>
      /// This doesn't do anything to the objects directly. Virtual function to be overriden by derived classes.
      /// It is used for querying this object, transferring collections of items that are used for calculations.
      /// This function can be called recursively.
      /// </summary>
      /// <param name="list">List of <c>Ec3DataItem</c> objects, used for completion or presentation of results.</param>
      public override void GetDescendantDataItemsForContent(LinkedList<Ec3DataItem> list)
      {
         if (list == null)
            return;

         // Source is not null-checked here, unlike PostRead, so an item without a source throws.
         Source.GetDescendantDataItemsForContent(list);
      }
      /// <summary>
      /// This doesn't do anything to the objects directly. Virtual function to be overriden by derived classes.
      /// It is used for querying this object, transferring collections of items that are used for calculations.
      /// This function can be called recursively.
      /// </summary>
      /// <param name="list">List of <c>Ec3DataItem</c> objects, used for completion or presentation of results.</param>
      public override void GetDescendantDataItemsForPresentation(LinkedList<Ec3DataItem> list)
      {
         // Conditions are added to the list before the axes.
         if (Conditions != null)
            for (LinkedListNode<Ec3UserItemCondition> ic = Conditions.First; ic != null; ic = ic.Next)
               ic.Value.GetDescendantDataItemsForPresentation(list);

         if (OutputAxis != null)
            OutputAxis.GetDescendantDataItemsForPresentation(list);
         if (FirstInputAxis != null)
            FirstInputAxis.GetDescendantDataItemsForPresentation(list);
         if (SecondInputAxis != null)
            SecondInputAxis.GetDescendantDataItemsForPresentation(list);
         if (ThirdInputAxis != null)
            ThirdInputAxis.GetDescendantDataItemsForPresentation(list);
      }
   }




   /// <summary>
   /// A simple object that provides the means for indirection or computation.
   /// These can be used to mask variable values, output timing information,  etc.
   /// </summary>
   [XmlRoot("Ec3VirtualItem")]
   public class Ec3VirtualItem : Ec3DocumentKeyedElement, IEc3BindingSource
   {
      /// <summary>
      /// If this attribute exists, functions are not implemented.
      /// </summary>
      [XmlAttribute("function")]
      public string Function { get; set; }
      
      /// <summary>
      /// The collection of Ec3Bindings used to produce new values.
      /// </summary>
      [XmlArray("Sources")]
      [XmlArrayItem("Source")]
      public SerializableLinkedList<Ec3Binding> Sources { get; set; }
      
      /// <summary>
      /// Currently no support for application of a function, only data operations.
      /// </summary>
      [XmlAttribute("operator")]
      public Ec3DataOperation OperatorType { get; set; }

      /// <summary>
      /// Virtual items cannot output live data if all of their sources are static
      /// </summary>
      public bool HasLiveSources
      {
         get{
               // Sources must not be null. An empty list returns false, so an item with no sources
               // counts as static.
               for( LinkedListNode<Ec3Binding> sn = Sources.First; sn != null; sn = sn.Next)
               {
                  if( sn.Value.IsLive == true)
                     return true;
               }

               return false;
            }
      }

      /// <summary>
      /// Parameterless constructor for serialization. This should not be called directly by users of the library
      /// </summary>
      public Ec3VirtualItem() //constructor for serialization
      {}

      ///<summary>
      /// Main constructor for user creation
      ///</summary>
      public Ec3VirtualItem( Ec3Document root, string key) : base( root, key)
      {
         Sources = new SerializableLinkedList<Ec3Binding>();
      }

      /// <summary>
      /// Called by <c>Ec3Document</c> classes after XML-deserialization.
      /// </summary>
      /// <param name="root">Document that has been deserialized</param>
      public override void PostRead( Ec3Document root)
      {
         m_root = root;

         // Sources is not null-checked, so a deserialized item must carry a Sources element.
         foreach( Ec3Binding binding in Sources)
         {
            binding.PostRead( root);
         }
      }

      /// <summary>
      /// wrapper for size when bound to a virtual value
      /// </summary>
      public int Width
      {
         // Virtual items have no dimensions yet, so any size query on them throws.
         get { throw new Exception( "Not implemented for virtual variables yet."); }
      }
      /// <summary>
      /// wrapper for size when bound to a virtual value
      /// </summary>
      public int Height
      {
         get { throw new Exception( "Not implemented for virtual variables yet."); }
      }
      /// <summary>
      /// wrapper for size when bound to a virtual value
      /// </summary>
      public int Depth
      {
         get{ throw new Exception( "Not implemented for virtual variables yet.");}
      }

      /// <summary>
      /// This doesn't do anything to the objects directly. Virtual function to be overriden by derived classes.
      /// It is used for querying this object, transferring collections of items that are used for calculations.
      /// This function can be called recursively.
      /// </summary>
      /// <param name="list">List of <c>Ec3DataItem</c> objects, used for completion or presentation of results.</param>
      public override void GetDescendantDataItemsForContent( LinkedList<Ec3DataItem> list)
      {
         if( list == null)
            return;

         for( LinkedListNode<Ec3Binding> binding = Sources.First; binding != null; binding = binding.Next)
            binding.Value.GetDescendantDataItemsForContent( list);
      }
      /// <summary>
      /// Doesn't do anything to the objects directly. Probably not called for <c>Ec3VirtualItem</c> bindings.
      /// It is used for querying this object, transferring collections of items that are used for calculations.
      /// This function can be overriden by derived classes and called recursively.
      /// </summary>
      /// <param name="list">List of <c>Ec3DataItem</c> objects, used for completion or presentation of results.</param>
      public override void GetDescendantDataItemsForPresentation( LinkedList<Ec3DataItem> list)
      {
         if( list == null)
            return;

         for( LinkedListNode<Ec3Binding> binding = Sources.First; binding != null; binding = binding.Next)
            binding.Value.GetDescendantDataItemsForPresentation( list);
      }
   }



   ///<summary>
   /// Virtual item whose value is taken from a constant defined in the descriptor.
   ///</summary>
   public class Ec3ConstantItem : Ec3DocumentKeyedElement, IEc3BindingSource
   {
      /// <summary>
      /// Contents of this constant, if it is a Boolean object
      /// Only one constant exists for any item
      /// </summary>
      [XmlElement("BoolData")]
      public bool[] BooleanData;

      /// <summary>
      /// Contents of this constant, if it is a Decimal object
      /// Only one constant exists for any item
      /// </summary>
      [XmlElement("DecimalData")]
      public Int64[] DecimalData;

      /// <summary>
      /// Contents of this constant, if it is a Real object
      /// Only one constant exists for any item
      /// </summary>
      [XmlElement("DoubleData")]
      public double[] DoubleData;

      /// <summary>
      /// Contents of this constant, if it is a text object
      /// Only one constant exists for any item
      /// </summary>
      [XmlArray("StringData")]
      [XmlArrayItem("SV")]
      public String[] StringData;



      /// <summary>
      /// This datatype is tied directly to the equivalent of the data being represented.
      /// <c>Boolean, Decimal, Real, Font</c>
      /// Or this datatype is one of the sizeable representations
      /// Extrusions and Textures requrie a width specification, Bitfields require a width and precision
      /// <c>Extrusion, Texture, Bitfield</c>
      /// </summary>
      [XmlAttribute("datatype")]
      public Ec3BindingDataType DataType { get; set; }

      /// <summary>
      /// Used for Decimal and Real values to specify the bitwidth of the decimal value.
      /// For Decimal values - 8, 16, 32 or 64. Signed/unsigned to be determined by sign.
      /// For Real values, this value is ignored and set to 0, since Real is always 64-bit.
      /// For Boolean values, this value is ignored and set to 0, since Boolean is 1-bit.
      /// </summary>
      [XmlAttribute("bits")]
      public int BitWidth { get; set; }

      /// <summary>
      /// Describes the datatype in the x axis
      /// </summary>
      [XmlAttribute("width")]
      public int Width { get; set; }
      /// <summary>
      /// Describes the datatype in the y axis
      /// </summary>
      [XmlAttribute("height")]
      public int Height { get; set; }
      /// <summary>
      /// Describes the datatype in the z axis
      /// </summary>
      [XmlAttribute("depth")]
      public int Depth { get; set; }

      /// <summary>
      /// Parameterless constructor for serialization. This should not be called directly by users of the library
      /// </summary>
      public Ec3ConstantItem() //constructor for serialization
      {}

      /// <summary>
      /// Main constructor for user-creation
      /// </summary>
      public Ec3ConstantItem( Ec3Document root, string key, Ec3BindingDataType datatype, int bits) : base( root, key)
      {
         // The range is checked only in this constructor. The other constructor and
         // deserialization accept any width.
         if( bits < 1 || bits > 64)
            throw new Exception( "Ec3ConstantItem() - number of significant bits invalid.");

         DataType = datatype;
         BitWidth = bits;
      }

      /// <summary>
      /// Alternate constructor for user-creation
      /// </summary>
      public Ec3ConstantItem( Ec3Document root, string key, Ec3BindingDataType datatype) : base( root, key)
      {
         DataType = datatype;
         switch (DataType)
         {
               // Implied widths: Boolean gets 1 and Decimal gets 64. Real is also given 64,
               // although the BitWidth comment states 0 for Real. Every other type gets 0.
               case Ec3BindingDataType.Boolean: BitWidth = 1; break;
               case Ec3BindingDataType.Decimal: BitWidth = 64; break;
               case Ec3BindingDataType.Real: BitWidth = 64; break;
               default: BitWidth = 0; break;
         }
      }
      /// <summary>
      /// Called by <c>Ec3Document</c> classes after XML-deserialization.
      /// </summary>
      /// <param name="root">Document that has been deserialized</param>
      public override void PostRead( Ec3Document root)
      {
         m_root = root;
      }
   }

   /// <summary>
   /// Used for presenting conditional appearance to user. Typical example would
   /// be a selector user item, where the value of the underlying variable is associating within a range
   /// adds up plus update selector to show associated value
   /// </summary>
   [XmlRoot("Ec3UserItemCondition")]
   public class Ec3UserItemCondition : Ec3DocumentKeyedElement
   {
      /// <summary>
      /// If active overrides the primary axis sources.
      /// </summary>
      [XmlElement("Trigger")]
      public Ec3Binding Trigger;

      /// <summary>
      /// Optionally defines a source that a condition applies itself to. This allows you to retain
      /// individual highlights for multiple items.
      /// </summary>
      [XmlElement("Source")]
      public Ec3Binding Source;

      /// <summary>
      /// If the range changes - this identity is used for any representation. Useful for changing gauge labels, for example.
      /// </summary>
      [XmlElement("Identity")]
      public Ec3Identity Identity;

      /// <summary>
      /// Color that item takes if conditio is active.
      /// </summary>
      [XmlElement("HighlightColour")]
      public uint? HighlightColour;

      /// <summary>
      /// Color applied to 2nd level highlight items, such as to indicate that a
      /// table cell has a prediction greater than 0, though not necessarily equal to 1.
      /// </summary>
      [XmlElement("SecondaryColour")]
      public uint? SecondaryColour;

      /// <summary>
      /// Determines whether this user item is visible.
      /// </summary>
      [XmlElement("SetVisible")]
      public bool? SetVisible;

      /// <summary>
      /// Determines whether this user item is writeable via mouse input.
      /// </summary>
      [XmlElement("SetEnabled")]
      public bool? SetEnabled;

      /// <summary>
      /// Override to axis values that indicates the value activated by this condition.
      /// This axis must be the same unit type, number of values, formatting type and settable
      /// as the axis it is overriding, otherwise mirage will choke.
      /// </summary>
      [XmlElement("OutputAxis")]
      public Ec3RealAxis OutputAxis {get;set;}

      /// <summary>
      /// Override values for input axis. See notes for <c>textout</c>. The first input axis is specified only for Table types.
      /// </summary>
      [XmlElement("FirstInputAxis")]
      public Ec3TableAxis FirstInputAxis {get;set;}

      /// <summary>
      /// Override values for input axis. See notes for <c>textout</c>. The second input axis is specified only for Table3d and Table4d types
      /// </summary>
      [XmlElement("SecondInputAxis")]
      public Ec3TableAxis SecondInputAxis {get;set;}

      /// <summary>
      /// Override values for input axis. See notes for <c>textout</c>. The third input axis is specified only for Table4d types.
      /// </summary>
      [XmlElement("ThirdInputAxis")]
      public Ec3TableAxis ThirdInputAxis {get;set;}


      /// <summary>
      /// Called by <c>Ec3Document</c> classes after XML-deserialization.
      /// </summary>
      /// <param name="root">Document that has been deserialized</param>
      public override void PostRead(Ec3Document root)
      {
         // -------------- update references ------------
         m_root = root;
         // Trigger is required: a condition deserialized without one throws here.
         Trigger.PostRead( root);
         if( Source != null) Source.PostRead( root);

         // -------------- update references ------------
         if( Identity != null)   Identity.PostRead( root);
         if( OutputAxis != null) OutputAxis.PostRead( root);
         if( FirstInputAxis != null) FirstInputAxis.PostRead( root);
         if( SecondInputAxis != null) SecondInputAxis.PostRead( root);
         if( ThirdInputAxis != null) ThirdInputAxis.PostRead( root);
      }

      /// <summary>
      /// This doesn't do anything to the objects directly. Virtual function to be overriden by derived classes.
      /// It is used for querying this object, transferring collections of items that are used for calculations.
      /// This function can be called recursively.
      /// </summary>
      /// <param name="list">List of <c>Ec3DataItem</c> objects, used for completion or presentation of results.</param>
      public override void GetDescendantDataItemsForPresentation(LinkedList<Ec3DataItem> list)
      {
         if (list == null)
            return;

         // Bindings use the content walk while axes use the presentation walk, so trigger and
         // source data count as inputs to the displayed value.
         Trigger.GetDescendantDataItemsForContent(list);
         if (Source != null)
            Source.GetDescendantDataItemsForContent(list);
         if (OutputAxis != null)
            OutputAxis.GetDescendantDataItemsForPresentation(list);
         if (FirstInputAxis != null)
            FirstInputAxis.GetDescendantDataItemsForPresentation(list);
         if (SecondInputAxis != null)
            SecondInputAxis.GetDescendantDataItemsForPresentation(list);
         if (ThirdInputAxis != null)
            ThirdInputAxis.GetDescendantDataItemsForPresentation(list);
      }
   }

   /// <summary>
   /// Ranges can be inserted on user items to override the default for the x or y input axis.
   /// Normally, table spaces are constrained to the space they have in the ECU. However, additional
   /// ranges allow default blank tables (over or under-filled) to be created that allow input where
   /// it would normally not be permitted. Ranges are presented in the order stored and do not have to be ordered.
   /// </summary>
   public class Ec3AxisRange : Ec3DocumentElement
   {
      /// <summary>
      /// If the range changes - this identity is used for any representation. Useful for changing gauge labels, for example.
      /// </summary>
      [XmlElement("Identity")]
      public Ec3Identity Identity {get;set;}

      /// <summary>
      /// range minimum. Defaults to axis min.
      /// </summary>
      [XmlElement("Minimum")]
      public Ec3Binding LowerBound {get;set;}

      /// <summary>
      /// range minimum. Defaults to axis max.
      /// </summary>
      [XmlElement("Maximum")]
      public Ec3Binding UpperBound {get;set;}
      
      /// <summary>
      /// Color to be applied to highlighted changes in a user item. The highlight value field
      /// values should be passed in as an ARGB (32-bit,a=255) integer as per System.Drawing.Color. It can read as
      /// PC32 raw (FF0000FF) or as a string in reversed order (FF:RR:GG:BB), e.g. 0xFF0000FF looks BLUE.
      /// </summary>
      [XmlElement("HighlightColour")]
      public uint? HighlightColour {get;set;}

      /// <summary>
      /// Color applied to 2nd level highlight items, such as to indicate that a
      /// table cell has a prediction greater than 0, though not necessarily equal to 1.
      /// </summary>
      [XmlElement("SecondaryColour")]
      public uint? SecondaryColour {get;set;}

      /// <summary>
      /// Protected constructor for serialization. This should not be called directly by users of the library
      /// </summary>
      protected Ec3AxisRange() //protected constructor for serialization
      {}

      /// <summary>
      /// Generic constructor for user construction
      /// </summary>
      /// <param name="root"></param>
      public Ec3AxisRange( Ec3Document root) : base( root)
      {}

      /// <summary>
      /// Second constructor for user construction.
      /// </summary>
      /// <param name="root"></param>
      public Ec3AxisRange( Ec3Document root, double min, double max) : base( root)
      {
         // Min and max are ordered here, so swapped arguments still give LowerBound <= UpperBound.
         // For example, (5, 2) is stored as 2..5.
         LowerBound = new Ec3Binding( root, Math.Min( min, max));
         UpperBound = new Ec3Binding( root, Math.Max( min, max));
      }

      /// <summary>
      /// Called by <c>Ec3Document</c> classes after XML-deserialization.
      /// </summary>
      /// <param name="root">Document that has been deserialized</param>
      public override void PostRead(Ec3Document root)
      {
         m_root = root;
         if( LowerBound != null)
            LowerBound.PostRead(root);
         if( UpperBound != null)
            UpperBound.PostRead(root);
      }

      /// <summary>
      /// This doesn't do anything to the objects directly. Virtual function to be overriden by derived classes.
      /// It is used for querying this object, transferring collections of items that are used for calculations.
      /// This function can be called recursively.
      /// </summary>
      /// <param name="list">List of <c>Ec3DataItem</c> objects, used for completion or presentation of results.</param>
      public override void GetDescendantDataItemsForPresentation(LinkedList<Ec3DataItem> list)
      {
         if (list == null)
            return;

         // A missing bound adds nothing, and the axis min or max applies instead.
         if (LowerBound != null)
            LowerBound.GetDescendantDataItemsForContent(list);
         if (UpperBound != null)
            UpperBound.GetDescendantDataItemsForContent(list);
      }
   }
}
