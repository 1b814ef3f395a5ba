using System;
using System.Collections.Generic;
using System.Linq;
using EldaRix.Collections;
using EldaRix.Data;
using EldaRix.DeviceDescription.EC2;
using EldaRix.IO;
using EldaRix.TextFile;

namespace EldaRix.EC3
{
    /// <summary>
    /// Converts an EC2 template (DeviceDescription.EC2.EC2Document) into an EC3 document.
    /// <list type="bullet">
    /// <item>PROPERTIES give the RAM space, the chip file spaces (Chip Start, Chip Length), the comment
    /// field, the checksum (Datasum), the reserved field format and, for a production chip, the
    /// internal data properties.</item>
    /// <item>Each parameter definition and variant gives a data item and a user item with the same
    /// key (a variant uses its tag): 0 dimensions a channel in RAM, 1 a setting, 2 and 3 tables in
    /// the chip file, unless Data Class names the class. Sector is the segment.</item>
    /// <item>The value scale gives the output axis: a numeric scale maps the raw range of the cell
    /// linearly onto Scale Minimum..Scale Maximum, with its unit, precision and display range; a
    /// string scale gives a mask state map. Axis scales map the axis index 0..Scale Points-1 onto
    /// Scale Minimum..Scale Maximum.</item>
    /// <item>Prototypes give the titles (English first, other languages as localized identities),
    /// whether the item is browsable, and the user item tree.</item>
    /// <item>Collections give user item lists, alarms give alarm conditions on the watched item,
    /// special functions give command functions, mapping vectors and controls give the
    /// calibration interface, and history entries the change list.</item>
    /// </list>
    /// Setup prototypes and definitions, map programs, triggers, incremental defaults, special
    /// interface prototypes and matrices have no place in an EC3 document and are not converted.
    /// </summary>
    public class Ec2ToEc3Converter
    {
        public const string DefaultLanguage = "English";

        protected EC2Document m_ec2;
        protected Ec3Document m_ec3;
        protected string m_language;

        public Ec2ToEc3Converter()
        {
        }

        /// <summary>
        /// Reads and converts the .ec2 file. Returns null when it cannot be read, or when its
        /// errors are more severe than maximumlevel.
        /// </summary>
        public Ec3Document Convert(string pathname, DocumentErrorLevel maximumlevel)
        {
            DocumentErrorLevel errorlevel = DocumentErrorLevel.None;
            return Convert(pathname, maximumlevel, ref errorlevel);
        }

        /// <summary>
        /// As Convert(pathname, maximumlevel), also giving the most severe error level of the file.
        /// </summary>
        public Ec3Document Convert(string pathname, DocumentErrorLevel maximumlevel, ref DocumentErrorLevel errorlevel)
        {
            EC2Document ec2 = new EC2Document();
            bool read = ec2.Read(pathname, maximumlevel < DocumentErrorLevel.SyntaxError);
            errorlevel = ec2.Errors.GetOverallErrorLevel();
            if (!read)
            {
                return null;
            }
            return Convert(ec2, maximumlevel);
        }

        /// <summary>
        /// Converts a document already read. Returns null when its errors are more severe than
        /// maximumlevel; with RelationalError, for example, a file missing its PROPERTIES section
        /// (a structural error) is refused while unresolved references are accepted.
        /// </summary>
        public Ec3Document Convert(EC2Document ec2, DocumentErrorLevel maximumlevel)
        {
            if (ec2 == null)
            {
                return null;
            }
            if (ec2.Errors.GetOverallErrorLevel() > maximumlevel)
            {
                return null;
            }

            m_ec2 = ec2;
            m_ec3 = new Ec3Document();
            m_ec3.SetConversionSource(Ec3DocumentSourceType.Ec2File, ec2.LastPath);
            m_language = DefaultLanguage;
            if (!ec2.ParameterFolders.Any(e => String.Compare(e.Language, DefaultLanguage, true) == 0) && ec2.ParameterFolders.First != null)
            {
                m_language = ec2.ParameterFolders.First.Value.Language;
            }

            convertproperties();
            converthistory();

            foreach (EC2Parameter parameter in ec2.Parameters)
            {
                convertparameter(parameter);
            }
            foreach (EC2Variant variant in ec2.Variants)
            {
                convertparameter(variant);
            }
            // Links between user items are made once they all exist.
            foreach (EC2Parameter parameter in ec2.Parameters)
            {
                linkparameter(parameter);
            }
            foreach (EC2Variant variant in ec2.Variants)
            {
                linkparameter(variant);
            }

            converttree();
            convertcollections();
            convertalarms();
            convertspecialfunctions();
            convertmapping();

            return m_ec3;
        }

        #region Properties

        protected void convertproperties()
        {
            Ec3Properties properties = m_ec3.Properties;
            Ec3DataStructure structure = m_ec3.DataStructure;

            properties.DataSize = m_ec2.ChipLength;
            properties.DataSegmentAddress = 0;
            properties.DataOffsetAddress = m_ec2.ChipStart;

            structure.CreateRAMSpace();
            if (m_ec2.ChipLength > 0)
            {
                structure.CreateChipfile(m_ec2.ChipStart, m_ec2.ChipLength);
            }
            if (m_ec2.ReservedFieldFormat != null && m_ec2.ReservedFieldFormat.Count > 0)
            {
                structure.ReservedFieldFormat = String.Join(";", m_ec2.ReservedFieldFormat);
            }

            if (m_ec2.ChipCommentLength > 0)
            {
                Ec3AddressSpace space = structure.GetAddressSpace(DataClass.Chipfile, (UInt16)(m_ec2.ChipCommentStart >> 16), true);
                Ec3DataItem comment = space.CreateDataItem("COMMENT", (UInt16)(m_ec2.ChipCommentStart & 0xffff),
                    Ec3DataItemDataType.Unsign_8, Ec3DataItemAccessType.Static, m_ec2.ChipCommentLength, false);
                properties.CommentField = new Ec3CommentFieldProperties(m_ec3, comment);
            }

            if (m_ec2.EnableProductionChip)
            {
                Ec3InternalDataProperties internaldata = new Ec3InternalDataProperties(m_ec3);
                internaldata.Enabled = true;
                internaldata.CodeSegment = m_ec2.ProductionChipSegment;
                internaldata.CodeOffset = m_ec2.ProductionChipAddress;
                internaldata.FlagOffset = m_ec2.ProductionKeyOffset;
                internaldata.FlagValue = m_ec2.ProductionKeyValue;
                properties.InternalData = internaldata;
            }

            Ec3ChecksumType sumtype;
            if (m_ec2.DataChecksumMethod != null
                && Enum.TryParse<Ec3ChecksumType>(m_ec2.DataChecksumMethod, true, out sumtype)
                && sumtype != Ec3ChecksumType.None)
            {
                UInt32 size = (m_ec2.DataChecksumRegionSize != 0) ? m_ec2.DataChecksumRegionSize : m_ec2.ChipLength;
                if (size > 0)
                {
                    Ec3AddressSpace space = structure.GetAddressSpace(DataClass.Chipfile, m_ec2.DataChecksumStoreSegment, true);
                    Ec3DataItem sum = space.CreateDataItem("CHECKSUM", m_ec2.DataChecksumStoreAddress,
                        Ec3DataItemDataType.Unsign_16, Ec3DataItemAccessType.Static, false);
                    Ec3DataRegion region = new Ec3DataRegion(DataClass.Chipfile, 0, m_ec2.ChipStart, size);
                    properties.ChecksumProperties = new Ec3ChecksumProperties(m_ec3, region, sum);
                    properties.ChecksumProperties.SumType = sumtype;
                }
            }
        }

        protected void converthistory()
        {
            m_ec3.ChangeList = new SerializableLinkedList<Ec3ChangeListItem>();
            foreach (EC2HistoryEntry entry in m_ec2.History)
            {
                Ec3ChangeListItem item = new Ec3ChangeListItem();
                item.Label = entry.Key;
                item.Lines = new SerializableLinkedList<string>();
                foreach (string line in entry.Lines)
                {
                    item.Lines.AddLast(line);
                }
                item.PostRead(m_ec3);
                m_ec3.ChangeList.AddLast(item);
            }
        }

        #endregion
        #region Parameters

        /// <summary>
        /// The data class of a parameter: the one given, else RAM for realtime variables and the
        /// chip file for settings and maps.
        /// </summary>
        protected static DataClass getdataclass(EC2Parameter parameter)
        {
            if (parameter.DataClass != null && parameter.DataClass.Value < (byte)DataClass.NumberOf)
            {
                return (DataClass)parameter.DataClass.Value;
            }
            return (parameter.NumberDimensions == 0) ? DataClass.RAM : DataClass.Chipfile;
        }

        /// <summary>
        /// The prototype that titles the parameter: the first enabled one in the main language, else
        /// the first in the main language, else any.
        /// </summary>
        protected EC2ParameterPrototype getprototype(EC2Parameter parameter)
        {
            EC2ParameterPrototype found = null;
            foreach (EC2ParameterPrototype prototype in parameter.Prototypes)
            {
                if (prototype.Folder == null || String.Compare(prototype.Folder.Language, m_language, true) != 0) continue;
                if (!prototype.Disabled) return prototype;
                if (found == null) found = prototype;
            }
            if (found != null) return found;
            EC2Variant variant = parameter as EC2Variant;
            if (variant != null && variant.VariantPrototype != null) return variant.VariantPrototype;
            return (parameter.Prototypes.First != null) ? parameter.Prototypes.First.Value : null;
        }

        protected void convertparameter(EC2Parameter parameter)
        {
            Ec3DataItemDataType datatype = Ec3DataItem.GetIntegerTypeForCell(parameter.Signed, (byte)parameter.BytesPerCell);
            if (datatype == Ec3DataItemDataType.None || String.IsNullOrEmpty(parameter.Key))
            {
                return;
            }
            if (m_ec3.UserInterface.UserItems.ContainsKey(parameter.Key))
            {
                return;
            }

            int[] size = { 1, 1, 1 };
            for (int i = 0; i < parameter.NumberAxes; i++)
            {
                EC2NumericScale axis = parameter.AxisNumericScales[i];
                if (axis != null && axis.ScalePoints > 0) size[i] = axis.ScalePoints;
            }

            Ec3UserItemType type;
            switch (parameter.NumberDimensions)
            {
                case 0: type = Ec3UserItemType.Channel; break;
                case 1: type = Ec3UserItemType.Setting; break;
                case 2: type = Ec3UserItemType.Table2d; break;
                case 3: type = Ec3UserItemType.Table3d; break;
                default: type = Ec3UserItemType.Table4d; break;
            }
            Ec3DataItemAccessType access = (type == Ec3UserItemType.Channel) ? Ec3DataItemAccessType.Channel : Ec3DataItemAccessType.Static;

            Ec3AddressSpace space = m_ec3.DataStructure.GetAddressSpace(getdataclass(parameter), parameter.Sector, true);
            Ec3DataItem dataitem = space.CreateDataItem(parameter.Key, parameter.Address, datatype, access,
                size[0], size[1], size[2], false);
            if (dataitem == null)
            {
                return;
            }

            EC2ParameterPrototype prototype = getprototype(parameter);
            string title = (prototype != null && !String.IsNullOrEmpty(prototype.Title)) ? prototype.Title : parameter.Key;
            Ec3UserItem item = m_ec3.UserInterface.CreateUserItem(parameter.Key, type, title, dataitem);
            if (item == null)
            {
                return;
            }
            if (prototype != null)
            {
                item.Identity.AbbreviatedTitle = prototype.Abbreviated;
                item.Identity.Description = prototype.Description;
            }
            addlocalizedidentities(item.Identity, parameter);
            item.Browsable = parameter.Prototypes.Any(e => !e.Disabled) || (parameter is EC2Variant && prototype != null);

            if (parameter.OutputNumericScale != null)
            {
                setvaluescale(item.OutputAxis, parameter.OutputNumericScale, dataitem);
            }
            else if (parameter.OutputStringScale != null)
            {
                item.OutputAxis.StateMap = makestatemap(parameter.OutputStringScale);
            }

            Ec3TableAxis[] axes = { item.FirstInputAxis, item.SecondInputAxis, item.ThirdInputAxis };
            for (int i = 0; i < parameter.NumberAxes && i < axes.Length; i++)
            {
                if (axes[i] != null && parameter.AxisNumericScales[i] != null)
                {
                    setaxisscale(axes[i], parameter.AxisNumericScales[i]);
                }
            }
        }

        /// <summary>
        /// Titles of the parameter's prototypes in other languages, keyed by language.
        /// </summary>
        protected void addlocalizedidentities(Ec3Identity identity, EC2Parameter parameter)
        {
            foreach (EC2ParameterPrototype prototype in parameter.Prototypes)
            {
                if (prototype.Folder == null || String.IsNullOrEmpty(prototype.Folder.Language)) continue;
                string language = prototype.Folder.Language;
                if (String.Compare(language, m_language, true) == 0) continue;
                if (identity.LocalizedIdentities == null) identity.LocalizedIdentities = new KeyedList<Ec3Identity>();
                if (identity.LocalizedIdentities.ContainsKey(language)) continue;
                Ec3Identity localized = new Ec3Identity(m_ec3, prototype.Title, prototype.Abbreviated, prototype.Description);
                localized.Key = language;
                identity.LocalizedIdentities.AddLast(language, localized, true);
            }
        }

        /// <summary>
        /// The unit of a scale: a standard unit when the symbol or name is known, else a custom one.
        /// </summary>
        protected Ec3Scale makescale(EC2NumericScale scale, long x1, long x2)
        {
            string unit = scale.Units;
            bool custom = (unit == null || UnitDictionary.GetUnitFromSymbol(unit) == UnitDictionary.StandardUnits.None);
            Ec3Scale result = new Ec3Scale(m_ec3, x1, scale.ScaleMinimum, x2, scale.ScaleMaximum, unit, custom);
            result.DecimalPlaces = scale.Precision;
            return result;
        }

        /// <summary>
        /// The raw range of the cell maps onto Scale Minimum..Scale Maximum; the display range, when
        /// given, becomes the default range of the axis.
        /// </summary>
        protected void setvaluescale(Ec3RealAxis axis, EC2NumericScale scale, Ec3DataItem dataitem)
        {
            axis.Scaling = makescale(scale, dataitem.DecimalMinimum, dataitem.DecimalMaximum);
            if (scale.DisplayMinimum != scale.DisplayMaximum)
            {
                axis.DefaultRange = new Ec3AxisRange(m_ec3, scale.DisplayMinimum, scale.DisplayMaximum);
            }
        }

        /// <summary>
        /// The axis index 0..Scale Points-1 maps onto Scale Minimum..Scale Maximum. An axis of fewer
        /// than two points has no scale.
        /// </summary>
        protected void setaxisscale(Ec3TableAxis axis, EC2NumericScale scale)
        {
            if (scale.ScalePoints < 2)
            {
                return;
            }
            axis.Scaling = makescale(scale, 0, scale.ScalePoints - 1);
        }

        /// <summary>
        /// One masked state for each mask and result pair, titled in the main language (or the
        /// first language given), with the other languages as localized identities.
        /// </summary>
        protected Ec3StateMap makestatemap(EC2StringScale scale)
        {
            Ec3StateMap map = new Ec3StateMap(m_ec3, Ec3StateMappingType.Mask);
            Dictionary<string, Ec3StateMapping> states = new Dictionary<string, Ec3StateMapping>();
            IEnumerable<EC2StringScaleItem> ordered = scale.Items.Where(e => String.Compare(e.Language, m_language, true) == 0)
                .Concat(scale.Items.Where(e => String.Compare(e.Language, m_language, true) != 0));
            foreach (EC2StringScaleItem item in ordered)
            {
                string statekey = item.Mask.ToString("X") + ":" + item.Target.ToString("X");
                Ec3StateMapping state;
                if (!states.TryGetValue(statekey, out state))
                {
                    if (scale.ColourCoded)
                    {
                        state = map.AddMaskedState((long)item.Mask, (long)item.Target, item.Text, colourreftoargb(item.Colour));
                    }
                    else
                    {
                        state = map.AddMaskedState((long)item.Mask, (long)item.Target, item.Text);
                    }
                    states.Add(statekey, state);
                    continue;
                }
                if (String.IsNullOrEmpty(item.Language)) continue;
                if (state.Identity.LocalizedIdentities == null) state.Identity.LocalizedIdentities = new KeyedList<Ec3Identity>();
                Ec3Identity localized = new Ec3Identity(m_ec3, item.Text);
                localized.Key = item.Language;
                state.Identity.LocalizedIdentities.AddLast(item.Language, localized, true);
            }
            return map;
        }

        /// <summary>
        /// A Windows COLORREF (red in the low byte) as an opaque ARGB value.
        /// </summary>
        protected static UInt32 colourreftoargb(UInt32 colour)
        {
            UInt32 r = colour & 0xff;
            UInt32 g = (colour >> 8) & 0xff;
            UInt32 b = (colour >> 16) & 0xff;
            return 0xff000000 | (r << 16) | (g << 8) | b;
        }

        protected Ec3Binding bindtouseritem(string key)
        {
            if (String.IsNullOrEmpty(key)) return null;
            return m_ec3.UserInterface.CreateBindingToUserItem(key);
        }

        /// <summary>
        /// The output variables (Main, Trim) and, for each axis, the realtime variable and the
        /// index map, bound to their user items.
        /// </summary>
        protected void linkparameter(EC2Parameter parameter)
        {
            Ec3UserItem item = m_ec3.UserInterface.GetUserItem(parameter.Key);
            if (item == null) return;

            item.OutputAxis.TargetVariable = bindtouseritem(parameter.Main);
            item.OutputAxis.TargetTrimmedVariable = bindtouseritem(parameter.Trim);

            Ec3TableAxis[] axes = { item.FirstInputAxis, item.SecondInputAxis, item.ThirdInputAxis };
            for (int i = 0; i < parameter.NumberAxes && i < axes.Length; i++)
            {
                if (axes[i] == null) continue;
                axes[i].SourceAxisIndexVariable = bindtouseritem(parameter.AxisVariable[i]);
                axes[i].SourceAxisIndexMap = bindtouseritem(parameter.AxisIndex[i]);
            }
        }

        #endregion
        #region User interface

        /// <summary>
        /// The folders of the main language become the user item tree, each enabled prototype a
        /// link to its user item.
        /// </summary>
        protected void converttree()
        {
            foreach (EC2ParameterFolder folder in m_ec2.ParameterFolders)
            {
                if (String.Compare(folder.Language, m_language, true) != 0 || folder.FolderPath == null) continue;
                Ec3TreeNode node = m_ec3.UserInterface.UserItemTree.GetFolder(folder.FolderPath, '|', true);
                if (node == null) continue;
                foreach (EC2ParameterPrototype prototype in folder.Prototypes)
                {
                    if (prototype.Disabled || prototype.Parameter == null) continue;
                    string key = prototype.Parameter.Key;
                    if (!m_ec3.UserInterface.UserItems.ContainsKey(key)) continue;
                    if (node.Nodes.Any(e => e.ItemType == Ec3TreeNodeItemType.Item && String.Compare(e.ItemRef, key, true) == 0)) continue;
                    Ec3TreeNode link = new Ec3TreeNode(m_ec3, Ec3TreeNodeItemType.Item, m_ec3.UserInterface.UserItems[key].Key);
                    link.Parent = node;
                    node.Nodes.AddLast(link);
                }
            }
        }

        protected void convertcollections()
        {
            m_ec3.UserInterface.UserItemLists = new KeyedList<Ec3UserItemList>();
            foreach (EC2Collection collection in m_ec2.Collections)
            {
                Ec3UserItemList list = new Ec3UserItemList();
                list.Key = collection.Key;
                list.Identity = new Ec3Identity(m_ec3, collection.Key);
                list.UserItems = new SerializableLinkedList<string>();
                foreach (string key in collection.Items)
                {
                    if (m_ec3.UserInterface.UserItems.ContainsKey(key)) list.UserItems.AddLast(m_ec3.UserInterface.UserItems[key].Key);
                }
                list.PostRead(m_ec3);
                m_ec3.UserInterface.UserItemLists.AddLast(list.Key, list, true);
            }
        }

        /// <summary>
        /// Each condition of an alarm becomes a condition of the watched user item, triggered by the
        /// RAM byte at Segment:(Page,Address), whose output axis holds one alarm state for the mask
        /// and target, titled and sourced by the alarm variable.
        /// </summary>
        protected void convertalarms()
        {
            foreach (EC2Alarm alarm in m_ec2.Alarms)
            {
                Ec3UserItem item = m_ec3.UserInterface.GetUserItem(alarm.Key);
                if (item == null) continue;
                int n = 0;
                foreach (EC2AlarmItem condition in alarm.Conditions)
                {
                    n++;
                    string key = String.Format("{0}_ALARM{1}", alarm.Key, n);
                    Ec3AddressSpace space = m_ec3.DataStructure.GetAddressSpace(DataClass.RAM, condition.Segment, true);
                    Ec3DataItem flag = space.CreateDataItem(key, condition.BaseAddress,
                        Ec3DataItemDataType.Unsign_8, Ec3DataItemAccessType.Channel, false);
                    if (flag == null) continue;

                    string title = condition.AlarmVariable;
                    if (condition.TargetParameter != null)
                    {
                        EC2ParameterPrototype prototype = getprototype(condition.TargetParameter);
                        if (prototype != null && !String.IsNullOrEmpty(prototype.Title)) title = prototype.Title;
                    }

                    Ec3UserItemCondition result = new Ec3UserItemCondition();
                    result.Key = key;
                    result.Trigger = new Ec3Binding(m_ec3, flag);
                    result.Source = bindtouseritem(condition.AlarmVariable);
                    result.Identity = new Ec3Identity(m_ec3, title);
                    result.OutputAxis = new Ec3RealAxis(m_ec3);
                    result.OutputAxis.StateMap = new Ec3StateMap(m_ec3, Ec3StateMappingType.Mask);
                    result.OutputAxis.StateMap.AddMaskedState(condition.Mask, condition.Target, title).IsAlarm = true;
                    result.PostRead(m_ec3);
                    item.Conditions.AddLast(result);
                }
            }
        }

        #endregion
        #region Commands and calibration

        /// <summary>
        /// Special functions of the main language become command functions, keyed by their menu path
        /// and placed in the function tree by it.
        /// </summary>
        protected void convertspecialfunctions()
        {
            Ec3CommandFunctionInterface commands = m_ec3.CommandInterface;
            commands.PostRead(m_ec3);
            commands.FunctionTree = new Ec3TreeNode(m_ec3, (string)null);
            foreach (EC2SpecialFunction function in m_ec2.SpecialFunctions)
            {
                if (String.Compare(function.Language, m_language, true) != 0 || String.IsNullOrEmpty(function.Path)) continue;
                string key = commands.Functions.MakeUniqueKey(function.Path.ToUpper());
                if (key == null) continue;
                Ec3CommandFunction command = new Ec3CommandFunction(m_ec3, key,
                    function.InitialCode, function.ProceedCode, function.CommandString, function.ConfirmCode);
                command.Timeout = function.Timeout;
                int split = function.Path.LastIndexOf('|');
                command.Identity = new Ec3Identity(m_ec3, function.Path.Substring(split + 1));
                commands.Functions.AddLast(key, command, true);

                Ec3TreeNode folder = commands.FunctionTree.GetFolder((split > 0) ? function.Path.Substring(0, split) : null, '|', true);
                if (folder != null)
                {
                    Ec3TreeNode link = new Ec3TreeNode(m_ec3, Ec3TreeNodeItemType.Command, key);
                    link.Parent = folder;
                    folder.Nodes.AddLast(link);
                }
            }
        }

        /// <summary>
        /// Mapping vectors and controls become the calibration interface; their values become
        /// static data items in the chip file.
        /// </summary>
        protected void convertmapping()
        {
            if (m_ec2.MappingVectors.Count == 0 && m_ec2.MappingControls.Count == 0)
            {
                return;
            }
            Ec3CalibrationInterface calibration = new Ec3CalibrationInterface();
            calibration.PostRead(m_ec3);
            calibration.Vectors = new SerializableLinkedList<Ec3MappingVector>();
            calibration.Controls = new SerializableLinkedList<Ec3MappingControl>();

            foreach (EC2MappingVector vector in m_ec2.MappingVectors)
            {
                Ec3DataItem data = createmappingitem(vector.Key, vector.Sector, vector.Address, vector.NumberOfBytes);
                if (data == null) continue;
                Ec3MappingVector result = new Ec3MappingVector();
                result.PostRead(m_ec3);
                result.Key = vector.Key;
                result.DataRef = data.Key;
                result.DefaultValue = vector.DefaultValue;
                result.Identity = new Ec3Identity(m_ec3, vector.English ?? vector.Key);
                if (vector.ModeNumberOfBytes > 0)
                {
                    Ec3DataItem mode = createmappingitem(vector.Key + "_MODE", vector.ModeSector, vector.ModeAddress, vector.ModeNumberOfBytes);
                    if (mode != null) result.ModeRef = mode.Key;
                    result.DefaultModeValue = vector.DefaultModeValue;
                }
                result.Modes = new SerializableLinkedList<Ec3MappingVectorMode>();
                foreach (EC2MappingVectorMode mode in vector.Modes.Where(e => String.Compare(e.Language, m_language, true) == 0))
                {
                    Ec3MappingVectorMode resultmode = new Ec3MappingVectorMode();
                    resultmode.PostRead(m_ec3);
                    resultmode.Value = (UInt64)mode.Value;
                    resultmode.Identity = new Ec3Identity(m_ec3, mode.Title);
                    result.Modes.AddLast(resultmode);
                }
                calibration.Vectors.AddLast(result);
            }

            foreach (EC2MappingControl control in m_ec2.MappingControls)
            {
                Ec3DataItem data = createmappingitem(control.Key, control.Sector, control.Address, control.NumberOfBytes);
                if (data == null) continue;
                Ec3MappingControl result = new Ec3MappingControl();
                result.PostRead(m_ec3);
                result.DataRef = data.Key;
                result.DefaultVectorRef = control.DefaultVector;
                result.Identity = new Ec3Identity(m_ec3, control.English ?? control.Key);
                calibration.Controls.AddLast(result);
            }
            m_ec3.CalibrationInterface = calibration;
        }

        protected Ec3DataItem createmappingitem(string key, UInt16 segment, UInt16 address, int bytes)
        {
            Ec3DataItemDataType type = Ec3DataItem.GetIntegerTypeForCell(false, (byte)bytes);
            if (type == Ec3DataItemDataType.None) return null;
            Ec3AddressSpace space = m_ec3.DataStructure.GetAddressSpace(DataClass.Chipfile, segment, true);
            return space.CreateDataItem(key, address, type, Ec3DataItemAccessType.Static, false);
        }

        #endregion
    }
}
