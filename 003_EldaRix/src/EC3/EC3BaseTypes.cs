using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EldaRix.EC3.DataModel;
using EldaRix.IO;

namespace EldaRix.EC3
{
    #region Enumerations

    // The type of checksum algorithm to be used.
    /// <summary>
    /// Indicates the type of checksum calculation for encoded strings
    /// </summary>
    public enum Ec3ChecksumType
    {
        /// <summary>
        /// No checksum calculation
        /// </summary>
        None = 0,
        /// <summary>
        /// 16-bit addition of all the bytes in the string
        /// </summary>
        Sum16,
        /// <summary>
        /// Negation of the 16-bit addition of all the bytes in the string
        /// </summary>
        NegateSum16
    };

    /// <summary>
    /// The defines the type of fault detection that the data item can be used for
    /// </summary>
    public enum Ec3DataItemAccessType
    {
        ///<summary>
        /// No Fault Detection
        /// </summary>
        [EnumStringKeys("Str_Enums_Ec3DataItemAccessType_None")]
        None,
        /// <summary>
        /// Channel Only
        /// </summary>
        [EnumStringKeys("Str_Enums_Ec3DataItemAccessType_Channel")]
        Channel,
        /// <summary>
        /// Static Only
        /// </summary>
        [EnumStringKeys("Str_Enums_Ec3DataItemAccessType_Static")]
        Static,
        /// <summary>
        /// Static or Channel
        /// </summary>
        [EnumStringKeys("Str_Enums_Ec3DataItemAccessType_StaticOrChannel")]
        StaticOrChannel,
        /// <summary>
        /// Read Only, Static
        /// </summary>
        [EnumStringKeys("Str_Enums_Ec3DataItemAccessType_ReadOnlyStatic")]
        ReadOnlyStatic,
        /// <summary>
        /// Read Only, Volatile
        /// </summary>
        [EnumStringKeys("Str_Enums_Ec3DataItemAccessType_ReadOnlyVolatile")]
        ReadOnlyVolatile,
        /// <summary>
        /// Read Only, Static or Channel
        /// </summary>
        [EnumStringKeys("Str_Enums_Ec3DataItemAccessType_ReadOnlyStaticOrChannel")]
        ReadOnlyStaticOrChannel
    };

    /// <summary>
    /// Defines the binary storage type of a data item
    /// </summary>
    public enum Ec3DataItemDataType
    {
        /// <summary>
        /// No data type
        /// </summary>
        [EnumStringKeys("Str_Enums_Ec3DataItemDataType_None")]
        None,
        /// <summary>
        /// Unsigned 8-bit integer
        /// </summary>
        [EnumStringKeys("Str_Enums_Ec3DataItemDataType_Unsign_8")]
        Unsign_8,
        /// <summary>
        /// Unsigned 16-bit integer
        /// </summary>
        [EnumStringKeys("Str_Enums_Ec3DataItemDataType_Unsign_16")]
        Unsign_16,
        /// <summary>
        /// Unsigned 24-bit integer
        /// </summary>
        [EnumStringKeys("Str_Enums_Ec3DataItemDataType_Unsign_24")]
        Unsign_24,
        /// <summary>
        /// Unsigned 32-bit integer
        /// </summary>
        [EnumStringKeys("Str_Enums_Ec3DataItemDataType_Unsign_32")]
        Unsign_32,
        /// <summary>
        /// Signed 8-bit integer
        /// </summary>
        [EnumStringKeys("Str_Enums_Ec3DataItemDataType_Sign_8")]
        Sign_8,
        /// <summary>
        /// Signed 16-bit integer
        /// </summary>
        [EnumStringKeys("Str_Enums_Ec3DataItemDataType_Sign_16")]
        Sign_16,
        /// <summary>
        /// Signed 24-bit integer
        /// </summary>
        [EnumStringKeys("Str_Enums_Ec3DataItemDataType_Sign_24")]
        Sign_24,
        /// <summary>
        /// Signed 32-bit integer
        /// </summary>
        [EnumStringKeys("Str_Enums_Ec3DataItemDataType_Sign_32")]
        Sign_32,
        /// <summary>
        /// Signed 64-bit integer
        /// </summary>
        [EnumStringKeys("Str_Enums_Ec3DataItemDataType_Sign_64")]
        Sign_64,
        /// <summary>
        /// 32-bit floating point
        /// </summary>
        [EnumStringKeys("Str_Enums_Ec3DataItemDataType_Float_32")]
        Float_32,
        /// <summary>
        /// 64-bit floating point
        /// </summary>
        [EnumStringKeys("Str_Enums_Ec3DataItemDataType_Float_64")]
        Float_64
    };

    /// <summary>
    /// Defines how the data is presented
    /// </summary>
    public enum Ec3DataFormat
    {
        /// <summary>
        /// Automatic formatting
        /// </summary>
        Auto,
        /// <summary>
        /// Decimal formatting
        /// </summary>
        Decimal,
        /// <summary>
        /// Binary formatting
        /// </summary>
        Binary,
        /// <summary>
        /// Hexadecimal formatting
        /// </summary>
        Hexadecimal,
        /// <summary>
        /// Octal formatting
        /// </summary>
        Octal,
        /// <summary>
        /// Scaled formatting
        /// </summary>
        Scaled,
        /// <summary>
        /// Text formatting
        /// </summary>
        Text,
        /// <summary>
        /// ASCII formatting
        /// </summary>
        Ascii,
        /// <summary>
        /// Reverse ASCII formatting
        /// </summary>
        ReverseAscii
    };

    // This defines the type of scaling used for converting the unscaled binary data to a scaled value
    /// <summary>
    /// The type of unscaled to scaled conversion
    /// </summary>
    public enum Ec3ScaleType
    {
        /// <summary>
        /// Simple multiply to go from unscaled to scaled and divide to go from scaled to unscaled.
        /// </summary>
        Linear,
        /// <summary>
        /// The unscaled value is multiplied into the scaling divisor to determine the scaled value, 
        /// and the unscaled value is the remainder of the scaling divisor by the scaled value.
        /// </summary>
        Reciprocal
    };

    /// <summary>
    /// This indicates whether the scaled value uses a standard units
    /// </summary>
    public enum Ec3ScalingUnitType
    {
        /// <summary>
        /// The scaled value uses a standard unit string
        /// </summary>
        Standard,
        /// <summary>
        /// The scaled value uses a custom unit string
        /// </summary>
        Custom
    };

    // Used to identify the type of EC3 TreeNode item
    /// <summary>
    /// The type of tree child items
    /// </summary>
    public enum Ec3TreeNodeItemType
    {
        /// <summary>
        /// The item is a Folder that may only contain other items
        /// </summary>
        Folder,
        /// <summary>
        /// The item is a DataItem displayed in a property grid 
        /// </summary>
        Item, 
        /// <summary>
        /// The item is a DataItem displayed in a list box or drop down list
        /// </summary>
        List,
        /// <summary>
        /// The item is a Worksheet that defines a user interface display
        /// </summary>
        Worksheet,
        /// <summary>
        /// The item is a Command (Script) that is only called due to user interaction
        /// </summary>
        Command,
        /// <summary>
        /// The item is a Setup (Script) call that is called whenever a refresh is required
        /// </summary>
        Setup,
        /// <summary>
        /// The item is a Script that is called automatically whenever a file is opened
        /// </summary>
        Script
    };

    // This identifies the type of a user item or script reference
    /// <summary>
    /// The type of source for a user item
    /// </summary>
    public enum Ec3UserItemSourceType
    {
        /// <summary>
        /// No binding source defined
        /// </summary>
        [EnumStringKeys("Str_Enums_Ec3UserItemSourceType_None")]
        None,
        /// <summary>
        /// A DataItem binding for the source
        /// </summary>
        [EnumStringKeys("Str_Enums_Ec3UserItemSourceType_DataItem")]
        DataItem,
        /// <summary>
        /// A Bitfield binding for the source
        /// </summary>
        [EnumStringKeys("Str_Enums_Ec3UserItemSourceType_Bitfield")]
        Bitfield,
        /// <summary>
        /// A Virtual binding for the source
        /// </summary>
        [EnumStringKeys("Str_Enums_Ec3UserItemSourceType_Virtual")]
        Virtual
    };

    // This identifies the user item type as used in the calibration file
    /// <summary>
    /// Defines the type of item as used in file calibrations
    /// </summary>
    public enum Ec3UserItemType
    {
        /// <summary>
        /// A variable that is indirectly driven
        /// </summary>
        [EnumStringKeys("Str_Enums_Ec3UserItemType_Channel")]
        Channel,
        /// <summary>
        /// A variable that is directly calibrated
        /// </summary>
        [EnumStringKeys("Str_Enums_Ec3UserItemType_Setting")]
        Setting,
        /// <summary>
        /// A 2 dimensional table of calibration values
        /// </summary>
        [EnumStringKeys("Str_Enums_Ec3UserItemType_Table2d")]
        Table2d,
        /// <summary>
        /// A 3 dimensional table of calibration values
        /// </summary>
        [EnumStringKeys("Str_Enums_Ec3UserItemType_Table3d")]
        Table3d,
        /// <summary>
        /// A 4 dimensional table of calibration values
        /// </summary>
        [EnumStringKeys("Str_Enums_Ec3UserItemType_Table4d")]
        Table4d
    };

    // header cell == header text (which may be derived from a user item by reference)
    // label cell == value/axis cell (which may be derived from a data item binding by reference)
    // user item edit cell == item cell (must be a user item edit cell)
    // user item value cell == data cell (must be a user item data view cell)
    /// <summary>
    /// The role of cells within calibration tables on worksheets
    /// </summary>
    public enum Ec3WorksheetTableCellType
    {
        /// <summary>
        /// The cell is a header cell showing text only
        /// </summary>
        HeaderText,
        /// <summary>
        /// The cell is a label cell showing text only
        /// </summary>
        LabelText,
        /// <summary>
        /// The cell is an item cell allowing editing
        /// </summary>
        UserItemEdit,
        /// <summary>
        /// The cell is a data cell showing current values
        /// </summary>
        UserItemValue
    };

    // Defines the order of operations for expressions
    /// <summary>
    /// Defines the order of operations for expressions
    /// </summary>
    public enum Ec3DataOperation
    {
        /// <summary>
        /// No operation
        /// </summary>
        None,
        /// <summary>
        /// Add two numbers
        /// </summary>
        Add,
        /// <summary>
        /// Subtract one number from another
        /// </summary>
        Subtract,
        /// <summary>
        /// Divide one number by another
        /// </summary>
        Divide,
        /// <summary>
        /// Multiply two numbers
        /// </summary>
        Multiply,
        /// <summary>
        /// Raise a number to a power
        /// </summary>
        Power,
        /// <summary>
        /// Modulus (division remainder) of two numbers
        /// </summary>
        Modulus,
        /// <summary>
        /// Bitwise AND two numbers
        /// </summary>
        BitAnd,
        /// <summary>
        /// Bitwise OR two numbers
        /// </summary>
        BitOr,
        /// <summary>
        /// Bitwise XOR two numbers
        /// </summary>
        BitXor,
        /// <summary>
        /// Bitwise NOT a number
        /// </summary>
        BitNot,
        /// <summary>
        /// Logical AND two booleans
        /// </summary>
        LogicalAnd,
        /// <summary>
        /// Logical OR two booleans
        /// </summary>
        LogicalOr,
        /// <summary>
        /// Compare that two numbers are equal
        /// </summary>
        LogicalEqual,
        /// <summary>
        /// Compare that two numbers are not equal
        /// </summary>
        LogicalNotEqual,
        /// <summary>
        /// Compare that one number is less that another
        /// </summary>
        LogicalLess,
        /// <summary>
        /// Compare that one number is less than or equal to another
        /// </summary>
        LogicalLessEqual,
        /// <summary>
        /// Compare that one number is more that another
        /// </summary>
        LogicalMore,
        /// <summary>
        /// Compare that one number is more than or equal to another
        /// </summary>
        LogicalMoreEqual,
        /// <summary>
        /// A conditional operation
        /// </summary>
        IfThenElse,
        /// <summary>
        /// A built-in internal function
        /// </summary>
        Function
    };

    // The type of binding for the Script operand
    /// <summary>
    /// The types of Script operands
    /// </summary>
    public enum Ec3ScriptOperandType
    {
        /// <summary>
        /// The operand is an unscaled number or array subscript
        /// </summary>
        UnscaledNumber,
        /// <summary>
        /// The operand is a scaled number
        /// </summary>
        ScaledNumber,
        /// <summary>
        /// The operand is a text that may include replaceable parameters
        /// </summary>
        Text,
        /// <summary>
        /// The operand is a name reference to a script variable
        /// </summary>
        VariableName,
        /// <summary>
        /// The operand is a reference to a user item
        /// </summary>
        Item,
        /// <summary>
        /// The operand is a sub-expression evaluated prior to the parent expression
        /// </summary>
        Expression
    };

    //This specifies the functionality of the string, as the string can be of several forms
    /// <summary>
    /// The visualization expression type
    /// </summary>
    public enum Ec3StateMappingType
    {
        /// <summary>
        /// The expression is a range of unscaled values
        /// </summary>  
        DecimalRange,
        /// <summary>
        /// The expression is a range of scaled values
        /// </summary>
        ScaledRange,
        /// <summary>
        /// The expression contains a mask that bitANDs the input and checks equality
        /// </summary>
        Mask
    };

    // Indicates the type of BindingSource to be used to bind to the data
    /// <summary>
    /// The type of file source binding
    /// </summary>
    public enum Ec3BindingType
    {
        /// <summary>
        /// The binding is not valid
        /// </summary>
        None,
        /// <summary>
        /// The binding is to a DataItem
        /// </summary>
        DataItem,
        /// <summary>
        /// The binding is to a BitField
        /// </summary>
        Bitfield,
        /// <summary>
        /// The binding is to a user item, and indirectly to a data item
        /// </summary>
        UserItem,
        /// <summary>
        /// The binding is to a virtual item
        /// </summary>
        VirtualItem,
        /// <summary>
        /// The binding is to a real constant item, if present
        /// </summary>
        ConstantItem,
        /// <summary>
        /// The binding is to an inline constant value
        /// </summary>
        InlineConstant
    };

    /// <summary>
    /// The type of data used in a binding to a file source
    /// </summary>
    public enum Ec3BindingDataType
    {
        /// <summary>
        /// The binding is not valid
        /// </summary>
        None,
        /// <summary>
        /// The binding is to a Boolean source
        /// </summary>
        Boolean,
        /// <summary>
        /// The binding is to an unscaled source
        /// </summary>
        Decimal,
        /// <summary>
        /// The binding is to a scaled source
        /// </summary>
        Real,
        /// <summary>
        /// The binding is to a state key source
        /// </summary>
        StateKey
    };

    /// <summary>
    /// The type of file source that was originally opened to define the document
    /// </summary>
    public enum Ec3DocumentSourceType
    {
        /// <summary>
        /// The document does not have an EC3 source (i.e. the document is empty or EC2)
        /// </summary>
        None,
        /// <summary>
        /// The document was opened from an EC3 file
        /// </summary>
        Ec3File,
        /// <summary>
        /// The document was opened from an EC2 file
        /// </summary>
        Ec2File
    };

    /// <summary>
    /// The type of file editing certification strictness
    /// </summary>
    public enum Ec3DocumentCertificateLevel
    {
        /// <summary>
        /// No certification applies, the file just exist
        /// </summary>
        Temporary,
        /// <summary>
        /// Attempts to fail any references to Producton data
        /// </summary>
        Draft,
        /// <summary>
        /// Force the file is branded/named as Draft of a different OEM
        /// </summary>
        DraftThirdParty,
        /// <summary>
        /// No restrictions
        /// </summary>
        Published
    };

    #endregion Enumerations


    /// <summary>
    /// Interface for file source bindings
    /// </summary>
    /// <remarks>
    /// <para>
    /// MCL file source definitions refer to data sources with <see cref="Key"/> values
    /// that are unique to the <see cref="ECUSystem"/>. 
    /// These are linked to so that they can be used by the file driven <see cref="IReadableDataNode"/>
    /// and <see cref="IWriteableDataNode"/> instances to provide dynamic access to data.
    /// </para>
    /// <para>
    /// Data may be single valued, or embedded in an array defined by the respective
    /// dimentional width, height, and depth properties.
    /// </para>
    /// </remarks>
    public interface IEc3BindingSource
    {
        /// <summary>
        /// The unique identifier which differentiates this binding source.
        /// </summary>
        string Key { get; }
        /// <summary>
        /// The horizontal axis size of the data structure, or 1 for a scalar item.
        /// </summary>
        /// <remarks>
        /// 0 may be returned to indicate that the axis is just beyond the end, which may 
        /// be converted to null by the return callback.
        /// </remarks>
        int Width { get; }
        /// <summary>
        /// The vertical axis size of the data structure, or 1 for a scalar item.
        /// </summary>
        /// <remarks>
        /// 0 may be returned to indicate that the axis is just beyond the end, which may 
        /// be converted to null by the return callback.
        /// </remarks>
        int Height { get; }
        /// <summary>
        /// The dimentional axis size of the data structure, or 1 for a scalar item.
        /// </summary>
        /// <remarks>
        /// 0 may be returned to indicate that the axis is just beyond the end, which may 
        /// be converted to null by the return callback.
        /// </remarks>
        int Depth { get; }
    }
}
