/*
 * Holds one electronic control unit template in memory and converts it to and from a
 * StructuredTextDocument made of labelled closed blocks. Reading runs Read(file or stream), then
 * newreaddocument, then Read(doc). Read(doc) resets everything, copies the parser's errors, fills
 * each section through readsection, readproperties or the two list readers, and finally runs
 * UpdateAllMetaData so elements can link to each other through PostRead. Writing runs Write(file
 * or stream), then Write(doc), which emits a header comment and every section in the order used
 * for reading. Problems found while reading are recorded in the shared Errors list, which element
 * Read calls also append to. The tree builders and prototype lookups work on the filled
 * ParameterFolders, Alarms and Variants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using EldaRix.Collections;
using EldaRix.TextFile;
using EldaRix.TextFile.Structured;

namespace EldaRix.DeviceDescription.EC2
{
    public class EC2Document : RENTEVANObject
    {
        // Properties section
        public string EC2Model;
        /// <summary>
        /// EC2Model, EC2Firmware and EC2Revision are never read from PROPERTIES. Only
        /// Read(filename) sets them, by decoding the path. Write puts them into the header comment,
        /// where a null value is joined in as empty text.
        /// </summary>
        public string EC2Firmware;
        public string EC2Revision;
        /// <summary>
        /// Set only after a file read or file write succeeds. The stream overloads leave it
        /// unchanged, and Reset does not clear it.
        /// </summary>
        public string LastPath;
        /// <summary>
        /// Filled from "Chip Start" with the 16-bit hex reader. A missing attribute gives a
        /// low-level error and leaves this at 0. It is always written back as hex.
        /// </summary>
        public UInt16 ChipStart;
        /// <summary>
        /// A value of 0 read from "Chip Length" is kept but adds a ChipLengthPropertyZero warning.
        /// </summary>
        public UInt32 ChipLength;
        /// <summary>
        /// A missing "Chip Comment Start" adds a warning and sets a local flag. If "Chip Comment
        /// Length" is then present, that flag adds a ChipCommentLengthWithNoStart warning.
        /// </summary>
        public UInt32 ChipCommentStart;
        public UInt16 ChipCommentLength;

        /// <summary>
        /// Filled from the "Chip ID Page" attribute. writeproperties emits all three Chip ID fields
        /// only when ChipIdLength is above 0, so a page or address saved with a zero length is
        /// dropped on the next write.
        /// </summary>
        public UInt16 ChipIdSerialSegment;
        public UInt16 ChipIdAddress;
        public UInt16 ChipIdLength;

        /// <summary>
        /// A "false" value adds an ECULoggingDisabled warning. Only true is written back, and the
        /// eight log fields are emitted only under it, so a disabled template loses its log offsets
        /// when rewritten.
        /// </summary>
        public Boolean ECULogging;
        /// <summary>
        /// Filled from "Log ECU Page", whereas LogStartSerialSegment below comes from "Log Start
        /// Page". Keep these two label mappings apart when editing readproperties or
        /// writeproperties.
        /// </summary>
        public UInt16 LogStartSegment;
        public UInt16 LogConditionOffset;
        public UInt16 LogInfoOffset;
        public UInt16 LogParameterOffset;
        public UInt16 LogDataOffset;
        /// <summary>
        /// Unlike the other log fields, this is read with Get32bitValue and written with SetValue
        /// rather than the hex pair. Change both sides together.
        /// </summary>
        public UInt32 LogMemorySize;
        public UInt16 LogStartSerialSegment;

        /// <summary>
        /// Filled from "Key Page", and PINAddress from "Key Address". If either attribute is
        /// present and both values end up 0, a PINAddressZero warning is added. They are written
        /// back when either one is nonzero.
        /// </summary>
        public UInt16 PINSerialSegment;
        public UInt16 PINAddress;

        public UInt32 ReservedFieldStart;
        public UInt16 ReservedFieldLength;
        /// <summary>
        /// Stays null unless "Chip Reserved Field Format" is present. A positive
        /// ReservedFieldLength with a null or empty list gives a ReservedFieldNoFormat error.
        /// </summary>
        public LinkedList<String> ReservedFieldFormat;

        /// <summary>
        /// Filled from "Chip Access Field Page". This field and AccessFieldAddress follow the same
        /// rules as the Key fields: a warning when present but both are 0, and written only when
        /// either is nonzero.
        /// </summary>
        public UInt16 AccessFieldSerialSegment;
        public UInt16 AccessFieldAddress;

        /// <summary>
        /// A "false" value adds a ProductionChipDisabled warning. The four production fields are
        /// written back only while this is true.
        /// </summary>
        public Boolean EnableProductionChip;
        public UInt16 ProductionChipSegment;
        public UInt16 ProductionChipAddress;
        public UInt16 ProductionKeyOffset;
        /// <summary>
        /// The only 8-bit value. It is read with Get8bitHexValue and written with SetHexValue.
        /// </summary>
        public Byte ProductionKeyValue;

        /// <summary>
        /// Null when the attribute is missing or empty, and otherwise upper-cased. All four Datasum
        /// fields are written when this is non-null or any of the three numbers is nonzero.
        /// </summary>
        public string DataChecksumMethod;
        public UInt32 DataChecksumRegionSize;
        public UInt16 DataChecksumStoreSegment;
        public UInt16 DataChecksumStoreAddress;

        // Sections
        public KeyedList<EC2HistoryEntry> History;
        /// <summary>
        /// Each KeyedList section is filled by readsection, keyed by the label of each open block.
        /// A repeated label is looked up to the element already created, not added as a second
        /// element.
        /// </summary>
        public KeyedList<EC2ParameterFolder> ParameterFolders;
        public KeyedList<EC2NumericScale> NumericScales;
        public KeyedList<EC2StringScale> StringScales;
        public KeyedList<EC2Parameter> Parameters;
        public KeyedList<EC2Variant> Variants;
        public KeyedList<EC2Collection> Collections;
        public KeyedList<EC2Alarm> Alarms;
        /// <summary>
        /// SpecialFunctions and SpecialInterfacePrototypes are plain lists filled from the lists
        /// inside their sections. They have no key and no duplicate check, and an entry is kept
        /// only when its own Read returns true.
        /// </summary>
        public LinkedList<EC2SpecialFunction> SpecialFunctions;
        public KeyedList<EC2MappingVector> MappingVectors;
        public KeyedList<EC2MappingControl> MappingControls;
        public KeyedList<EC2SetupFolder> SetupFolders;
        public KeyedList<EC2SetupDefinition> SetupDefinitions;
        public KeyedList<EC2MapProgram> MapPrograms;
        public KeyedList<EC2Trigger> Triggers;
        public KeyedList<EC2IncrementalDefault> IncrementalDefaults;
        public LinkedList<EC2SpecialInterfacePrototype> SpecialInterfacePrototypes;
        public KeyedList<EC2Matrix> Matrices;

        /// <summary>
        /// Rebuilt from scratch by keyvariantsbyownkey at the start of UpdateAllMetaData. It is
        /// keyed by each variant's Key, while Variants is keyed by the block label read in
        /// readsection.
        /// </summary>
        public KeyedList<EC2Variant> VariantsByOwnKey;

        // Error bucket
        public EC2DocumentErrorList Errors;

        /// <summary>
        /// Calling Reset here means every collection and Errors are non-null as soon as the object
        /// exists, so writers and lookups can run on a fresh document.
        /// </summary>
        public EC2Document()
            : base()
        {
            Reset();
        }

        #region Reading
        /// <summary>
        /// Puts every scalar back to 0, false or null and replaces every collection and the error
        /// list with new empty instances, so nothing from an earlier Read survives. LastPath is
        /// left as it was.
        /// </summary>
        public override void Reset()
        {
            EC2Model = null;
            EC2Firmware = null;
            EC2Revision = null;
            ChipStart = 0;
            ChipLength = 0;
            ChipCommentStart = 0;
            ChipCommentLength = 0;
            ChipIdSerialSegment = 0;
            ChipIdAddress = 0;
            ChipIdLength = 0;
            ECULogging = false;
            LogStartSegment = 0;
            LogConditionOffset = 0;
            LogInfoOffset = 0;
            LogParameterOffset = 0;
            LogDataOffset = 0;
            LogMemorySize = 0;
            LogStartSerialSegment = 0;
            PINSerialSegment = 0;
            PINAddress = 0;
            ReservedFieldStart = 0;
            ReservedFieldLength = 0;
            ReservedFieldFormat = null;
            AccessFieldSerialSegment = 0;
            AccessFieldAddress = 0;
            EnableProductionChip = false;
            ProductionChipSegment = 0;
            ProductionChipAddress = 0;
            ProductionKeyOffset = 0;
            ProductionKeyValue = 0;
            DataChecksumMethod = null;
            DataChecksumRegionSize = 0;
            DataChecksumStoreAddress = 0;
            DataChecksumStoreSegment = 0;
            Errors = new EC2DocumentErrorList();
            History = new KeyedList<EC2HistoryEntry>();
            ParameterFolders = new KeyedList<EC2ParameterFolder>();
            NumericScales = new KeyedList<EC2NumericScale>();
            StringScales = new KeyedList<EC2StringScale>();
            Parameters = new KeyedList<EC2Parameter>();
            Variants = new KeyedList<EC2Variant>();
            Collections = new KeyedList<EC2Collection>();
            Alarms = new KeyedList<EC2Alarm>();
            SpecialFunctions = new LinkedList<EC2SpecialFunction>();
            MappingVectors = new KeyedList<EC2MappingVector>();
            MappingControls = new KeyedList<EC2MappingControl>();
            SetupFolders = new KeyedList<EC2SetupFolder>();
            SetupDefinitions = new KeyedList<EC2SetupDefinition>();
            MapPrograms = new KeyedList<EC2MapProgram>();
            Triggers = new KeyedList<EC2Trigger>();
            IncrementalDefaults = new KeyedList<EC2IncrementalDefault>();
            SpecialInterfacePrototypes = new LinkedList<EC2SpecialInterfacePrototype>();
            Matrices = new KeyedList<EC2Matrix>();
            VariantsByOwnKey = new KeyedList<EC2Variant>();
        }

        /// <summary>
        /// Registers the begin/end label pair of every closed block the reader looks for. Each end
        /// label is "end " plus the upper-case label, which is the same form writesection produces.
        /// A new section needs a pair here as well as calls in Read and Write.
        /// </summary>
        protected StructuredTextDocument newreaddocument()
        {
            StructuredTextDocument doc = new StructuredTextDocument();
            doc.SetDocumentType(StructuredTextType.RentevanInformation);
            doc.AddClosedBlockLabels("HISTORY", "end HISTORY");
            doc.AddClosedBlockLabels("PROPERTIES", "end PROPERTIES");
            doc.AddClosedBlockLabels("PARAMETER PROTOTYPES", "end PARAMETER PROTOTYPES");
            doc.AddClosedBlockLabels("NUMERIC SCALES", "end NUMERIC SCALES");
            doc.AddClosedBlockLabels("STRING SCALES", "end STRING SCALES");
            doc.AddClosedBlockLabels("PARAMETER DEFINITIONS", "end PARAMETER DEFINITIONS");
            doc.AddClosedBlockLabels("COLLECTIONS", "end COLLECTIONS");
            doc.AddClosedBlockLabels("ALARMS", "end ALARMS");
            doc.AddClosedBlockLabels("SPECIAL FUNCTIONS", "end SPECIAL FUNCTIONS");
            doc.AddClosedBlockLabels("MAPPING VECTORS", "end MAPPING VECTORS");
            doc.AddClosedBlockLabels("MAPPING CONTROLS", "end MAPPING CONTROLS");
            doc.AddClosedBlockLabels("SETUP PROTOTYPES", "end SETUP PROTOTYPES");
            doc.AddClosedBlockLabels("SETUP DEFINITIONS", "end SETUP DEFINITIONS");
            doc.AddClosedBlockLabels("MAP PROGRAMS", "end MAP PROGRAMS");
            doc.AddClosedBlockLabels("TRIGGERS", "end TRIGGERS");
            doc.AddClosedBlockLabels("VARIANTS", "end VARIANTS");
            doc.AddClosedBlockLabels("INCREMENTAL DEFAULTS", "end INCREMENTAL DEFAULTS");
            doc.AddClosedBlockLabels("SPECIAL INTERFACE PROTOTYPES", "end SPECIAL INTERFACE PROTOTYPES");
            doc.AddClosedBlockLabels("MATRICES", "end MATRICES");
            return doc;
        }

        /// <summary>
        /// Throws away the current contents before checking doc. A null doc therefore still leaves
        /// the object reset, and Read returns false.
        /// </summary>
        public Boolean Read(StructuredTextDocument doc, Boolean abortonsyntaxerror)
        {
            Reset();
            if (doc == null)
                return false;

            // Every section reader searches from this root element. Its LineNumber is also used
            // for errors about missing or empty sections.
            StructuredTextElement root = doc.GetRoot();

            // Any error copied from the parser counts, whatever its level. With abortonsyntaxerror
            // set, even one copied note makes Read return false after the reset, so no sections
            // are loaded.
            Errors = new EC2DocumentErrorList();
            Errors.CopyStructuredTextErrors(doc.Errors);
            if (Errors.Count > 0)
            {
                if (abortonsyntaxerror == true)
                    return false;
            }

            // Each readsection call passes three level and type pairs: for a missing section, for
            // a section with no open blocks, and for a repeated block label. A level of None
            // suppresses that report. HISTORY, for example, warns when missing but only notes when
            // empty.
            readsection<EC2HistoryEntry>(root, History,
                "HISTORY",
                DocumentErrorLevel.Warning, EC2DocumentErrorType.HistorySectionNotFound,
                DocumentErrorLevel.Note, EC2DocumentErrorType.HistorySectionEmpty,
                DocumentErrorLevel.None, EC2DocumentErrorType.None);
            // PROPERTIES is read second, after HISTORY, in the same position Write uses.
            readproperties(root);
            readsection<EC2ParameterFolder>(root, ParameterFolders,
                "PARAMETER PROTOTYPES",
                DocumentErrorLevel.Warning, EC2DocumentErrorType.ParameterPrototypesSectionNotFound,
                DocumentErrorLevel.Warning, EC2DocumentErrorType.ParameterPrototypesEmpty,
                DocumentErrorLevel.None, EC2DocumentErrorType.None);
            readsection<EC2NumericScale>(root, NumericScales,
                "NUMERIC SCALES",
                DocumentErrorLevel.Warning, EC2DocumentErrorType.NumericScalesSectionNotFound,
                DocumentErrorLevel.Warning, EC2DocumentErrorType.NumericScalesEmpty,
                DocumentErrorLevel.Warning, EC2DocumentErrorType.NumericScaleNotUnique);
            readsection<EC2StringScale>(root, StringScales,
                "STRING SCALES",
                DocumentErrorLevel.Warning, EC2DocumentErrorType.StringScalesSectionNotFound,
                DocumentErrorLevel.Warning, EC2DocumentErrorType.StringScalesEmpty, 
                DocumentErrorLevel.Warning, EC2DocumentErrorType.StringScaleNotUnique);
            readsection<EC2Parameter>(root, Parameters,
                "PARAMETER DEFINITIONS",
                DocumentErrorLevel.Warning, EC2DocumentErrorType.ParameterDefinitionsSectionNotFound,
                DocumentErrorLevel.Warning, EC2DocumentErrorType.ParameterDefinitionsEmpty, 
                DocumentErrorLevel.Warning, EC2DocumentErrorType.ParameterDefinitionNotUnique);
            // A missing VARIANTS section gives only a note, and repeated variant labels are not
            // reported. Duplicate Key values are reported later by keyvariantsbyownkey instead.
            readsection<EC2Variant>(root, Variants,
                "VARIANTS",
                DocumentErrorLevel.Note, EC2DocumentErrorType.VariantsSectionNotFound,
                DocumentErrorLevel.None, EC2DocumentErrorType.None, 
                DocumentErrorLevel.None, EC2DocumentErrorType.None);
            readsection<EC2Collection>(root, Collections,
                "COLLECTIONS",
                DocumentErrorLevel.Note, EC2DocumentErrorType.CollectionsSectionNotFound,
                DocumentErrorLevel.None, EC2DocumentErrorType.None, 
                DocumentErrorLevel.Warning, EC2DocumentErrorType.CollectionNotUnique);
            readsection<EC2Alarm>(root, Alarms,
                "ALARMS",
                DocumentErrorLevel.Note, EC2DocumentErrorType.AlarmsSectionNotFound,
                DocumentErrorLevel.None, EC2DocumentErrorType.None,
                DocumentErrorLevel.Warning, EC2DocumentErrorType.AlarmNotUnique);
            // Special functions are read as lists, not open blocks, so they go through their own
            // reader rather than readsection.
            readspecialfunctions(root);
            readsection<EC2MappingVector>(root, MappingVectors,
                "MAPPING VECTORS",
                DocumentErrorLevel.Warning, EC2DocumentErrorType.MappingVectorsSectionNotFound,
                DocumentErrorLevel.None, EC2DocumentErrorType.None,
                DocumentErrorLevel.Warning, EC2DocumentErrorType.MappingVectorNotUnique);
            readsection<EC2MappingControl>(root, MappingControls,
                "MAPPING CONTROLS",
                DocumentErrorLevel.Warning, EC2DocumentErrorType.MappingControlsSectionNotFound,
                DocumentErrorLevel.None, EC2DocumentErrorType.None,
                DocumentErrorLevel.Warning, EC2DocumentErrorType.MappingControlNotUnique);
            readsection<EC2SetupFolder>(root, SetupFolders,
                "SETUP PROTOTYPES",
                DocumentErrorLevel.Note, EC2DocumentErrorType.SetupPrototypesSectionNotFound,
                DocumentErrorLevel.None, EC2DocumentErrorType.None, 
                DocumentErrorLevel.None, EC2DocumentErrorType.None);
            readsection<EC2SetupDefinition>(root, SetupDefinitions,
                "SETUP DEFINITIONS",
                DocumentErrorLevel.Note, EC2DocumentErrorType.SetupDefinitionsSectionNotFound,
                DocumentErrorLevel.None, EC2DocumentErrorType.None,
                DocumentErrorLevel.Warning, EC2DocumentErrorType.SetupDefinitionNotUnique);
            readsection<EC2MapProgram>(root, MapPrograms,
                "MAP PROGRAMS",
                DocumentErrorLevel.Note, EC2DocumentErrorType.MapProgramsSectionNotFound,
                DocumentErrorLevel.None, EC2DocumentErrorType.None,
                DocumentErrorLevel.Warning, EC2DocumentErrorType.MapProgramNotUnique);
            readsection<EC2Trigger>(root, Triggers,
                "TRIGGERS",
                DocumentErrorLevel.Note, EC2DocumentErrorType.TriggersSectionNotFound,
                DocumentErrorLevel.None, EC2DocumentErrorType.None,
                DocumentErrorLevel.Warning, EC2DocumentErrorType.TriggerNotUnique);
            readsection<EC2IncrementalDefault>(root, IncrementalDefaults,
                "INCREMENTAL DEFAULTS",
                DocumentErrorLevel.Note, EC2DocumentErrorType.IncrementalDefaultsSectionNotFound,
                DocumentErrorLevel.None, EC2DocumentErrorType.None,
                DocumentErrorLevel.None, EC2DocumentErrorType.None);
            readspecialinterfaceprototypes(root);
            readsection<EC2Matrix>(root, Matrices,
                "MATRICES",
                DocumentErrorLevel.Note, EC2DocumentErrorType.MatricesSectionNotFound,
                DocumentErrorLevel.None, EC2DocumentErrorType.None,
                DocumentErrorLevel.Warning, EC2DocumentErrorType.MatrixNotUnique);

            // Runs only after every section is loaded, so each element's PostRead can find objects
            // in any other section. Read returns true here whatever UpdateAllMetaData reports.
            UpdateAllMetaData();
            return true;
        }

        /// <summary>
        /// Parses the file with a reader prepared by newreaddocument, fills this object, and then
        /// decodes model, firmware and revision from the path. A failure at any step returns false
        /// without setting LastPath.
        /// </summary>
        public Boolean Read(string filename, Boolean abortonsyntaxerror)
        {
            StructuredTextDocument doc = newreaddocument();
            if (doc.Read(filename, true) == false)
                return false;
            if (Read(doc, abortonsyntaxerror) == false)
                return false;
            // Runs after Read(doc) on purpose. Read(doc) calls Reset, which would clear these
            // three values if they were decoded first.
            StringUtility.DecodeConfigPathname(filename,
                ref EC2Model, ref EC2Firmware, ref EC2Revision);
            LastPath = filename;
            return true;
        }

        /// <summary>
        /// Same as the file overload but without path decoding, so EC2Model, EC2Firmware and
        /// EC2Revision stay null and LastPath is unchanged.
        /// </summary>
        public Boolean Read(System.IO.Stream stream, Boolean abortonsyntaxerror)
        {
            if (stream == null)
                return false;
            StructuredTextDocument doc = newreaddocument();
            if (doc.Read(stream, true) == false)
                return false;
            if (Read(doc, abortonsyntaxerror) == false)
                return false;
            return true;
        }

        /// <summary>
        /// Reads every open block in the closed block named label into elements, keyed by the
        /// block's label. The generic constraints require each element type to be creatable with
        /// new(), to carry a string key, and to read and write itself.
        /// </summary>
        protected void readsection<T>(StructuredTextElement root,
            KeyedList<T> elements, String label,
            DocumentErrorLevel nosectionlevel,
            EC2DocumentErrorType nosectionerror,
            DocumentErrorLevel sectionemptylevel,
            EC2DocumentErrorType sectionemptyerror,
            DocumentErrorLevel notuniquelevel,
            EC2DocumentErrorType notuniqueerror)
            where T : IEC2ReadWritable, IStringKeyedObject, new()
        {
            StructuredTextBlock section, subsection;
            Boolean createdobject;
            T element;

            // The label is upper-cased before the lookup. A mixed-case label passed by a caller
            // still matches the upper-case names registered in newreaddocument.
            section = root.GetFirstClosedBlockWithLabel(label.ToUpper());
            if (section == null)
            {
                if (nosectionlevel != DocumentErrorLevel.None)
                    Errors.AddLast(new EC2DocumentError(nosectionlevel, nosectionerror, root.LineNumber));
                return;
            }

            subsection = section.GetFirstOpenBlock();
            // A section with no open blocks reports at the root's line, not the section's, and
            // returns without touching elements.
            if (subsection == null)
            {
                if (sectionemptylevel != DocumentErrorLevel.None)
                    Errors.AddLast(new EC2DocumentError(sectionemptylevel, sectionemptyerror, root.LineNumber));
                return;
            }
            // GetFirstOpenBlock and GetNextOpenBlock walk a position kept by section itself. The
            // loop must always advance through GetNextOpenBlock, or it would keep reading the same
            // block.
            while (subsection != null)
            {
                createdobject = true;
                // createdobject is set to true beforehand and comes back false when an element
                // with this label already existed. In that case element is the existing entry, not
                // a new one.
                element = elements.Get(subsection.GetBlockLabel(), ref createdobject);
                if (createdobject == false)
                {
                    if (notuniquelevel != DocumentErrorLevel.None)
                        Errors.AddLast(new EC2DocumentError(notuniquelevel, notuniqueerror, subsection.LineNumber));
                }

                // New elements are always read. A repeated label is read into the existing element
                // only when notuniquelevel compares below Warning; otherwise the duplicate block
                // is skipped after being reported.
                if (createdobject == true || notuniquelevel < DocumentErrorLevel.Warning)
                    element.Read(subsection, Errors);

                subsection = section.GetNextOpenBlock();
            }
        }

        /// <summary>
        /// Reads the single PROPERTIES block into the scalar fields. Each attribute is looked up by
        /// its exact label, and a missing optional attribute leaves the field at its Reset value.
        /// If the block is missing, one low-level error is added and nothing else is read.
        /// </summary>
        protected void readproperties(StructuredTextElement root)
        {
            StructuredTextBlock properties;
            StructuredTextAttribute temp;
            String[] splitplaces;
            String format;
            int i;
            bool anytest;

            properties = root.GetFirstClosedBlockWithLabel("PROPERTIES");
            if (properties == null)
            {
                Errors.AddLowLevelError(EC2DocumentErrorType.PropertiesSectionNotFound, root.LineNumber);
                return;
            }

            // Chip Start and Chip Length are the only attributes whose absence is a low-level
            // error. Chip Comment Start only warns, and the remaining attributes are silently
            // optional.
            temp = properties.GetFirstAttributeWithLabel("Chip Start");
            if (temp != null)
                ChipStart = temp.Get16bitHexValue();
            else
                Errors.AddLowLevelError(EC2DocumentErrorType.ChipStartPropertyNotFound, properties.LineNumber);

            temp = properties.GetFirstAttributeWithLabel("Chip Length");
            if (temp != null)
            {
                ChipLength = temp.Get32bitHexValue();
                if (ChipLength == 0)
                    Errors.AddWarning(EC2DocumentErrorType.ChipLengthPropertyZero, temp.LineNumber);
            }
            else
                Errors.AddLowLevelError(EC2DocumentErrorType.ChipLengthPropertyNotFound, properties.LineNumber);

            bool commstartbad = false;
            temp = properties.GetFirstAttributeWithLabel("Chip Comment Start");
            if (temp != null)
                ChipCommentStart = temp.Get32bitHexValue();
            else
            {
                Errors.AddWarning(EC2DocumentErrorType.ChipCommentStartPropertyNotFound, properties.LineNumber);
                commstartbad = true;
            }

            temp = properties.GetFirstAttributeWithLabel("Chip Comment Length");
            if (temp != null)
            {
                ChipCommentLength = temp.Get16bitHexValue();
                if (ChipCommentLength == 0)
                    Errors.AddWarning(EC2DocumentErrorType.ChipCommentLengthPropertyZero, temp.LineNumber);
                if (commstartbad == true)
                    Errors.AddWarning(EC2DocumentErrorType.ChipCommentLengthWithNoStart, temp.LineNumber);
            }

            temp = properties.GetFirstAttributeWithLabel("Chip ID Page");
            if (temp != null)
                ChipIdSerialSegment = temp.Get16bitHexValue();
            temp = properties.GetFirstAttributeWithLabel("Chip ID Address");
            if (temp != null)
                ChipIdAddress = temp.Get16bitHexValue();
            temp = properties.GetFirstAttributeWithLabel("Chip ID Length");
            if (temp != null)
            {
                ChipIdLength = temp.Get16bitHexValue();
                if (ChipIdLength == 0)
                    Errors.AddNote(EC2DocumentErrorType.ChipIdLengthPropertyZero, temp.LineNumber);
            }

            temp = properties.GetFirstAttributeWithLabel("ECU Logging");
            if (temp != null)
            {
                ECULogging = temp.GetBooleanValue();
                if (ECULogging == false)
                    Errors.AddWarning(EC2DocumentErrorType.ECULoggingDisabled, temp.LineNumber);
            }
            temp = properties.GetFirstAttributeWithLabel("Log Start Page");
            if (temp != null)
                LogStartSerialSegment = temp.Get16bitHexValue();
            temp = properties.GetFirstAttributeWithLabel("Log Condition Offset");
            if (temp != null)
                LogConditionOffset = temp.Get16bitHexValue();
            temp = properties.GetFirstAttributeWithLabel("Log Info Offset");
            if (temp != null)
                LogInfoOffset = temp.Get16bitHexValue();
            temp = properties.GetFirstAttributeWithLabel("Log Parameter Offset");
            if (temp != null)
                LogParameterOffset = temp.Get16bitHexValue();
            temp = properties.GetFirstAttributeWithLabel("Log Data Offset");
            if (temp != null)
                LogDataOffset = temp.Get16bitHexValue();
            temp = properties.GetFirstAttributeWithLabel("Log Memory Size");
            if (temp != null)
                LogMemorySize = temp.Get32bitValue();
            temp = properties.GetFirstAttributeWithLabel("Log ECU Page");
            if (temp != null)
                LogStartSegment = temp.Get16bitHexValue();

            // anytest records whether either Key attribute was present. This way a template that
            // omits both gets no warning, while one that lists them as 0 does.
            anytest = false;
            temp = properties.GetFirstAttributeWithLabel("Key Address");
            if (temp != null)
            {
                PINAddress = temp.Get16bitHexValue();
                anytest = true;
            }
            temp = properties.GetFirstAttributeWithLabel("Key Page");
            if (temp != null)
            {
                PINSerialSegment = temp.Get16bitHexValue();
                anytest = true;
            }
            // For example, "Key Address" of 0 with no "Key Page" sets anytest while both values
            // are 0, so the warning is added.
            if (anytest == true && PINAddress == 0 && PINSerialSegment == 0)
                Errors.AddWarning(EC2DocumentErrorType.PINAddressZero, properties.LineNumber);

            temp = properties.GetFirstAttributeWithLabel("Chip Reserved Field Start");
            if (temp != null)
                ReservedFieldStart = temp.Get32bitHexValue();
            temp = properties.GetFirstAttributeWithLabel("Chip Reserved Field Length");
            if (temp != null)
            {
                ReservedFieldLength = temp.Get16bitHexValue();
                if (ReservedFieldLength == 0)
                    Errors.AddWarning(EC2DocumentErrorType.ReservedFieldLengthZero, temp.LineNumber);
            }
            temp = properties.GetFirstAttributeWithLabel("Chip Reserved Field Format");
            if (temp != null)
            {
                // A new list is made as soon as the attribute exists. An empty value therefore
                // gives an empty list, not null, which the length check below treats the same way.
                ReservedFieldFormat = new LinkedList<string>();
                format = temp.GetValue();
                if (format != null)
                {
                    // Each piece is upper-cased and trimmed before comparing with "MOD". Empty
                    // pieces, such as from a trailing ';', are kept as empty entries.
                    splitplaces = format.Split(new char[] { ';' });
                    if (splitplaces != null)
                    {
                        anytest = false;
                        for (i = 0; i < splitplaces.Length; i++)
                        {
                            format = splitplaces[i];
                            format = format.ToUpper();
                            format = format.Trim();
                            // Every MOD piece adds a note and is left out of the list. After the
                            // loop, a single MOD is put at the front. For example, "a; mod ;b"
                            // gives A, MOD, B in the loop, and the list becomes MOD, A, B.
                            if (format == "MOD")
                            {
                                anytest = true;
                                Errors.AddNote(EC2DocumentErrorType.ReservedFieldMODNotFirst, temp.LineNumber);
                            }
                            else
                                ReservedFieldFormat.AddLast(format);
                        }
                        if (anytest == true)
                            ReservedFieldFormat.AddFirst("MOD");
                    }
                }
            }
            // Checked after both attributes are processed, because the length and format can be
            // read in either state. A zero length never needs a format.
            if (ReservedFieldLength > 0)
            {
                if (ReservedFieldFormat == null)
                    Errors.AddLowLevelError(EC2DocumentErrorType.ReservedFieldNoFormat, properties.LineNumber);
                else if (ReservedFieldFormat.Count == 0)
                    Errors.AddLowLevelError(EC2DocumentErrorType.ReservedFieldNoFormat, properties.LineNumber);
            }

            // Reuses anytest for the access field pair, with the same present-but-zero rule as the
            // Key pair above.
            anytest = false;
            temp = properties.GetFirstAttributeWithLabel("Chip Access Field Page");
            if (temp != null)
            {
                AccessFieldSerialSegment = temp.Get16bitHexValue();
                anytest = true;
            }
            temp = properties.GetFirstAttributeWithLabel("Chip Access Field Address");
            if (temp != null)
            {
                AccessFieldAddress = temp.Get16bitHexValue();
                anytest = true;
            }
            if (anytest == true && AccessFieldAddress == 0 && AccessFieldSerialSegment == 0)
                Errors.AddWarning(EC2DocumentErrorType.AccessFieldAddressZero, properties.LineNumber);

            temp = properties.GetFirstAttributeWithLabel("Enable Production Chip");
            if (temp != null)
            {
                EnableProductionChip = temp.GetBooleanValue();
                if (EnableProductionChip == false)
                    Errors.AddWarning(EC2DocumentErrorType.ProductionChipDisabled, temp.LineNumber);
            }
            temp = properties.GetFirstAttributeWithLabel("Production Chip Segment");
            if (temp != null)
                ProductionChipSegment = temp.Get16bitHexValue();
            temp = properties.GetFirstAttributeWithLabel("Production Chip Address");
            if (temp != null)
                ProductionChipAddress = temp.Get16bitHexValue();
            temp = properties.GetFirstAttributeWithLabel("Production Key Offset");
            if (temp != null)
                ProductionKeyOffset = temp.Get16bitHexValue();
            temp = properties.GetFirstAttributeWithLabel("Production Key Value");
            if (temp != null)
                ProductionKeyValue = temp.Get8bitHexValue();

            temp = properties.GetFirstAttributeWithLabel("Datasum Method");
            // Stored upper-cased so later comparisons do not depend on case; an empty value leaves
            // the method null. The Datasum attributes are read here and writeproperties emits them
            // again when any of them is set.
            if (temp != null && String.IsNullOrEmpty(temp.GetValue()) == false)
                DataChecksumMethod = temp.GetValue().ToUpper();
            temp = properties.GetFirstAttributeWithLabel("Datasum Region Size");
            if (temp != null)
                DataChecksumRegionSize = temp.Get32bitHexValue();
            temp = properties.GetFirstAttributeWithLabel("Datasum Store Segment");
            if (temp != null)
                DataChecksumStoreSegment = temp.Get16bitHexValue();
            temp = properties.GetFirstAttributeWithLabel("Datasum Store Address");
            if (temp != null)
                DataChecksumStoreAddress = temp.Get16bitHexValue();
        }

        /// <summary>
        /// Each list inside SPECIAL FUNCTIONS becomes one EC2SpecialFunction, kept only when its
        /// Read returns true. A missing section adds a note and leaves SpecialFunctions empty.
        /// </summary>
        protected void readspecialfunctions(StructuredTextElement root)
        {
            StructuredTextBlock section;
            StructuredTextList sublist;
            EC2SpecialFunction temp;

            section = root.GetFirstClosedBlockWithLabel("SPECIAL FUNCTIONS");
            if (section == null)
            {
                Errors.AddNote(EC2DocumentErrorType.SpecialFunctionsSectionNotFound, root.LineNumber);
                return;
            }

            // GetFirstList and GetNextList step through a position kept by section. The loop ends
            // when GetNextList returns null.
            sublist = section.GetFirstList();
            while (sublist != null)
            {
                temp = new EC2SpecialFunction();
                if (temp.Read(sublist, Errors) == true)
                    SpecialFunctions.AddLast(temp);
                
                sublist = section.GetNextList();
            }
        }

        /// <summary>
        /// Works exactly like readspecialfunctions, for the SPECIAL INTERFACE PROTOTYPES section,
        /// and adds a SpecialPrototypesSectionNotFound note when that section is absent.
        /// </summary>
        protected void readspecialinterfaceprototypes(StructuredTextElement root)
        {
            StructuredTextBlock section;
            StructuredTextList sublist;
            EC2SpecialInterfacePrototype temp;

            section = root.GetFirstClosedBlockWithLabel("SPECIAL INTERFACE PROTOTYPES");
            if (section == null)
            {
                Errors.AddNote(EC2DocumentErrorType.SpecialPrototypesSectionNotFound, root.LineNumber);
                return;
            }

            sublist = section.GetFirstList();
            while (sublist != null)
            {
                temp = new EC2SpecialInterfacePrototype();
                if (temp.Read(sublist, Errors) == true)
                    SpecialInterfacePrototypes.AddLast(temp);

                sublist = section.GetNextList();
            }
        }
        #endregion

        #region Writing
        /// <summary>
        /// Rebuilds doc completely from this object. Calling Reset on doc first means earlier
        /// content is discarded, not appended to. The sections follow the order Read uses.
        /// </summary>
        public Boolean Write(StructuredTextDocument doc)
        {
            if (doc == null)
                return false;

            doc.Reset();
            StructuredTextElement root = doc.GetRoot();

            root.AddComment("------------------------------------------------------------------------------");
            root.AddComment("");
            root.AddComment(EC2Model + " " + EC2Firmware + " revision " + EC2Revision );
            root.AddComment("");
            root.AddComment("ELECTRONIC CONTROL UNIT TEMPLATE FILE VERSION II");
            root.AddComment("Automatically generated by MCL.");
            root.AddComment("Avoid editing this file manually.");
            root.AddComment("");
            // The build line uses the local clock and the standard name of the current time zone.
            // Two writes of unchanged data can therefore still differ in this comment.
            root.AddComment(String.Format("Built {0} at {1} {2}",
                System.DateTime.Now.ToLongDateString(), System.DateTime.Now.ToLongTimeString(), System.TimeZone.CurrentTimeZone.StandardName));
            root.AddComment("");
            root.AddComment("------------------------------------------------------------------------------");
            root.AddBlankLine();

            // Sections are emitted even when their collections are empty. A template saved and
            // read back therefore finds empty sections rather than missing ones, and the
            // empty-section reports apply instead of the missing-section ones.
            writesection<EC2HistoryEntry>(root, History, "HISTORY");
            writeproperties(root);
            writesection<EC2ParameterFolder>(root, ParameterFolders, "PARAMETER PROTOTYPES");
            writesection<EC2NumericScale>(root, NumericScales, "NUMERIC SCALES");
            writesection<EC2StringScale>(root, StringScales, "STRING SCALES");
            writesection<EC2Parameter>(root, Parameters, "PARAMETER DEFINITIONS");
            writesection<EC2Variant>(root, Variants, "VARIANTS");
            writesection<EC2Collection>(root, Collections, "COLLECTIONS");
            writesection<EC2Alarm>(root, Alarms, "ALARMS");
            writespecialfunctions(root);
            writesection<EC2MappingVector>(root, MappingVectors, "MAPPING VECTORS");
            writesection<EC2MappingControl>(root, MappingControls, "MAPPING CONTROLS");
            writesection<EC2SetupFolder>(root, SetupFolders, "SETUP PROTOTYPES");
            writesection<EC2SetupDefinition>(root, SetupDefinitions, "SETUP DEFINITIONS");
            writesection<EC2MapProgram>(root, MapPrograms, "MAP PROGRAMS");
            writesection<EC2Trigger>(root, Triggers, "TRIGGERS");
            writesection<EC2IncrementalDefault>(root, IncrementalDefaults, "INCREMENTAL DEFAULTS");
            writespecialinterfaceprototypes(root);
            writesection<EC2Matrix>(root, Matrices, "MATRICES");
            return true;
        }

        /// <summary>
        /// Builds into a fresh StructuredTextDocument and writes it to the file. LastPath is
        /// updated only when both steps succeed.
        /// </summary>
        public Boolean Write(string filename)
        {
            StructuredTextDocument doc;

            doc = new StructuredTextDocument();
            if (Write(doc) == false)
                return false;
            if (doc.Write(filename) == false)
                return false;
            LastPath = filename;
            return true;
        }

        /// <summary>
        /// A null stream returns false before any document is built. Otherwise it works like the
        /// file overload but leaves LastPath alone.
        /// </summary>
        public Boolean Write(System.IO.Stream stream)
        {
            StructuredTextDocument doc;

            if (stream == null)
                return false;

            doc = new StructuredTextDocument();
            if (Write(doc) == false)
                return false;
            if (doc.Write(stream) == false)
                return false;
            return true;
        }

        /// <summary>
        /// Emits a three-line comment banner, then one closed block whose end label is "end " plus
        /// the upper-cased label. Each element writes its own content into the block in list order.
        /// The KeyedList sections are passed in as LinkedList, so element order is the list order.
        /// </summary>
        protected void writesection<T>(StructuredTextElement root,
            LinkedList<T> elements, String label)
            where T : IEC2ReadWritable
        {
            StructuredTextBlock section;
            LinkedListNode<T> node;

            string lab = label.ToUpper();
            string elab = "end " + label.ToUpper();

            root.AddComment("--------");
            root.AddComment(lab);
            root.AddComment("--------");
            section = new StructuredTextBlock(lab, elab);

            // Only a leading blank line is added inside the block. The special-function writers
            // add a blank line at the end as well.
            section.AddBlankLine();
            for (node = elements.First; node != null; node = node.Next)
                node.Value.Write(section);

            root.Add(section);
            root.AddBlankLine();
        }

        /// <summary>
        /// Writes the PROPERTIES block in the reverse of readproperties. Chip Start, Chip Length,
        /// Chip Comment Start and Chip Comment Length are always written, and each other group is
        /// written only when its condition holds. So reading a file and writing it back can drop
        /// attributes whose values were zero or disabled.
        /// </summary>
        protected void writeproperties(StructuredTextElement root)
        {
            StructuredTextBlock properties;
            StructuredTextAttribute temp;
            string format;

            root.AddComment("-----------");
            root.AddComment("PROPERTIES");
            root.AddComment("-----------");
            properties = new StructuredTextBlock("PROPERTIES", "end PROPERTIES");

            properties.AddBlankLine();

            temp = new StructuredTextAttribute("Chip Start");
            temp.SetHexValue(ChipStart);
            properties.Add(temp);
            temp = new StructuredTextAttribute("Chip Length");
            temp.SetHexValue(ChipLength);
            properties.Add(temp);

            temp = new StructuredTextAttribute("Chip Comment Start");
            temp.SetHexValue(ChipCommentStart);
            properties.Add(temp);
            temp = new StructuredTextAttribute("Chip Comment Length");
            temp.SetHexValue(ChipCommentLength);
            properties.Add(temp);

            // The Chip ID attributes are written in the order Length, Page, Address. Reading looks
            // each one up by label, so the order does not affect reading back.
            if (ChipIdLength > 0)
            {
                temp = new StructuredTextAttribute("Chip ID Length");
                temp.SetHexValue(ChipIdLength);
                properties.Add(temp);
                temp = new StructuredTextAttribute("Chip ID Page");
                temp.SetHexValue(ChipIdSerialSegment);
                properties.Add(temp);
                temp = new StructuredTextAttribute("Chip ID Address");
                temp.SetHexValue(ChipIdAddress);
                properties.Add(temp);
            }

            if (ECULogging == true)
            {
                temp = new StructuredTextAttribute("ECU Logging");
                temp.SetValue(true);
                properties.Add(temp);
                temp = new StructuredTextAttribute("Log Start Page");
                temp.SetHexValue(LogStartSerialSegment);
                properties.Add(temp);
                temp = new StructuredTextAttribute("Log Condition Offset");
                temp.SetHexValue(LogConditionOffset);
                properties.Add(temp);
                temp = new StructuredTextAttribute("Log Info Offset");
                temp.SetHexValue(LogInfoOffset);
                properties.Add(temp);
                temp = new StructuredTextAttribute("Log Parameter Offset");
                temp.SetHexValue(LogParameterOffset);
                properties.Add(temp);
                temp = new StructuredTextAttribute("Log Data Offset");
                temp.SetHexValue(LogDataOffset);
                properties.Add(temp);
                temp = new StructuredTextAttribute("Log Memory Size");
                temp.SetValue(LogMemorySize);
                properties.Add(temp);
                temp = new StructuredTextAttribute("Log ECU Page");
                temp.SetHexValue(LogStartSegment);
                properties.Add(temp);
            }

            // Matches the reader's rule. Writing both values as 0 would trigger a PINAddressZero
            // warning on the next read, so the pair is left out instead.
            if (PINAddress != 0 || PINSerialSegment != 0)
            {
                temp = new StructuredTextAttribute("Key Address");
                temp.SetHexValue(PINAddress);
                properties.Add(temp);
                temp = new StructuredTextAttribute("Key Page");
                temp.SetHexValue(PINSerialSegment);
                properties.Add(temp);
            }

            // The start and format are tied to a positive length. A start address saved with a
            // zero length is lost on the next write.
            if (ReservedFieldLength > 0)
            {
                temp = new StructuredTextAttribute("Chip Reserved Field Start");
                temp.SetHexValue(ReservedFieldStart);
                properties.Add(temp);
                temp = new StructuredTextAttribute("Chip Reserved Field Length");
                temp.SetHexValue(ReservedFieldLength);
                properties.Add(temp);
                // The format list is joined back with ';' and upper-cased. The list MOD, A, B
                // becomes "MOD;A;B", which the reader turns back into the same list. An empty list
                // writes an empty value.
                if (ReservedFieldFormat != null)
                {
                    format = "";
                    for (LinkedListNode<String> node = ReservedFieldFormat.First; node != null; node = node.Next)
                    {
                        format += node.Value.ToUpper();
                        if (node.Next != null)
                            format += ';';
                    }
                    temp = new StructuredTextAttribute("Chip Reserved Field Format");
                    temp.SetValue(format);
                    properties.Add(temp);
                }
            }

            if (AccessFieldSerialSegment != 0 || AccessFieldAddress != 0)
            {
                temp = new StructuredTextAttribute("Chip Access Field Address");
                temp.SetHexValue(AccessFieldAddress);
                properties.Add(temp);
                temp = new StructuredTextAttribute("Chip Access Field Page");
                temp.SetHexValue(AccessFieldSerialSegment);
                properties.Add(temp);
            }

            if (EnableProductionChip == true)
            {
                temp = new StructuredTextAttribute("Enable Production Chip");
                temp.SetValue(true);
                properties.Add(temp);
                temp = new StructuredTextAttribute("Production Chip Segment");
                temp.SetHexValue(ProductionChipSegment);
                properties.Add(temp);
                temp = new StructuredTextAttribute("Production Chip Address");
                temp.SetHexValue(ProductionChipAddress);
                properties.Add(temp);
                temp = new StructuredTextAttribute("Production Key Offset");
                temp.SetHexValue(ProductionKeyOffset);
                properties.Add(temp);
                temp = new StructuredTextAttribute("Production Key Value");
                temp.SetHexValue(ProductionKeyValue);
                properties.Add(temp);
            }

            // The numeric Datasum fields are written, possibly as 0, whenever any of the four
            // values is set. Only the method may be left out.
            if (DataChecksumMethod != null || DataChecksumRegionSize != 0 || DataChecksumStoreSegment != 0 || DataChecksumStoreAddress != 0)
            {
                if (DataChecksumMethod != null)
                {
                    temp = new StructuredTextAttribute("Datasum Method");
                    temp.SetValue(DataChecksumMethod);
                    properties.Add(temp);
                }
                temp = new StructuredTextAttribute("Datasum Region Size");
                temp.SetHexValue(DataChecksumRegionSize);
                properties.Add(temp);
                temp = new StructuredTextAttribute("Datasum Store Segment");
                temp.SetHexValue(DataChecksumStoreSegment);
                properties.Add(temp);
                temp = new StructuredTextAttribute("Datasum Store Address");
                temp.SetHexValue(DataChecksumStoreAddress);
                properties.Add(temp);
            }

            properties.AddBlankLine();

            root.Add(properties);
            root.AddBlankLine();
        }

        /// <summary>
        /// Writes every SpecialFunctions entry into one SPECIAL FUNCTIONS block, with a blank line
        /// before and after the entries. The section is written even when the list is empty.
        /// </summary>
        protected void writespecialfunctions(StructuredTextElement root)
        {
            StructuredTextBlock section;

            root.AddComment("-----------------");
            root.AddComment("SPECIAL FUNCTIONS");
            root.AddComment("-----------------");
            section = new StructuredTextBlock("SPECIAL FUNCTIONS", "end SPECIAL FUNCTIONS");

            section.AddBlankLine();

            for (LinkedListNode<EC2SpecialFunction> node = SpecialFunctions.First; node != null; node = node.Next)
                node.Value.Write(section);

            section.AddBlankLine();

            root.Add(section);
            root.AddBlankLine();
        }

        /// <summary>
        /// Same layout as writespecialfunctions, for the SpecialInterfacePrototypes list.
        /// </summary>
        protected void writespecialinterfaceprototypes(StructuredTextElement root)
        {
            StructuredTextBlock section;

            root.AddComment("----------------------------");
            root.AddComment("SPECIAL INTERFACE PROTOTYPES");
            root.AddComment("----------------------------");
            section = new StructuredTextBlock("SPECIAL INTERFACE PROTOTYPES", "end SPECIAL INTERFACE PROTOTYPES");

            section.AddBlankLine();

            for (LinkedListNode<EC2SpecialInterfacePrototype> node = SpecialInterfacePrototypes.First; node != null; node = node.Next)
                node.Value.Write(section);

            section.AddBlankLine();

            root.Add(section);
            root.AddBlankLine();
        }
        #endregion

        #region Metadata
        /// <summary>
        /// Indexes variants by their own key first, then calls PostRead on every element of seven
        /// of the keyed sections, passing this document. The sections go in the order folders,
        /// string scales, parameters, variants, collections, alarms, numeric scales.
        /// </summary>
        public Boolean UpdateAllMetaData()
        {
            Boolean flag = true;

            // Runs before any PostRead, so VariantsByOwnKey is complete by the time any element's
            // PostRead runs.
            keyvariantsbyownkey();

            flag |= updatemetadatasection<EC2ParameterFolder>(ParameterFolders);
            flag |= updatemetadatasection<EC2StringScale>(StringScales);
            flag |= updatemetadatasection<EC2Parameter>(Parameters);
            flag |= updatemetadatasection<EC2Variant>(Variants);
            flag |= updatemetadatasection<EC2Collection>(Collections);
            flag |= updatemetadatasection<EC2Alarm>(Alarms);
            flag |= updatemetadatasection<EC2NumericScale>(NumericScales);
            return flag;
        }

        /// <summary>
        /// Clears VariantsByOwnKey and adds every variant under its Key. When AddLast returns null,
        /// which the code treats as a key already taken, a VariantTagNotUnique high-level error
        /// naming that key is added and the later variant is left out of the index.
        /// </summary>
        protected Boolean keyvariantsbyownkey()
        {
            LinkedListNode<EC2Variant> variant;

            VariantsByOwnKey.Clear();
            for (variant = Variants.First; variant != null; variant = variant.Next)
            {
                if (VariantsByOwnKey.AddLast(variant.Value.Key, variant.Value, true) == null)
                    Errors.AddHighLevelError(EC2DocumentErrorType.VariantTagNotUnique, variant.Value.Key);
            }
            return true;
        }

        /// <summary>
        /// Returns false at once for an empty list without calling anything. Otherwise it calls
        /// PostRead on each element in list order and combines the results into the return value.
        /// </summary>
        protected Boolean updatemetadatasection<T>(LinkedList<T> section) where T : IEC2MetaDataContainer
        {
            LinkedListNode<T> node;
            Boolean flag = true;

            if (section.First == null)
                return false;
            for (node = section.First; node != null; node = node.Next)
                flag |= node.Value.PostRead(this);
            return flag;
        }
        #endregion
    
        #region Tree view handling

        /// <summary>
        /// Uses "English" as the language, matching the language that BuildEditorUserItemTreeView
        /// uses for the WinForms tree.
        /// </summary>
        public TreeItem GetEditorUserItemTree()
        {
            return GetEditorUserItemTree("English");
        }

        /// <summary>
        /// Builds a TreeItem tree from the folders whose Language matches, ignoring case. Each
        /// folder path is split on '|' by AddTitlePath. Each usable prototype gets an icon chosen
        /// by its parameter's dimensions and child items for linked alarm conditions and variants.
        /// </summary>
        public TreeItem GetEditorUserItemTree(string language)
        {
            // Built up a set of nodes for each folder
            // Once nodes for everything are built up (willed by default icons)
            // then for any parameters add their associated variant parameters and alarms

            TreeItem root = new TreeItem();
            root.Title = "User Interface";
            root.BothImageKeys = "folder";
            foreach (EC2ParameterFolder folder in ParameterFolders)
            {
                if (string.Compare(folder.Language, language, true) != 0)
                    continue;

                // A null result skips the folder and all its prototypes. The folder item's Data is
                // set to the folder object, so a later folder with the same path replaces it.
                TreeItem thisfolder = root.AddTitlePath(folder.FolderPath, "|", false, true);
                if (thisfolder == null)
                    continue;

                thisfolder.BothImageKeys = "folder";
                thisfolder.Data = folder;

                foreach (EC2ParameterPrototype prototype in folder.Prototypes)
                {
                    if (prototype.Parameter == null)
                        continue;

                    // The item is created before the Variant and Proteaus checks. Prototypes that
                    // fail those checks are dropped without being added, so variants appear only
                    // as children of their base parameter below.
                    TreeItem thisprototype = new TreeItem();
                    thisprototype.Title = prototype.Title;
                    thisprototype.Data = prototype;

                    if (prototype.Parameter is EC2Variant || prototype.Parameter.Proteaus == true)
                        continue;

                    // 0 dimensions means a realtime icon, 1 means a setting icon, and in both
                    // cases text-based parameters get the text variant. 2 means map_2d. Any other
                    // value, including anything above 2, falls to map_3d.
                    switch (prototype.Parameter.NumberDimensions)
                    {
                        case 0:
                            if (prototype.Parameter.IsTextBased == true)
                                thisprototype.BothImageKeys = "realtime_text";
                            else
                                thisprototype.BothImageKeys = "realtime_number";
                            break;
                        case 1:
                            if (prototype.Parameter.IsTextBased == true)
                                thisprototype.BothImageKeys = "setting_text";
                            else
                                thisprototype.BothImageKeys = "setting_number";
                            break;
                        case 2:
                            thisprototype.BothImageKeys = "map_2d";
                            break;
                        default:
                            thisprototype.BothImageKeys = "map_3d";
                            break;
                    }
                    
                    thisfolder.Children.Add(thisprototype);


                    // Write out any alarms linked to this parameter
                    var alarms = Alarms.Where(e => e.Parameter == prototype.Parameter);
                    foreach (EC2Alarm alarm in alarms)
                    {
                        foreach (EC2AlarmItem ai in alarm.Conditions)
                        {
                            EC2Parameter param = ai.TargetParameter;
                            if (param == null)
                                continue;
                            if (param.Prototypes.Count == 0)
                                continue;
                            EC2ParameterPrototype pp = param.Prototypes.First.Value;

                            TreeItem temp = new TreeItem();
                            temp.Title = pp.Title;
                            temp.Data = ai;
                            temp.BothImageKeys = "alarm";
                            thisprototype.Children.Add(temp);
                        }
                    }

                    // Write out any variants linked to this parameter
                    var variants = Variants.Where(e => e.BaseParameterLink == prototype.Parameter);
                    foreach (EC2Variant variant in variants)
                    {
                        if (variant.VariantPrototype == null)
                            continue;
                        EC2ParameterPrototype pp = variant.VariantPrototype;

                        TreeItem temp = new TreeItem();
                        temp.Title = pp.Title;
                        temp.Data = pp;
                        temp.BothImageKeys = "variant";
                        thisprototype.Children.Add(temp);
                    }
                }
            }

            // Called last so it covers every item added above, including folders created by
            // AddTitlePath.
            root.SetBothUnusedImageKeys("folder");

            return root;
        }

        /// <summary>
        /// Adds a "User Interface" node under the given WinForms node and fills it like
        /// GetEditorUserItemTree, but fixed to English. The folder path is built from SubPath and
        /// Title, and variant children come from each variant's first prototype instead of
        /// VariantPrototype.
        /// </summary>
        public void BuildEditorUserItemTreeView(TreeNode root)
        {
            // Built up a set of nodes for each folder
            // Once nodes for everything are built up (willed by default icons)
            // then for any parameters add their associated variant parameters and alarms
            TreeNode child = new TreeNode("User Interface");
            child.Tag = "Tree";
            child.ImageKey = child.SelectedImageKey = "folder";
            root.Nodes.Add(child);

            foreach (EC2ParameterFolder folder in ParameterFolders)
            {
                if (string.Compare(folder.Language, "English", true) != 0)
                    continue;

                string title;
                // For example, SubPath "Engine|Fuel" with Title "Injection" gives
                // "Engine|Fuel|Injection", which the loop below turns into three nested nodes.
                if (folder.SubPath != null && folder.SubPath != "")
                    title = string.Format("{0}|{1}", folder.SubPath, folder.Title);
                else
                    title = folder.Title;
                string[] titleparts = title.Split(new char[] { '|' });

                TreeNode current = child;
                for (int i = 0; i < titleparts.Length; i++)
                {
                    TreeNode next = null;
                    // Looks for an existing child with exactly this text, case-sensitive, so
                    // folders sharing a path prefix share nodes. A part that differs only in case
                    // creates a separate node.
                    foreach (TreeNode node in current.Nodes)
                    {
                        if (node.Text == titleparts[i])
                        {
                            next = node;
                            break;
                        }
                    }

                    if (next == null)
                    {
                        next = new TreeNode(titleparts[i]);
                        next.ImageKey = next.SelectedImageKey = "folder";
                        current.Nodes.Add(next);
                    }
                    current = next;
                }
                // Tag goes on the last node of the path. A later folder with the same full path
                // overwrites it.
                current.Tag = folder;

                foreach (EC2ParameterPrototype prototype in folder.Prototypes)
                {
                    if (prototype.Parameter == null)
                        continue;

                    TreeNode thisprototype = new TreeNode(prototype.Title);
                    thisprototype.Tag = prototype;

                    if (prototype.Parameter is EC2Variant || prototype.Parameter.Proteaus == true)
                        continue;

                    switch (prototype.Parameter.NumberDimensions)
                    {
                        case 0:
                            if (prototype.Parameter.IsTextBased == true)
                                thisprototype.ImageKey = "realtime_text";
                            else
                                thisprototype.ImageKey = "realtime_number";
                            break;
                        case 1:
                            if (prototype.Parameter.IsTextBased == true)
                                thisprototype.ImageKey = "setting_text";
                            else
                                thisprototype.ImageKey = "setting_number";
                            break;
                        case 2:
                            thisprototype.ImageKey = "map_2d";
                            break;
                        default:
                            thisprototype.ImageKey = "map_3d";
                            break;
                    }
                    // ImageKey is chosen first and then copied, so the node shows the same icon
                    // whether or not it is selected.
                    thisprototype.SelectedImageKey = thisprototype.ImageKey;

                    current.Nodes.Add(thisprototype);


                    // Write out any alarms linked to this parameter
                    var alarms = Alarms.Where(e => e.Parameter == prototype.Parameter);
                    foreach (EC2Alarm alarm in alarms)
                    {
                        foreach (EC2AlarmItem ai in alarm.Conditions)
                        {
                            EC2Parameter param = ai.TargetParameter;
                            if (param == null)
                                continue;
                            if (param.Prototypes.Count == 0)
                                continue;
                            EC2ParameterPrototype pp = param.Prototypes.First.Value;

                            TreeNode thisalarm = new TreeNode(pp.Title);
                            thisalarm.Tag = ai;
                            thisalarm.ImageKey = thisalarm.SelectedImageKey = "alarm";
                            thisprototype.Nodes.Add(thisalarm);
                        }
                    }

                    // Write out any variants linked to this parameter
                    var variants = Variants.Where(e => e.BaseParameterLink == prototype.Parameter);
                    foreach (EC2Variant variant in variants)
                    {
                        // A variant with no prototypes is skipped. Otherwise the node's Tag is the
                        // variant itself, unlike GetEditorUserItemTree, which stores the
                        // prototype.
                        if (variant.Prototypes.Count == 0)
                            continue;
                        EC2ParameterPrototype pp = variant.Prototypes.First.Value;

                        TreeNode thisvariant = new TreeNode(pp.Title);
                        thisvariant.Tag = variant;
                        thisvariant.ImageKey = thisvariant.SelectedImageKey = "variant";
                        thisprototype.Nodes.Add(thisvariant);
                    }
                }
            }
        }
        #endregion

        #region Prototype lookups
        /// <summary>
        /// Collects the prototype stored under key from each folder that has one, in folder order.
        /// The deferred query runs when the LinkedList is built, so the result is a snapshot, and
        /// it is empty when no folder has the key.
        /// </summary>
        public LinkedList<EC2ParameterPrototype> GetPrototypesForParameter(String key)
        {
            IEnumerable<EC2ParameterPrototype> found =
                ParameterFolders.Where(e => e.Prototypes.ContainsKey(key)).Select(e => e.Prototypes[key]);
            if (found == null)
                return new LinkedList<EC2ParameterPrototype>();

            return new LinkedList<EC2ParameterPrototype>(found);
        }

        /// <summary>
        /// True only when at least one prototype found under key across all folders is not
        /// Disabled. A key with no prototypes gives false.
        /// </summary>
        public Boolean IsParameterEnabled( String key )
        {
            LinkedList<EC2ParameterPrototype> prototypes;
            IEnumerable<EC2ParameterPrototype> found;

            prototypes = GetPrototypesForParameter(key);
            found = prototypes.Where(e => e.Disabled == false);
            if (found == null)
                return false;
            if (found.Count() < 1)
                return false;
            return true;
        }

        /// <summary>
        /// Returns the first prototype in list order that is not Disabled, or null when the list is
        /// null, empty, or contains only disabled prototypes.
        /// </summary>
        public EC2ParameterPrototype GetFirstEnabledPrototype(LinkedList<EC2ParameterPrototype> prototypes)
        {
            if (prototypes == null)
                return null;
            for (LinkedListNode<EC2ParameterPrototype> name = prototypes.First; name != null; name = name.Next)
            {
                if (name.Value.Disabled == false)
                    return name.Value;
            }
            return null;
        }

        /// <summary>
        /// Scans every prototype of every folder and compares the trimmed title with each trimmed
        /// prototype title, ignoring case when asked. All matches are returned, including ones from
        /// different folders, and a null or empty title gives an empty list.
        /// </summary>
        public LinkedList<EC2ParameterPrototype> GetAllPrototypesWithTitle(String title, Boolean ignorecase)
        {
            LinkedList<EC2ParameterPrototype> found = new LinkedList<EC2ParameterPrototype>();
            if (String.IsNullOrEmpty(title) == true)
                return found;

            title = title.Trim();
            for (LinkedListNode<EC2ParameterFolder> folder = ParameterFolders.First; folder != null; folder = folder.Next)
            {
                for (LinkedListNode<EC2ParameterPrototype> proto = folder.Value.Prototypes.First; proto != null; proto = proto.Next)
                {
                    if (String.Compare(title, proto.Value.Title.Trim(), ignorecase) == 0)
                        found.AddLast(proto.Value);
                }
            }
            return found;
        }
        #endregion
    }
}
