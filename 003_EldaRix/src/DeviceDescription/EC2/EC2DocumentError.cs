/*
 * Holds one problem found in an EC2 device description file and turns it into a single line of
 * text for display. Both constructors fix the severity level and the error type. One of them adds
 * a source line number. The other adds free informational text and sets the line number to -1,
 * which marks "no line". ToString builds its result in up to four steps: a severity tag carrying
 * the type's integer value, an optional line position, a fixed English message chosen by type, and
 * an optional bracketed info suffix. The fields are public and writable, so ToString reflects
 * whatever values they hold at the moment it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EldaRix.TextFile;

namespace EldaRix.DeviceDescription.EC2
{
    /// <summary>
    /// Class describing an EC2 error in the file structure
    /// </summary>
    public class EC2DocumentError
    {
        /// <summary>
        /// The severity level of the document error
        /// </summary>
        public DocumentErrorLevel Level;
        /// <summary>
        /// The type of error from 'EC2DocumentErrorType'
        /// </summary>
        public EC2DocumentErrorType Type;
        /// <summary>
        /// The line number of occurence of the error in the ec2 file
        /// </summary>
        public int LineNumber;
        /// <summary>
        /// Text describing the error
        /// </summary>
        public String Info;

        /// <summary>
        /// Constructor for 'EC2DocumentError'
        /// </summary>
        /// <param name="level">document error level</param>
        /// <param name="type">error type from the list of 'EC2DocumentErrorType'</param>
        /// <param name="linenumber">Line number where the error occured</param>
        public EC2DocumentError(DocumentErrorLevel level, EC2DocumentErrorType type, int linenumber)
        {
            // Level and Type are stored as given, without checks. Info stays null with this
            // constructor, so ToString never adds the angle-bracket suffix. Any line number of
            // zero or more is printed, including zero.
            this.Level = level;
            this.Type = type;
            this.LineNumber = linenumber;
        }

        /// <summary>
        /// Constructor for 'EC2DocumentError'
        /// </summary>
        /// <param name="level">document error level</param>
        /// <param name="type">error type from the list of 'EC2DocumentErrorType'</param>
        /// <param name="info">Informational text describing the error</param>
        public EC2DocumentError(DocumentErrorLevel level, EC2DocumentErrorType type, String info)
        {
            // Errors built this way carry no source position. Setting LineNumber to -1 is what
            // makes ToString's test of LineNumber >= 0 skip the line segment. Info may still be
            // null or empty, in which case no suffix is added either.
            this.Level = level;
            this.Type = type;
            this.LineNumber = -1;
            this.Info = info;
        }

        /// <summary>
        /// Builds the text in a fixed order, so the severity tag always leads and the info suffix
        /// always trails. Worked example: Level StructuralError, a Type whose integer value is 7,
        /// LineNumber 40 and Info "x". The result is "E7(StructuralError)&gt;  @ Line#40: ", then
        /// that type's message, then " &lt;x&gt;".
        /// </summary>
        public override string ToString()
        {
            // Starts empty so that a Level matched by none of the cases below leaves no prefix.
            // The output then begins directly with the line position or the message.
            string txt = "";

            // Severity level tags
            switch (this.Level)
            {
                // Notes get a one-letter tag followed by the type's integer value, taken by
                // casting the enum. For example, a Note whose type converts to 12 yields "N12> ".
                case DocumentErrorLevel.Note:
                    txt = String.Format("N{0}> ", (Int32)this.Type);
                    break;
                // Warnings use the same shape as notes with W in place of N, so the leading letter
                // alone tells the two apart.
                case DocumentErrorLevel.Warning:
                    txt = String.Format("W{0}> ", (Int32)this.Type);
                    break;
                // The three error levels fall through to one shared format. It adds the level's
                // enum name in parentheses, because the letter E alone would not say which kind of
                // error it is. For example, RelationalError with a type value of 3 gives
                // "E3(RelationalError)> ".
                case DocumentErrorLevel.SyntaxError:
                case DocumentErrorLevel.RelationalError:
                case DocumentErrorLevel.StructuralError:
                    txt = String.Format("E{0}({1})> ", (Int32)this.Type, this.Level.ToString());
                    break;
            }

            // Negative line numbers, as set by the info-only constructor, skip this step, while
            // zero counts as a real line. The tag ends in a space and this text starts with one,
            // so a line-numbered warning reads "W12>  @ Line#40: " before its message.
            if (this.LineNumber >= 0)
            {
                txt += String.Format(" @ Line#{0}: ", this.LineNumber);
            }

            // Picks one fixed English sentence per error type and appends it after the tag and
            // line position. The text is built here rather than stored on the object, so changing
            // what users see for a type means editing its case. Types without a case fall to
            // default and add nothing.
            switch (this.Type)
            {
                // None still produces a message, so an error object of this type prints as its tag
                // followed by "No error.".
                case EC2DocumentErrorType.None:
                    txt += "No error.";
                    break;
                case EC2DocumentErrorType.ListBadlyFormed:
                    txt += "List of structured text values badly formed. This list contains non-list token types.";
                    break;
                case EC2DocumentErrorType.AttributeBadlyFormed:
                    txt += "Attribute badly formed. The attribute contains non-attribute or non-list token types.";
                    break;
                case EC2DocumentErrorType.BlockBadlyFormed:
                    txt += "Block badly formed. A block was incorrectly formed.";
                    break;
                case EC2DocumentErrorType.BlockLabelEmpty:
                    txt += "Block label is empty. Blocks must have a label to be valid.";
                    break;
                // The History and Properties section messages only report that a section is absent
                // or empty. They carry no detail of their own, so any extra context has to come
                // through Info.
                case EC2DocumentErrorType.HistorySectionNotFound:
                    txt += "History section not found.";
                    break;
                case EC2DocumentErrorType.HistorySectionEmpty:
                    txt += "History section contains no entries.";
                    break;
                case EC2DocumentErrorType.PropertiesSectionNotFound:
                    txt += "Properties section not found.";
                    break;
                case EC2DocumentErrorType.ChipStartPropertyNotFound:
                    txt += "'Chip Start' property not found.";
                    break;
                case EC2DocumentErrorType.ChipLengthPropertyNotFound:
                    txt += "'Chip Length' property not found.";
                    break;
                // Several messages end with "Is this intentional?" because the condition they
                // report, such as a zero chip or comment length, switches a feature off rather
                // than making the file unreadable. The level passed to the constructor, not this
                // text, decides how severe the entry is shown.
                case EC2DocumentErrorType.ChipLengthPropertyZero:
                    txt += "'Chip Length' is zero, effectively disabling chip-file features. Is this intentional?";
                    break;
                case EC2DocumentErrorType.ChipCommentStartPropertyNotFound:
                    txt += "'Chip Comment Start' property not found, effectively disabling the comment field. Is this intentional?";
                    break;
                case EC2DocumentErrorType.ChipCommentLengthPropertyZero:
                    txt += "'Chip Comment Length' property is zero, effectively disabling the comment field. Is this intentional?";
                    break;
                case EC2DocumentErrorType.ChipCommentLengthWithNoStart:
                    txt += "A chip comment length was defined with no start.";
                    break;
                // The messages from here through the production chip case tell the user that
                // related properties will be stripped or corrected on the next save. This class
                // only reports that; it makes no change to any file itself.
                case EC2DocumentErrorType.ChipIdLengthPropertyZero:
                    txt += "'Chip Id Length' property is zero, effectively disabling this feature. The 'Chip Id' properties will be stripped from the file when next saved.";
                    break;
                case EC2DocumentErrorType.ECULoggingDisabled:
                    txt += "'ECU Logging' property is present but not TRUE, disabling this feature. The 'ECU logging' properties will be stripped from the file when next saved.";
                    break;
                case EC2DocumentErrorType.PINAddressZero:
                    txt += "The 'Key Address' property, which describes the PIN address, is zero, effectively disabling this feature. The 'Key' properties will be stripped from the file when next saved.";
                    break;
                case EC2DocumentErrorType.ReservedFieldLengthZero:
                    txt += "The 'Reserved Field Length' property is zero, effectively disabling this feature. All 'Reserved Field' related properties will be stripped from the file when next saved.";
                    break;
                case EC2DocumentErrorType.ReservedFieldMODNotFirst:
                    txt += "The 'MOD' format code of the reserved field should always be first. This will be automatically corrected when the file is next saved.";
                    break;
                case EC2DocumentErrorType.ReservedFieldNoFormat:
                    txt += "No format was specified for the reserved field.";
                    break;
                case EC2DocumentErrorType.AccessFieldAddressZero:
                    txt += "The 'Chip Access Field' address is zero, effectively disabling this feature. All references to the 'Access Field' properties will be stripped from the file when next saved.";
                    break;
                case EC2DocumentErrorType.ProductionChipDisabled:
                    txt += "The 'Enable Production Chip' property is false, disabling this feature. All references to the 'Production Chip' properties will be stripped from the file when next saved.";
                    break;
                // The parameter prototype messages embed the expected comma-separated layout: tag,
                // title, abbreviated title and description, with an optional DISABLED. This lets a
                // user see why a definition split into too few or too many parts. The layout is
                // plain text here and nothing in this class checks it.
                case EC2DocumentErrorType.ParameterPrototypesSectionNotFound:
                    txt += "Parameter Prototypes section not found.";
                    break;
                case EC2DocumentErrorType.ParameterPrototypesEmpty:
                    txt += "Parameter Prototypes section is empty.";
                    break;
                case EC2DocumentErrorType.ParameterPrototypeNotEnoughItems:
                    txt += "Parameter prototype does not have enough parts for a full definition. Format is: tag,title,abbreviated title,description[,DISABLED].";
                    break;
                case EC2DocumentErrorType.ParameterPrototypeTooManyItems:
                    txt += "Parameter prototype found with too many parts in the definition. Check that you don't have commas in the titles or description fields. Extra parts to the definition will be ignored.";
                    break;
                case EC2DocumentErrorType.ParameterPrototypeExpectedDisabled:
                    txt += "Parameter prototype definition - expected keyword DISABLED, but found other text. Is this a typo? Check also that you don't have commas in the titles or description fields.";
                    break;
                // Duplicate-tag messages appear here and again for scales, parameters,
                // collections, alarms, vectors, controls, setups, map programs, triggers and
                // matrices. Each of them tells the user that only the first definition is read.
                // They describe that rule; nothing in this class enforces it.
                case EC2DocumentErrorType.ParameterPrototypeNotUnique:
                    txt += "More than one parameter prototype with the same tag found in this parameter folder. Only the first definition will be read.";
                    break;
                // The numeric scale messages fall into two kinds. A missing scale minimum or
                // maximum, or an equal minimum and maximum, is described as making the scale
                // invalid. A missing display limit or interval is described as causing errors only
                // when the value is shown in a dial or similar.
                case EC2DocumentErrorType.NumericScaleNoUnit:
                    txt += "No 'Units' property found in numeric scale. Software will not display units for referencing parameters.";
                    break;
                case EC2DocumentErrorType.NumericScaleNoScaledMinimum:
                    txt += "No 'Scale Minimum' property found in numeric scale, which makes the scale invalid.";
                    break;
                case EC2DocumentErrorType.NumericScaleNoScaledMaximum:
                    txt += "No 'Scale Maximum' property found in numeric scale, which makes the scale invalid.";
                    break;
                case EC2DocumentErrorType.NumericScaleNoPrecision:
                    txt += "No 'Precision' property found in numeric scale. Decimal places displayed will be zero.";
                    break;
                case EC2DocumentErrorType.NumericScalePrecisionInvalid:
                    txt += "The decimal places in numeric scale is not a valid number.";
                    break;
                case EC2DocumentErrorType.NumericScaleNoDisplayMinimum:
                    txt += "No 'Display Minimum' property found in numeric scale. This will cause errors if displaying in a dial, etc.";
                    break;
                case EC2DocumentErrorType.NumericScaleNoDisplayMaximum:
                    txt += "No 'Display Maximum' property found in numeric scale. This will cause errors if displaying in a dial, etc.";
                    break;
                case EC2DocumentErrorType.NumericScaleNoDisplayInterval:
                    txt += "No 'Display Interval' property found in numeric scale. This will cause errors if displaying in a dial, etc.";
                    break;
                case EC2DocumentErrorType.NumericScaleMinEqualsMax:
                    txt += "'Scale Minimum' equals 'Scale Maximum' in numeric scale. This makes the scale invalid.";
                    break;
                case EC2DocumentErrorType.NumericScaleDisplayMinEqualsMax:
                    txt += "'Display Minimum' equals 'Display Maximum' in numeric scale. This will cause errors if displaying in a dial, etc.";
                    break;
                case EC2DocumentErrorType.NumericScaleDisplayIntervalZero:
                    txt += "'Display Interval' is defined as zero. This will cause errors if displaying in a dial, etc.";
                    break;
                case EC2DocumentErrorType.NumericScaleDisplayIntervalWrongSign:
                    txt += "'Display Interval' is the wrong sign.";
                    break;
                // Scale Points and Display Points of zero are reported as acceptable for realtime
                // use but a problem when the scale is used as a map axis. The per-axis form of
                // this condition appears later as the AxisScalingZero cases.
                case EC2DocumentErrorType.NumericScaleScalePointsZero:
                    txt += "'Scale Points' is defined as zero. OK for realtime parameters/settings but if this scale is used as an axis of a map, the map definition will be invalid.";
                    break;
                case EC2DocumentErrorType.NumericScaleDisplayPointsZero:
                    txt += "'Display Points' is defined as zero. If this scale is used as an axis of a map, display of the map may be invalid.";
                    break;
                case EC2DocumentErrorType.NumericScaleNotUnique:
                    txt += "More than one numeric scale with the same tag found. Only the first definition found will be read.";
                    break;
                case EC2DocumentErrorType.NumericScalesSectionNotFound:
                    txt += "Numeric Scales section not found.";
                    break;
                // The string scale item messages quote the layout language, title, mask and
                // result, with an optional colour. The colour-expected message points the user at
                // setting 'Colour Coded' to FALSE as the way to avoid it.
                case EC2DocumentErrorType.StringScaleItemNotEnoughItems:
                    txt += "String Scale item definition does not have enough parts. Format is: language,title,mask,result[,colour].";
                    break;
                case EC2DocumentErrorType.StringScaleItemTooManyItems:
                    txt += "String Scale item definition has too many parts, check that you do not have commas in the title. Format is: language,title,mask,result[,colour].";
                    break;
                case EC2DocumentErrorType.StringScaleItemExpectedColour:
                    txt += "Expected colour definition for string scale item but found none. Set 'Colour Coded' to FALSE if no colours are to be used.";
                    break;
                case EC2DocumentErrorType.StringScaleWrongNumberOfItems:
                    txt += "Mismatch between number of declared string-state items and the number of items listed.";
                    break;
                case EC2DocumentErrorType.StringScaleZeroItems:
                    txt += "String scale definition with no items.";
                    break;
                // The limits for parameter definitions are stated in the text itself. More than 3
                // dimensions is reported as too large, and bytes per cell of zero or more than 8
                // is reported as invalid.
                case EC2DocumentErrorType.ParameterNumberDimensionsTooLarge:
                    txt += "Number of Dimensions specified in parameter definition is greater than 3.";
                    break;
                case EC2DocumentErrorType.ParameterNumberDimensionsMissing:
                    txt += "Number of Dimensions attribute missing in parameter definition.";
                    break;
                case EC2DocumentErrorType.ParameterBytesPerCellInvalid:
                    txt += "Bytes per Cell specified in parameter definition is zero or greater than 8.";
                    break;
                case EC2DocumentErrorType.ParmaeterBytesPerCellMissing:
                    txt += "Bytes per Cell attribute missing in parameter definition.";
                    break;
                case EC2DocumentErrorType.ParameterAddressLengthMismatch:
                    txt += "The length of the Address field doesn't match the bytes-per-cell for this realtime variable. This will cause errors if this variable is read over serial.";
                    break;
                case EC2DocumentErrorType.ParameterAddressMissing:
                    txt += "Address attribute missing in parameter definition.";
                    break;
                case EC2DocumentErrorType.ParameterPageZeroOrMissing:
                    txt += "The Page attribute in this parameter definition is missing or set to zero for this realtime variable. This is only valid for legacy single-page ECUs (e.g. 956).";
                    break;
                // The axis messages name scale references by their key in the file. '0 = ' is the
                // output axis, and '1 = ', '2 = ' and '3 = ' are the primary, secondary and
                // tertiary axes, matching the 2D/3D/4D map wording.
                case EC2DocumentErrorType.ParameterBaseScalingMissing:
                    txt += "The output axis scale reference '0 = ' is missing or is empty.";
                    break;
                case EC2DocumentErrorType.ParameterDummyVariablesNotAdvised:
                    txt += "The use of dummy variables is not advised, they may cause map incompatiabilities.";
                    break;
                case EC2DocumentErrorType.ParameterNoOutputVariable:
                    txt += "No realtime variable specified for the output axis.";
                    break;
                // The remedy is part of this message: when a map cannot be trimmed, it advises
                // reusing the output axis variable as the trim variable.
                case EC2DocumentErrorType.ParameterNoTrimVariable:
                    txt += "No trimmed realtime variable specified for the output axis. If this map cannot be trimmed, please use the same variable as the output axis.";
                    break;
                case EC2DocumentErrorType.ParameterNoPrimaryAxisScaling:
                    txt += "The primary axis scale reference '1 = ' is missing or is empty for this 2D/3D/4D map.";
                    break;
                case EC2DocumentErrorType.ParameterNoPrimaryAxisVariable:
                    txt += "There is no primary axis realtime variable for this map.";
                    break;
                case EC2DocumentErrorType.ParameterNoSecondaryAxisScaling:
                    txt += "The secondary axis scale reference '2 = ' is missing or is empty for this 3D/4D map.";
                    break;
                case EC2DocumentErrorType.ParameterNoSecondaryAxisVariable:
                    txt += "There is no secondary axis realtime variable for this map.";
                    break;
                case EC2DocumentErrorType.ParameterNoTertiaryAxisScaling:
                    txt += "The tertiary axis scale reference '3 = ' is missing or is empty for this 4D map.";
                    break;
                case EC2DocumentErrorType.ParameterNoTertiaryAxisVariable:
                    txt += "There is no tertiary axis realtime variable for this map.";
                    break;
                case EC2DocumentErrorType.ParameterDefinitionsSectionNotFound:
                    txt += "Parameter Definitions section not found.";
                    break;
                case EC2DocumentErrorType.ParameterDefinitionNotUnique:
                    txt += "More than one parameter definition found with the same tag. Only the first definition will be read.";
                    break;
                case EC2DocumentErrorType.ParameterDefinitionsEmpty:
                    txt += "The Parameter Definitions section is empty.";
                    break;
                // The variant, collection, alarm and special function messages are short and name
                // no tag. When the failing definition needs identifying, that has to be supplied
                // through Info.
                case EC2DocumentErrorType.VariantNoTag:
                    txt += "No tag was specified for this variant.";
                    break;
                case EC2DocumentErrorType.VariantNoTitle:
                    txt += "No title was specified for this variant.";
                    break;
                case EC2DocumentErrorType.VariantsSectionNotFound:
                    txt += "Variants section was not found.";
                    break;
                case EC2DocumentErrorType.CollectionsSectionNotFound:
                    txt += "Collections section was not found.";
                    break;
                case EC2DocumentErrorType.CollectionEmpty:
                    txt += "Collection contains no items.";
                    break;
                case EC2DocumentErrorType.CollectionNotUnique:
                    txt += "More than one collection definition was found with the same tag. Only the first definition will be read.";
                    break;
                case EC2DocumentErrorType.AlarmWrongNumberOfItems:
                    txt += "Alarm definition has wrong number of parameters.";
                    break;
                case EC2DocumentErrorType.AlarmsSectionNotFound:
                    txt += "The Alarms section cannot be found.";
                    break;
                case EC2DocumentErrorType.AlarmNotUnique:
                    txt += "More than one alarm definition was found with the same tag. Only the first definition will be read.";
                    break;
                case EC2DocumentErrorType.SpecialFunctionsSectionNotFound:
                    txt += "Special function section cannot be found";
                    break;
                case EC2DocumentErrorType.SpecialFunctionWrongNumberOfItems:
                    txt += "Special function definition has wrong number of parameters.";
                    break;
                // The mapping vector and mapping control messages form parallel sets covering
                // title, byte count, address and default. Only vectors also report missing mode
                // definitions, which the message ties to a non-zero Mode Number of Bytes.
                case EC2DocumentErrorType.MappingVectorNoTitle:
                    txt += "Mapping vector has no English title.";
                    break;
                case EC2DocumentErrorType.MappingVectorNumberBytesInvalid:
                    txt += "Mapping vector has an invalid number of bytes.";
                    break;
                case EC2DocumentErrorType.MappingVectorNumberBytesMissing:
                    txt += "Mapping vector missing number of bytes definition.";
                    break;
                case EC2DocumentErrorType.MappingVectorAddressMissing:
                    txt += "Mapping vector missing address.";
                    break;
                case EC2DocumentErrorType.MappingVectorDefaultValueMissing:
                    txt += "Mapping vector missing default value.";
                    break;
                case EC2DocumentErrorType.MappingVectorModeDefinitionsMissing:
                    txt += "Mapping vector. Mapping vector defined as a having a mode setting (Mode Number of Bytes is non-zero), but mode definitions could not be found.";
                    break;
                case EC2DocumentErrorType.MappingVectorModeWrongNumberOfItems:
                    txt += "Mapping vector mode. Mode definition contains wrong number of parameters.";
                    break;
                case EC2DocumentErrorType.MappingVectorsSectionNotFound:
                    txt += "The Mapping Vectors section could not be found.";
                    break;
                case EC2DocumentErrorType.MappingVectorNotUnique:
                    txt += "More than one mapping vector definition was found with the same tag. Only the first definition will be read.";
                    break;
                case EC2DocumentErrorType.MappingControlNoTitle:
                    txt += "Mapping control has no English title.";
                    break;
                case EC2DocumentErrorType.MappingControlNumberBytesInvalid:
                    txt += "Mapping control has an invalid number of bytes.";
                    break;
                case EC2DocumentErrorType.MappingControlNumberBytesMissing:
                    txt += "Mapping control missing number of bytes definition.";
                    break;
                case EC2DocumentErrorType.MappingControlAddressMissing:
                    txt += "Mapping control missing address.";
                    break;
                case EC2DocumentErrorType.MappingControlDefaultVectorMissing:
                    txt += "Mapping control missing default vector.";
                    break;
                case EC2DocumentErrorType.MappingControlsSectionNotFound:
                    txt += "The Mapping Controls section could not be found.";
                    break;
                case EC2DocumentErrorType.MappingControlNotUnique:
                    txt += "More than one mapping control definition was found with the same tag. Only the first definition will be read.";
                    break;
                // The setup messages cover a missing section, duplicate tags, a missing source
                // chipfile, an empty item list, and item definitions with too few or too many
                // parameters.
                case EC2DocumentErrorType.SetupPrototypeWrongNumberOfItems:
                    txt += "Setup prototypes. Prototype definition contains wrong number of parameters.";
                    break;
                case EC2DocumentErrorType.SetupPrototypesSectionNotFound:
                    txt += "The Setup Prototypes section could not be found.";
                    break;
                case EC2DocumentErrorType.SetupDefinitionsSectionNotFound:
                    txt += "The Setup Definitions section could not be found.";
                    break;
                case EC2DocumentErrorType.SetupDefinitionNotUnique:
                    txt += "More than one setup definition was found with the same tag. Only the first definition will be read.";
                    break;
                case EC2DocumentErrorType.SetupDefinitionHasNoSourceChipfile:
                    txt += "This setup definition does not specify a source chipfile.";
                    break;
                case EC2DocumentErrorType.SetupDefinitionContainsNoItems:
                    txt += "This setup definition contains no map items to copy.";
                    break;
                case EC2DocumentErrorType.SetupDefinitionItemNotEnoughItems:
                    txt += "This setup definition item does not contain enough parameters.";
                    break;
                case EC2DocumentErrorType.SetupDefinitionItemTooManyItems:
                    txt += "This setup definition item contains too many parmeters.";
                    break;
                case EC2DocumentErrorType.MapProgramsSectionNotFound:
                    txt += "The map programs section could not be found.";
                    break;
                case EC2DocumentErrorType.MapProgramNotUnique:
                    txt += "More than one map program was found with the same tag. Only the first definition will be read.";
                    break;
                case EC2DocumentErrorType.MapProgramHasNoTitle:
                    txt += "Map Program is defined with no title.";
                    break;
                case EC2DocumentErrorType.MapProgramHasNoInstructions:
                    txt += "Map Program is defined with no instructions.";
                    break;
                case EC2DocumentErrorType.MapProgramInstructionWrongNumberOfItems:
                    txt += "Map Program instruction has the wrong number of parameters.";
                    break;
                // This message speaks of "this version", so it reads as a limit of the reader
                // rather than a fault in the file. How serious it appears still depends on Level.
                case EC2DocumentErrorType.MapProgramInstructionNotRecognised:
                    txt += "Map Program instruction is not recognised by this version.";
                    break;
                case EC2DocumentErrorType.TriggersSectionNotFound:
                    txt += "The Triggers section could not be found.";
                    break;
                case EC2DocumentErrorType.TriggerNotUnique:
                    txt += "More than one trigger definition was found with the same tag. Only the first definition will be read.";
                    break;
                case EC2DocumentErrorType.TriggerDefinitionNoItems:
                    txt += "Trigger definition contains no command items.";
                    break;
                case EC2DocumentErrorType.TriggerCommandWrongNumberOfItems:
                    txt += "Trigger command definiton contains the wrong number of parameters.";
                    break;
                // The unrecognised trigger type message names 'special code' as the expected
                // command type.
                case EC2DocumentErrorType.TriggerCommandUnrecognisedType:
                    txt += "Trigger command uses an unrecognised type (should be 'special code').";
                    break;
                case EC2DocumentErrorType.IncrementalDefaultNoItems:
                    txt += "Incremental default definition contains no setup items.";
                    break;
                case EC2DocumentErrorType.IncrementalDefaultsSectionNotFound:
                    txt += "Incremental defaults section could not be found.";
                    break;
                case EC2DocumentErrorType.SpecialPrototypesSectionNotFound:
                    txt += "Special Interface Prototypes section not found.";
                    break;
                case EC2DocumentErrorType.SpecialPrototypeWrongNumberOfItems:
                    txt += "Special Interface Prototype definition has wrong number of items.";
                    break;
                case EC2DocumentErrorType.MatricesSectionNotFound:
                    txt += "Matrices section not found";
                    break;
                case EC2DocumentErrorType.MatrixNotUnique:
                    txt += "More than one matrix has been defined with the same tag. Only the first will be read.";
                    break;
                case EC2DocumentErrorType.MatrixNoItems:
                    txt += "This matrix definition contains no items.";
                    break;
                // The cases from here on describe cross-references between definitions that do not
                // line up. Examples are a prototype with no matching parameter or variant, or an
                // axis scaling that cannot be found among the numeric scales.
                case EC2DocumentErrorType.ParameterPrototypeFolderEmptyPath:
                    txt += "Parameter prototype path definition is empty.";
                    break;
                case EC2DocumentErrorType.ParameterPrototypeHasNoFolder:
                    txt += "Parameter prototype found with no parent folder. (possible internal error).";
                    break;
                case EC2DocumentErrorType.ParameterPrototypeNoParameterDefinition:
                    txt += "Parameter prototype found with no matching parameter or variant definition.";
                    break;
                case EC2DocumentErrorType.VariantTagNotUnique:
                    txt += "More than one variant has been found with the same variant id tag. Only the first definition will be used.";
                    break;
                // The primary, secondary and tertiary cases come in matched triples: scaling not
                // found, scaling with zero Scale Points, and index length mismatch. Each triple
                // differs only in the axis name and its '1 =', '2 =' or '3 =' key.
                case EC2DocumentErrorType.ParameterPrimaryAxisScalingNotFound:
                    txt += "The primary axis scaling (1 =) of this parameter cannot be found in the list of numeric scales.";
                    break;
                case EC2DocumentErrorType.ParameterSecondaryAxisScalingNotFound:
                    txt += "The secondary axis scaling (2 =) of this parameter cannot be found in the list of numeric scales.";
                    break;
                case EC2DocumentErrorType.ParameterTertiaryAxisScalingNotFound:
                    txt += "The tertiary axis scaling (3 =) of this parameter cannot be found in the list of numeric scales.";
                    break;
                case EC2DocumentErrorType.ParameterPrimaryAxisScalingZero:
                    txt += "The primary axis scaling (1 =) of this parameter has it's 'Scale Points' attribute set to zero. It cannot be used as the axis of a map.";
                    break;
                case EC2DocumentErrorType.ParameterSecondaryAxisScalingZero:
                    txt += "The secondary axis scaling (2 =) of this parameter has it's 'Scale Points' attribute set to zero. It cannot be used as the axis of a map.";
                    break;
                case EC2DocumentErrorType.ParameterTertiaryAxisScalingZero:
                    txt += "The tertiary axis scaling (3 =) of this parameter has it's 'Scale Points' attribute set to zero. It cannot be used as the axis of a map.";
                    break;
                // The index mismatch messages compare the length of the 'Index n =' map with the
                // Scale Points of the matching axis scaling.
                case EC2DocumentErrorType.ParameterPrimaryAxisScalingMismatchWithIndex:
                    txt += "The length of the primary index map (Index 1 =) for this map does not match the axis length defined by the primary axis scaling (Scale Points attribute).";
                    break;
                case EC2DocumentErrorType.ParameterSecondaryAxisScalingMismatchWithIndex:
                    txt += "The length of the secondary index map (Index 2 =) for this map does not match the axis length indicated by the secondary axis scaling (Scale Points attribute).";
                    break;
                case EC2DocumentErrorType.ParameterTertiaryAxisScalingMismatchWithIndex:
                    txt += "The length of the tertiary index map (Index 3 =) for this map does not match the axis length indicated by the tertiary axis scaling (Scale Points attribute).";
                    break;
                case EC2DocumentErrorType.VariantBaseParameterNotFound:
                    txt += "The base parameter specified for this variant definition does not exist.";
                    break;
                // Types without a case add no message, so the output is then just the tag, any
                // line position and any info. An enum member shows text only once it has its own
                // case above.
                default:
                    break;
            }

            // Both null and empty Info are skipped, so only real text produces the suffix. Errors
            // from the line-number constructor never get a suffix, because their Info stays null.
            if ((this.Info != null) && (this.Info != ""))
            {
                // The suffix starts with a space and wraps Info in angle brackets. For example,
                // Info "Tag A" after a message ending in a full stop gives "... will be read. <Tag
                // A>".
                txt += " <";
                txt += this.Info;
                txt += ">";
            }

            // The result is empty only when all four parts are missing: Level is none of the five
            // handled values, LineNumber is negative, Type has no case, and Info is null or empty.
            return txt;
        }
    }
}
