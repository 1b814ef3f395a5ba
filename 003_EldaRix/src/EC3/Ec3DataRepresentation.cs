using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

using EldaRix.Collections;


namespace EldaRix.EC3
{
   /// <summary>
   /// base class for both input axes and the output axis.
   /// </summary>
   [XmlInclude( typeof( Ec3TableAxis))]
   [XmlRoot( "Ec3AxisBase")]
   [XmlInclude( typeof( Ec3RealAxis))]
   public abstract class Ec3AxisBase : Ec3DocumentElement
   {
      /// <summary>
      /// Scale applied to raw value to transform it into a real value.
      /// </summary>
      [XmlElement("Scaling")]
      public Ec3Scale Scaling { get; set; }


      /// <summary>
      /// Indicates whether a Scale has been applied.
      /// If so, This axis will present its results as real numbers.
      /// If not, the axis will present its results as Boolean, Int, or Decimal.
      /// Setting it to true creates a default scale if none exists; setting it to false removes the scale.
      /// </summary>
      [XmlIgnore]
      public bool IsScalingDefined
      {
         get
         {
            if( Scaling == null)
            {
               return false;
            }
            else
            {
               return true;
            }
         }
         set
         {
            if( value && Scaling == null)
            {
               // Turning scaling on builds a default scale only when none exists, so an existing
               // scale keeps its reference points, unit and decimal places. A repeated true is a
               // no-op.
               Scaling = new Ec3Scale( Root, 0L, 1.0, 1.0, "-", true);
            }
            else if( !value)
            {
               // False always discards the whole scale object, and setting true afterwards does
               // not bring it back: it creates a fresh default scale.
               Scaling = null;
            }
         }
      }

      /// <summary>
      /// Lookup table converting raw values into text.
      /// </summary>
      [XmlElement("StateMap")]
      public Ec3StateMap StateMap { get; set; }


      /// <summary>
      /// Indicates whether this axis has an lookup table to convert raw values into text.
      /// </summary>
      [XmlIgnore]
      public bool IsStateMapDefined
      {
         get
         {
            if (StateMap == null)
            {
               return false;
            }
            else
            {
               return true;
            }
         }
      }

      /// <summary>
      /// Specifies the format used for presenting values
      /// </summary>
      [XmlAttribute("form")]
      public Ec3DataFormat DefaultDataFormat { get; set; }

      /// <summary>
      /// Specifies the standard range for this axis to present.
      /// This range is part of the standard, as these limits will be presented to the user.
      /// The range can be overridden by a condition.
      /// </summary>
      [XmlElement("DefaultRange")]
      public Ec3AxisRange DefaultRange { get; set; }

      /// <summary>
      /// Specifies range overrides applied in certain scenarios.
      /// E.g. Temperatures limits in metric can be lower than ones in imperial
      /// </summary>
      [XmlArray("Ranges")]
      [XmlArrayItem("Range")]
      public SerializableLinkedList<Ec3AxisRange> Ranges { get; set; }

      /// <summary>
      /// Protected constructor for serialization. This should not be called directly by users of the library
      /// </summary>
      protected Ec3AxisBase() //protected constructor for serialization
      {}

      /// <summary>
      /// Generic constructor for user construction
      /// </summary>
      /// <param name="root"></param>
      public Ec3AxisBase( Ec3Document root)
      {
         m_root = root;
         // Starts from an empty list so that PostRead and the presentation walk can iterate
         // without null checks.
         Ranges = new SerializableLinkedList< Ec3AxisRange>();
         // Auto is set explicitly here. The serialization constructor leaves the enum's default
         // value instead.
         DefaultDataFormat = Ec3DataFormat.Auto;
      }

      /// <summary>
      /// Called by <c>Ec3Document</c> classes after XML-deserialization.
      /// </summary>
      /// <param name="root">Document that has been deserialized</param>
      public override void PostRead(Ec3Document root)
      {
         // The root is stored before the children are visited, so this axis already points at the
         // loaded document when they run.
         m_root = root;
         if( Scaling != null)
            Scaling.PostRead(root);
         if( StateMap != null)
            StateMap.PostRead(root);
         if (DefaultRange != null)
            DefaultRange.PostRead(root);

         // A document whose Ranges element was dropped deserializes to a null list, so it is
         // replaced by an empty one before the walk.
         if( Ranges == null)
            Ranges = new SerializableLinkedList< Ec3AxisRange>();
         for (LinkedListNode<Ec3AxisRange> listnode = Ranges.First;
            listnode != null; listnode = listnode.Next)
         {
            listnode.Value.PostRead(root);
         }
      }

      /// <summary>
      /// Convenience function to supply scaling data for this axis.
      /// Loads in the Scaling member of this class.
      /// This example supplies a factor-3 linear scale where zero input equals a value of 1000 and one input equals 1003.
      /// <para>SetScaling( 0, 1000.0, 1, 1003.0, "KPa", true, 2, Ec3ScaleType.Linear, 1);</para>
      /// </summary>
      /// <param name="x1">Raw input for X coordinate of 1st Cartesian reference point.</param>
      /// <param name="y1">Real output for Y coordinate of 1st Cartesian reference point.</param>
      /// <param name="x2">Raw input for X coordinate of 2nd Cartesian reference point.</param>
      /// <param name="y2">Real output for Y coordinate of 2nd Cartesian reference point.</param>
      /// <param name="unitsymbol">Output unit symbol appropriate for real number y output.</param>      
      /// <param name="customunit">Always true. False is deprecated.</param>
      /// <param name="decimalplaces">Optional recommended number of decimal places for presentations.</param>
      /// <param name="scaletype"><c>Ec.ScaleType.Linear</c>, <c>Ec.ScaleType.Sigmoid</c> or <c>Ec.ScaleType.Tangent</c></param>
      /// <param name="multiplier"></param>
      /// <returns>True if successful, false if not. Could be false if type is Tangent or Sigmoid and horiz scale is outside the allowable range.</returns>
      public bool SetScaling( long x1, double y1, long x2, double y2, string unitsymbol, bool customunit, int decimalplaces, Ec3ScaleType scaletype, double multiplier)
      {
         try
         {
            // A throwing constructor or property setter lands in the catch. The previous scale is
            // then replaced by null rather than kept, so a failed call leaves the axis unscaled.
            Scaling = new Ec3Scale( Root, x1, y1, x2, y2, unitsymbol, customunit);
            Scaling.ScaleType = scaletype;
            Scaling.DecimalPlaces = decimalplaces;
            Scaling.Multiplier = multiplier;
            return true;
         }
         catch
         {
            // IsScalingDefined reads false after any failure, so callers can test the result
            // either way.
            Scaling = null;
            return false;
         }
      }

      /// <summary>
      /// Convenience method to create a standard linear scale from raw value 0 to 1 which
      /// will have a y intercept <c>y</c> and a gradient <c>gradient</c>.
      /// </summary>
      /// <param name="y">Output value (y) when raw value is zero.</param>
      /// <param name="gradient">Difference in output value (y difference) when raw value is one.</param>
      /// <param name="unitsymbol">Output unit symbol appropriate for real number y output.</param>
      /// <returns>True if successful, false if multiplier is 0 or unitsymbol is empty.</returns>
      public bool SetStandardLinearScale( double y, double gradient, string unitsymbol)
      {
         // The reference points are raw 0 and 1, so the gradient is the output change per raw
         // step. For example, y = 1000 and gradient = 3 give 0→1000 and 1→1003.
         return SetScaling( 0, y, 1, y + gradient, unitsymbol, true, -1, Ec3ScaleType.Linear, 1);
      }


      /// <summary>
      /// Convenience method to create a custom linear scale from raw value 0 to 1 which
      /// will have a y intercept <c>y</c> and a gradient <c>gradient</c>.
      /// </summary>
      /// <param name="y">Output value (y) when raw value is zero.</param>
      /// <param name="gradient">Difference in output value (y difference) when raw value is one.</param>
      /// <param name="unitsymbol">Output unit symbol appropriate for real number y output.</param>
      /// <returns>True if successful, false if multiplier is 0 or unitsymbol is empty.</returns>
      public bool SetCustomLinearScale( double y, double gradient, string unitsymbol)
      {
         // The same as the standard form, except customunit is passed as false. Decimal places of
         // -1 mark the count as unspecified.
         return SetScaling( 0, y, 1, y + gradient, unitsymbol, false, -1, Ec3ScaleType.Linear, 1);
      }




      /// <summary>
      /// Convenience method to create a standard linear scale from raw value 0 to 1 which
      /// will have a y intercept <c>y</c> and a gradient <c>gradient</c>.
      /// </summary>
      /// <param name="y">Output value (y) when raw value is zero.</param>
      /// <param name="gradient">Difference in output value (y difference) when raw value is one.</param>
      /// <param name="unitsymbol">Output unit symbol appropriate for real number y output.</param>
      /// <param name="decimalplaces">Recommended number of decimal places for presentations.</param>
      /// <returns>True if successful, false if multiplier is 0 or unitsymbol is empty.</returns>
      public bool SetStandardLinearScale( double y, double gradient, string unitsymbol, int decimalplaces)
      {
         return SetScaling( 0, y, 1, y + gradient, unitsymbol, true, decimalplaces, Ec3ScaleType.Linear, 1);
      }


      /// <summary>
      /// Convenience method to create a custom linear scale from raw value 0 to 1 which
      /// will have a y intercept <c>y</c> and a gradient <c>gradient</c>.
      /// </summary>
      /// <param name="y">Output value (y) when raw value is zero.</param>
      /// <param name="gradient">Difference in output value (y difference) when raw value is one.</param>
      /// <param name="unitsymbol">Output unit symbol appropriate for real number y output.</param>
      /// <param name="decimalplaces">Recommended number of decimal places for presentations.</param>
      /// <returns>True if successful, false if multiplier is 0 or unitsymbol is empty.</returns>
      public bool SetCustomLinearScale( double y, double gradient, string unitsymbol, int decimalplaces)
      {
         return SetScaling( 0, y, 1, y + gradient, unitsymbol, false, decimalplaces, Ec3ScaleType.Linear, 1);
      }




      /// <summary>
      /// Convenience method to define a standard linear scale where value <c>y</c> corresponds to raw
      /// value <c>x</c> and gradient <c>gradient</c>.
      /// </summary>
      /// <param name="x">Raw input (x) at which output value (y) is supplied.</param>
      /// <param name="y">Output value (y) at raw value (x).</param>
      /// <param name="gradient">Gradient specifying output value (y) change with raw input (x) change.</param>
      /// <param name="unitsymbol">Output unit symbol appropriate for real number y output.</param>
      /// <returns>True if successful, false if unitsymbol is empty.</returns>
      public bool SetStandardLinearScale( long x, double y, double gradient, string unitsymbol)
      {
         // The second point is one raw step to the right. For example, x = 10, y = 50 and gradient
         // = 0.5 give (10, 50) and (11, 50.5). An x of long.MaxValue overflows x + 1.
         return SetScaling( x, y, x + 1, y + gradient, unitsymbol, true, -1, Ec3ScaleType.Linear, 1);
      }


      /// <summary>
      /// Convenience method to define a custom linear scale where value <c>y</c> corresponds to raw
      /// value <c>x</c> and gradient <c>gradient</c>.
      /// </summary>
      /// <param name="x">Raw input (x) at which output value (y) is supplied.</param>
      /// <param name="y">Output value (y) at raw value (x).</param>
      /// <param name="gradient">Gradient specifying output value (y) change with raw input (x) change.</param>
      /// <param name="unitsymbol">Output unit symbol appropriate for real number y output.</param>
      /// <returns>True if successful, false if unitsymbol is empty.</returns>
      public bool SetCustomLinearScale( long x, double y, double gradient, string unitsymbol)
      {
         return SetScaling( x, y, x + 1, y + gradient, unitsymbol, false, -1, Ec3ScaleType.Linear, 1);
      }


      /// <summary>
      /// Convenience method to define a standard linear scale where value <c>y</c> corresponds to raw
      /// value <c>x</c> and gradient <c>gradient</c>.
      /// </summary>
      /// <param name="x">Raw input (x) at which output value (y) is supplied.</param>
      /// <param name="y">Output value (y) at raw value (x).</param>
      /// <param name="gradient">Gradient specifying output value (y) change with raw input (x) change.</param>
      /// <param name="decimalplaces">Recommended number of decimal places for presentations.</param>
      /// <param name="unitsymbol">Output unit symbol appropriate for real number y output.</param>
      /// <returns>True if successful, false if unitsymbol is empty.</returns>
      public bool SetStandardLinearScale( long x, double y, double gradient, string unitsymbol, int decimalplaces)
      {
         return SetScaling( x, y, x + 1, y + gradient, unitsymbol, true, decimalplaces, Ec3ScaleType.Linear, 1);
      }


      /// <summary>
      /// Convenience method to define a custom linear scale where value <c>y</c> corresponds to raw
      /// value <c>x</c> and gradient <c>gradient</c>.
      /// </summary>
      /// <param name="x">Raw input (x) at which output value (y) is supplied.</param>
      /// <param name="y">Output value (y) at raw value (x).</param>
      /// <param name="gradient">Gradient specifying output value (y) change with raw input (x) change.</param>
      /// <param name="decimalplaces">Recommended number of decimal places for presentations.</param>
      /// <param name="unitsymbol">Output unit symbol appropriate for real number y output.</param>
      /// <returns>True if successful, false if unitsymbol is empty.</returns>
      public bool SetCustomLinearScale( long x, double y, double gradient, string unitsymbol, int decimalplaces)
      {
         return SetScaling( x, y, x + 1, y + gradient, unitsymbol, false, decimalplaces, Ec3ScaleType.Linear, 1);
      }



      /// <summary>
      /// Convenience method to define a standard linear scale where value <c>y1</c> corresponds to raw
      /// value <c>x1</c> and value <c>y2</c> corresponds to raw value <c>x2</c>.
      /// <para>The linear scale function will be <code>y = (x-x1) * (y2-y1) / (x2-x1) + y1</code></para>
      /// </summary>
      /// <param name="x1">Raw input (x1) at which output value (y1) is supplied.</param>
      /// <param name="y1">Output value (y1) at raw value (x1).</param>
      /// <param name="x2">Raw input (x2) at which output value (y2) is supplied.</param>
      /// <param name="y2">Output value (y2) at raw value (x2).</param>
      /// <param name="unitsymbol">Output unit symbol appropriate for real number y output.</param>
      /// <returns>True if successful, false if unitsymbol is empty.</returns>
      public bool SetStandardLinearScale( long x1, double y1, long x2, double y2, string unitsymbol)
      {
         // The two points are passed in as given. Equal x1 and x2 leave no run for the slope (x2 -
         // x1 = 0).
         return SetScaling( x1, y1, x2, y2, unitsymbol, true, -1, Ec3ScaleType.Linear, 1);
      }

      /// <summary>
      /// Convenience method to define a custom linear scale where value <c>y1</c> corresponds to raw
      /// value <c>x1</c> and value <c>y2</c> corresponds to raw value <c>x2</c>.
      /// <para>The linear scale function will be <code>y = (x-x1) * (y2-y1) / (x2-x1) + y1</code></para>
      /// </summary>
      /// <param name="x1">Raw input (x1) at which output value (y1) is supplied.</param>
      /// <param name="y1">Output value (y1) at raw value (x1).</param>
      /// <param name="x2">Raw input (x2) at which output value (y2) is supplied.</param>
      /// <param name="y2">Output value (y2) at raw value (x2).</param>
      /// <param name="unitsymbol">Output unit symbol appropriate for real number y output.</param>
      /// <returns>True if successful, false if unitsymbol is empty.</returns>
      public bool SetCustomLinearScale( long x1, double y1, long x2, double y2, string unitsymbol)
      {
         return SetScaling( x1, y1, x2, y2, unitsymbol, false, -1, Ec3ScaleType.Linear, 1);
      }

      /// <summary>
      /// Convenience method to define a standard linear scale where value <c>y1</c> corresponds to raw
      /// value <c>x1</c> and value <c>y2</c> corresponds to raw value <c>x2</c>.
      /// <para>The linear scale function will be <code>y = (x-x1) * (y2-y1) / (x2-x1) + y1</code></para>
      /// </summary>
      /// <param name="x1">Raw input (x1) at which output value (y1) is supplied.</param>
      /// <param name="y1">Output value (y1) at raw value (x1).</param>
      /// <param name="x2">Raw input (x2) at which output value (y2) is supplied.</param>
      /// <param name="y2">Output value (y2) at raw value (x2).</param>
      /// <param name="decimalplaces">Recommended number of decimal places for presentations.</param>
      /// <param name="unitsymbol">Output unit symbol appropriate for real number y output.</param>
      /// <returns>True if successful, false if unitsymbol is empty.</returns>
      public bool SetStandardLinearScale( long x1, double y1, long x2, double y2, string unitsymbol, int decimalplaces)
      {
         return SetScaling( x1, y1, x2, y2, unitsymbol, true, decimalplaces, Ec3ScaleType.Linear, 1);
      }


      /// <summary>
      /// Convenience method to define a custom linear scale where value <c>y1</c> corresponds to raw
      /// value <c>x1</c> and value <c>y2</c> corresponds to raw value <c>x2</c>.
      /// <para>The linear scale function will be <code>y = (x-x1) * (y2-y1) / (x2-x1) + y1</code></para>
      /// </summary>
      /// <param name="x1">Raw input (x1) at which output value (y1) is supplied.</param>
      /// <param name="y1">Output value (y1) at raw value (x1).</param>
      /// <param name="x2">Raw input (x2) at which output value (y2) is supplied.</param>
      /// <param name="y2">Output value (y2) at raw value (x2).</param>
      /// <param name="decimalplaces">Recommended number of decimal places for presentations.</param>
      /// <param name="unitsymbol">Output unit symbol appropriate for real number y output.</param>
      /// <returns>True if successful, false if unitsymbol is empty.</returns>
      public bool SetCustomLinearScale( long x1, double y1, long x2, double y2, string unitsymbol, int decimalplaces)
      {
         return SetScaling( x1, y1, x2, y2, unitsymbol, false, decimalplaces, Ec3ScaleType.Linear, 1);
      }






      /// <summary>
      /// This doesn't do anything to the objects directly. Virtual function to be overriden by derived classes.
      /// It is used for querying this object, transferring collections of items that are used for calculations.
      /// This function can be called recursively.
      /// </summary>
      /// <param name="list">List of <c>Ec3DataItem</c> objects, used for completion or presentation of results.</param>
      public override void GetDescendantDataItemsForPresentation(LinkedList<Ec3DataItem> list)
      {
         // A null list makes this a no-op, so the recursion needs no guard at each call site.
         if( list == null)
            return;

         if( DefaultRange != null)
            DefaultRange.GetDescendantDataItemsForPresentation( list);

         // Ranges are visited after DefaultRange and in stored order, so the default range's items
         // come first in the list.
         for (LinkedListNode<Ec3AxisRange> listnode = Ranges.First;
            listnode != null; listnode = listnode.Next)
         {
            listnode.Value.GetDescendantDataItemsForPresentation( list);
         }
      }
   }


   /// <summary>
   /// Class used for the output axis of a user item. Real axes include a target variable,
   /// so that a user item (like a selector button) can set a value. Time averaging options
   /// are also available if the value is being logged.
   /// </summary>
   [XmlRoot("Ec3RealAxis")]
   public class Ec3RealAxis : Ec3AxisBase
   {
      /// <summary>
      /// Virtual variable to be updated with a value when the axis changes value, usually my manual input.
      /// </summary>
      [XmlElement("OutputVariable")]
       public Ec3Binding TargetVariable { get; set; }

      /// <summary>
      /// Virtual variable to be updated with a linearly scaled value when the axis changes value, usually my manual input,
      /// but scaled to remove any constant or stepping action.
      /// </summary>
      [XmlElement("TrimVariable")]
      public Ec3Binding TargetTrimmedVariable { get; set; }

      /// <summary>
      /// Protected constructor for serialization. This should not be called directly by users of the library
      /// </summary>
      protected Ec3RealAxis() //protected constructor for serialization
      { }

      /// <summary>
      /// Generic constructor for user construction
      /// </summary>
      /// <param name="root"></param>
      public Ec3RealAxis( Ec3Document root) : base( root)
      {}   

      /// <summary>
      /// Called by <c>Ec3Document</c> classes after XML-deserialization.
      /// </summary>
      /// <param name="root">Document that has been deserialized</param>
      public override void PostRead(Ec3Document root)
      {
         // The base runs first so that the scaling, state map and ranges are re-rooted before the
         // output bindings.
         base.PostRead( root);
         if( TargetVariable != null)
            TargetVariable.PostRead(root);
         if( TargetTrimmedVariable != null)
            TargetTrimmedVariable.PostRead(root);
      }
   }



   /// <summary>
   /// Class used for the x and y input axes of a user item. Tables axes include
   /// a <c>SourceAxisIndexVariable</c> member, which is a collection of variables to be monitored so that
   /// the current value will be displayed on user items. This is only available on user items
   /// representing tables, but can be NULL to disable this monitoring.
   /// </summary>
   [XmlRoot("Ec3TableAxis")]
   public class Ec3TableAxis : Ec3AxisBase
   {
      /// <summary>
      /// Converts from an index variable to a lookup of the axis.
      /// </summary>
      [XmlElement("SourceAxisIndexMap")]
      public Ec3Binding SourceAxisIndexMap { get; set; }


      /// <summary>
      /// Collection of non-virtual variables to be monitored as this axis changes value,
      /// usually to indicate the current item in a table. Typically X and Y index values
      /// are monitored by cells in the input X and input Y table axes to indicate the
      /// current location of the output table value. If null, this monitoring is disabled.
      /// </summary>
      [XmlElement("SourceAxisIndexVariable")]
      public Ec3Binding SourceAxisIndexVariable { get; set; }

      /// <summary>
      /// Protected constructor for serialization. This should not be called directly by users of the library
      /// </summary>
      protected Ec3TableAxis() //protected constructor for serialization
      { }

      /// <summary>
      /// Generic constructor for user construction
      /// </summary>
      /// <param name="root"></param>
      public Ec3TableAxis( Ec3Document root) : base( root)
      { }


      /// <summary>
      /// Called by <c>Ec3Document</c> classes after XML-deserialization.
      /// </summary>
      /// <param name="root">Document that has been deserialized</param>
      public override void PostRead(Ec3Document root)
      {
         // Base members are re-rooted before the index map and the index variable bindings.
         base.PostRead( root);
         if( SourceAxisIndexMap != null)
            SourceAxisIndexMap.PostRead(root);
         if( SourceAxisIndexVariable != null)
            SourceAxisIndexVariable.PostRead(root);
      }
   }
}
