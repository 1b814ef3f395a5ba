/*
 * Identifies a device class by family, model, variant, firmware major and minor, audience, alias
 * and description, serializable to XML, and ranks candidate files against it. A class is built
 * from fields or parsed from a nine-character device id. GetMatchProperties and
 * GetTemplateMatchProperties turn the relation between this class and a file into DeviceFileMatch
 * flags. GetClosestMatchingFile and GetClosestMatchingTemplateFile then walk those flags through a
 * fixed order of tie-breaks to pick the better of two files. A connected-device subclass adds port
 * names for display.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Linq;

namespace EldaRix.Identifiers
{
    /// <summary>
    /// The XmlInclude attributes let XmlSerializer write and read the three derived types wherever
    /// a DeviceClassIdentifier is declared.
    /// </summary>
    [XmlRoot("deviceClassIdentifier")]
    [XmlInclude(typeof(ConnectedDeviceIdentifier))]
    [XmlInclude(typeof(DeviceAssociatedFileIdentifier))]
    [XmlInclude(typeof(DeviceTemplateFileIdentifier))]
    public class DeviceClassIdentifier : IComparable<DeviceClassIdentifier>
    {
        [XmlAttribute("family")]
        public string Family;
        [XmlAttribute("model")]
        public string Model;
        [XmlAttribute("variant")]
        public char Variant;
        [XmlAttribute("major")]
        public char FirmwareMajor;
        [XmlAttribute("minor")]
        public uint FirmwareMinor;
        [XmlAttribute("audience")]
        public string Audience;
        [XmlElement("alias")]
        public string ModelAlias;
        [XmlElement("description")]
        public string Description;


        /// <summary>
        /// Combines major and minor into one sortable number. Digits map to 0-9, letters of either
        /// case to 10-35 and any other character to 0, then the major is scaled by 1000 and the
        /// minor added.
        /// </summary>
        [XmlIgnore]
        public uint FirmwareLevel
        {
            get
            {
                uint major = 0;

                if (this.FirmwareMajor >= '0' && this.FirmwareMajor <= '9')
                {
                    major = this.FirmwareMajor - (uint)'0';
                }

                if (this.FirmwareMajor >= 'A' && this.FirmwareMajor <= 'Z')
                {
                    major = this.FirmwareMajor - (uint)'A' + 10u;
                }

                if (this.FirmwareMajor >= 'a' && this.FirmwareMajor <= 'z')
                {
                    major = this.FirmwareMajor - (uint)'a' + 10u;
                }

                // For example major 'B' and minor 45 give 11 * 1000 + 45 = 11045. A minor parsed
                // from a device id is at most 999, so it never spills into the major part.
                return major * 1000 + this.FirmwareMinor;
            }
        }


        /// <summary>
        /// Drops the last digit of the level, so 11045 and 11049 both give group 11040.
        /// </summary>
        public uint FirmwareLevelGroup
        {
            get
            {
                return this.FirmwareLevel / 10u * 10u;
            }
        }


        /// <summary>
        /// Upper-cases the model and appends the variant in lower case unless the variant is the
        /// default zero character. Model "abc" with variant 'A' gives "ABCa", and a null model
        /// gives null.
        /// </summary>
        public string HardwareId
        {
            get
            {
                if (this.Model == null)
                    return null;

                if (this.Variant != 0)
                    return string.Format("{0}{1}", this.Model.ToUpper(), this.Variant.ToString().ToLower());

                return this.Model.ToUpper();
            }
        }


        /// <summary>
        /// Major character followed by the minor padded to three digits: 'B' and 45 give "B045".
        /// </summary>
        public string SoftwareId
        {
            get
            {
                return string.Format("{0}{1}", this.FirmwareMajor.ToString(), this.FirmwareMinor.ToString("D3"));
            }
        }


        public DeviceClassIdentifier()
        {
        }


        /// <summary>
        /// Sets the six class fields; alias and description stay null.
        /// </summary>
        public DeviceClassIdentifier(string family, string model, char variant, char firmwaremajor,
                                     uint firmwareminor, string audience)
        {
            this.Family = family;
            this.Model = model;
            this.Variant = variant;
            this.FirmwareMajor = firmwaremajor;
            this.FirmwareMinor = firmwareminor;
            this.Audience = audience;
        }


        /// <summary>
        /// Leaves Family and Audience null, and the match methods never set SameFamily or
        /// SameAudience while this side's value is null.
        /// </summary>
        public DeviceClassIdentifier(string model, char variant, char firmwaremajor, uint firmwareminor)
        {
            this.Model = model;
            this.Variant = variant;
            this.FirmwareMajor = firmwaremajor;
            this.FirmwareMinor = firmwareminor;
        }


        public DeviceClassIdentifier(string deviceid)
        {
            initfromdeviceid(deviceid, false);
        }


        public DeviceClassIdentifier(string deviceid, bool allowIntermediate)
        {
            initfromdeviceid(deviceid, allowIntermediate);
        }


        /// <summary>
        /// Shared by both parsing constructors. It throws a plain Exception before assigning any
        /// field if the id fails the check. Positions 1-3 become Model, 4 Variant, 5 FirmwareMajor
        /// and 6-8 the minor.
        /// </summary>
        protected void initfromdeviceid(string deviceid, bool allowIntermediate)
        {
            if (!DeviceClassIdentifier.IsValidDeviceId(deviceid, allowIntermediate))
            {
                throw new Exception("Attempt to init DeviceClassIdentifier with invalid device id: " + deviceid);
            }

            this.Model = deviceid.Substring(1, 3);
            this.Variant = deviceid.Substring(4, 1)[0];
            this.FirmwareMajor = deviceid.Substring(5, 1)[0];

            // A digit in the last place means a full three-digit minor. Otherwise only two digits
            // are parsed and scaled by ten. "#123A1045" gives minor 45, while the intermediate
            // "#123A104b" gives 4 * 10 = 40, which falls in the same FirmwareLevelGroup as minors
            // 40-49.
            if (deviceid[8] >= '0' && deviceid[8] <= '9')
            {
                this.FirmwareMinor = Convert.ToUInt32(deviceid.Substring(6, 3));
            }
            else
            {
                this.FirmwareMinor = Convert.ToUInt32(deviceid.Substring(6, 2));
                this.FirmwareMinor *= 10u;
            }
        }

        /// <summary>
        /// Checks only the length of nine, the leading '#' and that positions 6 and 7 are digits.
        /// Positions 1 to 5 are not checked, so any characters there are accepted and later copied
        /// by initfromdeviceid.
        /// </summary>
        public static bool IsValidDeviceId(string deviceid, bool allowIntermediate)
        {
            if (deviceid == null)
            {
                return false;
            }

            if (deviceid.Length != 9)
            {
                return false;
            }

            if (deviceid[0] != '#')
            {
                return false;
            }

            if (deviceid[6] < '0' || deviceid[6] > '9' || deviceid[7] < '0' || deviceid[7] > '9')
            {
                return false;
            }

            // A non-digit last character is accepted only when allowIntermediate is set and the
            // character is an ASCII letter of either case; any other character fails.
            if ((deviceid[8] < '0' || deviceid[8] > '9'))
            {
                if (!allowIntermediate)
                {
                    return false;
                }

                if ((deviceid[8] >= 'a' && deviceid[8] <= 'z') || (deviceid[8] >= 'A' && deviceid[8] <= 'Z'))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns null instead of throwing on any failure, including a null or malformed id. This
        /// overload uses the strict form without intermediate letters.
        /// </summary>
        public static DeviceClassIdentifier TryMakeDeviceId(string deviceid)
        {
            try
            {
                var deviceclassidentifier = new DeviceClassIdentifier(deviceid);
                return deviceclassidentifier;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Same as the overload above, but passes allowIntermediate through to the check.
        /// </summary>
        public static DeviceClassIdentifier TryMakeDeviceId(string deviceid, bool allowIntermediate)
        {
            try
            {
                var deviceclassidentifier = new DeviceClassIdentifier(deviceid, allowIntermediate);
                return deviceclassidentifier;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Ranks two plain files for this class through a fixed cascade, returning at the first
        /// step where exactly one file qualifies. The steps are: any match; same model; then, only
        /// when neither shares the model, same family and same audience. Otherwise the cascade
        /// continues with same variant, earlier variant and closeness, same firmware, earlier
        /// firmware and closeness, same audience, and finally the newer Date. Invalid means a null
        /// argument.
        /// </summary>
        public DeviceFileComparison GetClosestMatchingFile(DeviceAssociatedFileIdentifier filea,
                                                           DeviceAssociatedFileIdentifier fileb)
        {
            if (filea == null || fileb == null)
            {
                return DeviceFileComparison.Invalid;
            }

            bool mayuseit_filea;
            bool mayuseit_fileb;

            // Each file's flags are computed once and reused at every step; they always describe
            // the file relative to this identifier.
            DeviceFileMatch match_filea = this.GetMatchProperties(filea);
            DeviceFileMatch match_fileb = this.GetMatchProperties(fileb);

            // A file qualifies at this first step if any flag at all is set, even only family or
            // audience.
            mayuseit_filea = match_filea != DeviceFileMatch.NoMatch;
            mayuseit_fileb = match_fileb != DeviceFileMatch.NoMatch;

            if (mayuseit_filea && !mayuseit_fileb)
            {
                return DeviceFileComparison.FileAIsBest;
            }

            if (!mayuseit_filea && mayuseit_fileb)
            {
                return DeviceFileComparison.FileBIsBest;
            }

            if (!mayuseit_filea && !mayuseit_fileb)
            {
                return DeviceFileComparison.NeitherIsBest;
            }

            // A shared model is the strongest preference after basic eligibility.
            mayuseit_filea = DeviceClassIdentifier.MatchesFlag(match_filea, DeviceFileMatch.SameModel);
            mayuseit_fileb = DeviceClassIdentifier.MatchesFlag(match_fileb, DeviceFileMatch.SameModel);

            if (mayuseit_filea && !mayuseit_fileb)
            {
                return DeviceFileComparison.FileAIsBest;
            }

            if (!mayuseit_filea && mayuseit_fileb)
            {
                return DeviceFileComparison.FileBIsBest;
            }

            // When neither file shares the model, variant and firmware flags are never set. This
            // branch therefore decides by family, then audience, and always returns here.
            if (!mayuseit_filea && !mayuseit_fileb)
            {
                //first check the families are the same

                mayuseit_filea = DeviceClassIdentifier.MatchesFlag(match_filea, DeviceFileMatch.SameFamily);
                mayuseit_fileb = DeviceClassIdentifier.MatchesFlag(match_fileb, DeviceFileMatch.SameFamily);

                if (mayuseit_filea && !mayuseit_fileb)
                {
                    return DeviceFileComparison.FileAIsBest;
                }

                if (!mayuseit_filea && mayuseit_fileb)
                {
                    return DeviceFileComparison.FileBIsBest;
                }

                //now just let the audiences solve it
                if (!mayuseit_filea && !mayuseit_fileb)
                {
                    mayuseit_filea = DeviceClassIdentifier.MatchesFlag(match_filea, DeviceFileMatch.SameAudience);
                    mayuseit_fileb = DeviceClassIdentifier.MatchesFlag(match_fileb, DeviceFileMatch.SameAudience);

                    if (mayuseit_filea && !mayuseit_fileb)
                    {
                        return DeviceFileComparison.FileAIsBest;
                    }

                    if (!mayuseit_filea && mayuseit_fileb)
                    {
                        return DeviceFileComparison.FileBIsBest;
                    }
                    return DeviceFileComparison.NeitherIsBest;
                }
            }

            // Reached only when both files share the model.
            mayuseit_filea = DeviceClassIdentifier.MatchesFlag(match_filea, DeviceFileMatch.SameVariant);
            mayuseit_fileb = DeviceClassIdentifier.MatchesFlag(match_fileb, DeviceFileMatch.SameVariant);

            if (mayuseit_filea && !mayuseit_fileb)
            {
                return DeviceFileComparison.FileAIsBest;
            }

            if (!mayuseit_filea && mayuseit_fileb)
            {
                return DeviceFileComparison.FileBIsBest;
            }

            int diff_a;
            int diff_b;

            if (!mayuseit_filea && !mayuseit_fileb)
            {
                mayuseit_filea = DeviceClassIdentifier.MatchesFlag(match_filea, DeviceFileMatch.EarlierVariant);
                mayuseit_fileb = DeviceClassIdentifier.MatchesFlag(match_fileb, DeviceFileMatch.EarlierVariant);

                if (mayuseit_filea && !mayuseit_fileb)
                {
                    return DeviceFileComparison.FileAIsBest;
                }

                if (!mayuseit_filea && mayuseit_fileb)
                {
                    return DeviceFileComparison.FileBIsBest;
                }

                // With neither file marked earlier (both later, or variants not compared because
                // one is a control character), the smaller file-minus-this distance wins. With
                // both earlier, the smaller this-minus-file distance wins. For this 'C' with files
                // 'B' and 'A' the distances are 1 and 2, so filea is best. Equal distances fall
                // through to the firmware step.
                if (!mayuseit_filea && !mayuseit_fileb)
                {
                    diff_a = filea.Variant - this.Variant;
                    diff_b = fileb.Variant - this.Variant;
                }
                else
                {
                    diff_a = this.Variant - filea.Variant;
                    diff_b = this.Variant - fileb.Variant;
                }

                if (diff_a < diff_b)
                {
                    return DeviceFileComparison.FileAIsBest;
                }
                else if (diff_b < diff_a)
                {
                    return DeviceFileComparison.FileBIsBest;
                }
            }

            // Firmware step: an exact level match wins outright.
            mayuseit_filea = DeviceClassIdentifier.MatchesFlag(match_filea, DeviceFileMatch.SameFirmware);
            mayuseit_fileb = DeviceClassIdentifier.MatchesFlag(match_fileb, DeviceFileMatch.SameFirmware);

            if (mayuseit_filea && !mayuseit_fileb)
            {
                return DeviceFileComparison.FileAIsBest;
            }

            if (!mayuseit_filea && mayuseit_fileb)
            {
                return DeviceFileComparison.FileBIsBest;
            }

            if (!mayuseit_filea && !mayuseit_fileb)
            {
                // The uint difference is cast to int, which in the default unchecked context
                // yields the signed difference: a file below this level gives a positive value,
                // one above a negative value.
                diff_a = (int) (this.FirmwareLevel - filea.FirmwareLevel);
                diff_b = (int) (this.FirmwareLevel - fileb.FirmwareLevel);

                // A file older than this level beats a newer one regardless of distance. With this
                // at 11045, filea at 11040 and fileb at 11050, the diffs are 5 and -5 and filea
                // wins. When both lie on the same side, the smaller absolute distance wins, so
                // 11040 beats 11030.
                if ((diff_a > 0) && (diff_b < 0))
                {
                    return DeviceFileComparison.FileAIsBest;
                }

                if ((diff_a < 0) && (diff_b > 0))
                {
                    return DeviceFileComparison.FileBIsBest;
                }

                if (diff_a < 0)
                {
                    diff_a *= -1;
                }

                if (diff_b < 0)
                {
                    diff_b *= -1;
                }

                if (diff_a < diff_b)
                {
                    return DeviceFileComparison.FileAIsBest;
                }
                else if (diff_b < diff_a)
                {
                    return DeviceFileComparison.FileBIsBest;
                }
            }

            // Audience is checked again here because the earlier audience step only runs for files
            // of different models.
            mayuseit_filea = DeviceClassIdentifier.MatchesFlag(match_filea, DeviceFileMatch.SameAudience);
            mayuseit_fileb = DeviceClassIdentifier.MatchesFlag(match_fileb, DeviceFileMatch.SameAudience);

            if (mayuseit_filea && !mayuseit_fileb)
            {
                return DeviceFileComparison.FileAIsBest;
            }

            if (!mayuseit_filea && mayuseit_fileb)
            {
                return DeviceFileComparison.FileBIsBest;
            }

            //if we're here, then we must be fairly good, lets take the most recent file

            if (filea.Date > fileb.Date)
            {
                return DeviceFileComparison.FileAIsBest;
            }

            if (fileb.Date > filea.Date)
            {
                return DeviceFileComparison.FileBIsBest;
            }

            // Same is returned only when every step tied, including equal dates.
            return DeviceFileComparison.Same;
        }

        /// <summary>
        /// Builds the flag set for a plain file. Audience and family flags are set independently of
        /// the model. A differing or null model returns just those, so variant and firmware flags
        /// appear only alongside SameModel.
        /// </summary>
        public DeviceFileMatch GetMatchProperties(DeviceAssociatedFileIdentifier fileid)
        {
            DeviceFileMatch retmatch = DeviceFileMatch.NoMatch;

            if (fileid == null)
            {
                return DeviceFileMatch.NoMatch;
            }

            // Equality here is case-sensitive and needs a non-null value on this side, so two null
            // audiences do not match.
            if (fileid.Audience == this.Audience && this.Audience != null)
            {
                retmatch |= DeviceFileMatch.SameAudience;
            }

            if (fileid.Family == this.Family && this.Family != null)
            {
                retmatch |= DeviceFileMatch.SameFamily;
            }

            if (fileid.Model != this.Model || this.Model == null || fileid.Model == null)
            {
                return retmatch;
            }

            else
            {
                retmatch |= DeviceFileMatch.SameModel;

                // Variant flags are set only when both variants are at least a space, which
                // excludes the default zero character; otherwise none of the three variant flags
                // is set.
                if (fileid.Variant >= ' ' && this.Variant >= ' ')
                {
                    var c = char.ToUpper(fileid.Variant);
                    var d = char.ToUpper(this.Variant);

                    if (c != d)
                    {
                        // Equality ignores case, but ordering uses raw character codes, so a
                        // lower-case variant sorts after every upper-case one: 'a' against this
                        // 'B' counts as a later variant.
                        if (fileid.Variant < this.Variant)
                        {
                            retmatch |= DeviceFileMatch.EarlierVariant;
                        }

                        if (fileid.Variant > this.Variant)
                        {
                            retmatch |= DeviceFileMatch.LaterVariant;
                        }
                    }
                    else
                    {
                        retmatch |= DeviceFileMatch.SameVariant;
                    }
                }

                // Levels are compared as unsigned 64-bit values, always subtracting the smaller
                // from the larger, and a gap of up to 100 counts as near. With this at 11045, a
                // file at 10950 (gap 95) is EarlierFirmware and one at 10045 (gap 1000) is
                // MuchEarlierFirmware.
                UInt64 fileflv = fileid.FirmwareLevel;
                UInt64 idflv = this.FirmwareLevel;

                if (fileflv == idflv)
                {
                    retmatch |= DeviceFileMatch.SameFirmware;
                }
                else if (fileflv < idflv)
                {
                    if ((idflv - fileflv) <= 100u)
                    {
                        retmatch |= DeviceFileMatch.EarlierFirmware;
                    }
                    else
                    {
                        retmatch |= DeviceFileMatch.MuchEarlierFirmware;
                    }
                }
                else
                {
                    if ((fileflv - idflv) <= 100u)
                    {
                        retmatch |= DeviceFileMatch.LaterFirmware;
                    }
                    else
                    {
                        retmatch |= DeviceFileMatch.MuchLaterFirmware;
                    }
                }
            }

            return retmatch;
        }

        /// <summary>
        /// Ranks two template files with the same cascade as GetClosestMatchingFile. It takes its
        /// flags from GetTemplateMatchProperties and uses the higher Revision instead of the newer
        /// Date as the final tie-break.
        /// </summary>
        public DeviceFileComparison GetClosestMatchingTemplateFile(DeviceTemplateFileIdentifier filea,
                                                                   DeviceTemplateFileIdentifier fileb)
        {
            if (filea == null || fileb == null)
            {
                return DeviceFileComparison.Invalid;
            }

            bool mayuseit_filea;
            bool mayuseit_fileb;

            DeviceFileMatch match_filea = this.GetTemplateMatchProperties(filea);
            DeviceFileMatch match_fileb = this.GetTemplateMatchProperties(fileb);

            mayuseit_filea = match_filea != DeviceFileMatch.NoMatch;
            mayuseit_fileb = match_fileb != DeviceFileMatch.NoMatch;

            if (mayuseit_filea && !mayuseit_fileb)
            {
                return DeviceFileComparison.FileAIsBest;
            }

            if (!mayuseit_filea && mayuseit_fileb)
            {
                return DeviceFileComparison.FileBIsBest;
            }

            if (!mayuseit_filea && !mayuseit_fileb)
            {
                return DeviceFileComparison.NeitherIsBest;
            }

            mayuseit_filea = DeviceClassIdentifier.MatchesFlag(match_filea, DeviceFileMatch.SameModel);
            mayuseit_fileb = DeviceClassIdentifier.MatchesFlag(match_fileb, DeviceFileMatch.SameModel);

            if (mayuseit_filea && !mayuseit_fileb)
            {
                return DeviceFileComparison.FileAIsBest;
            }

            if (!mayuseit_filea && mayuseit_fileb)
            {
                return DeviceFileComparison.FileBIsBest;
            }

            if (!mayuseit_filea && !mayuseit_fileb)
            {
                //first check the families are the same

                mayuseit_filea = DeviceClassIdentifier.MatchesFlag(match_filea, DeviceFileMatch.SameFamily);
                mayuseit_fileb = DeviceClassIdentifier.MatchesFlag(match_fileb, DeviceFileMatch.SameFamily);

                if (mayuseit_filea && !mayuseit_fileb)
                {
                    return DeviceFileComparison.FileAIsBest;
                }

                if (!mayuseit_filea && mayuseit_fileb)
                {
                    return DeviceFileComparison.FileBIsBest;
                }

                //now just let the audiences solve it
                if (!mayuseit_filea && !mayuseit_fileb)
                {
                    mayuseit_filea = DeviceClassIdentifier.MatchesFlag(match_filea, DeviceFileMatch.SameAudience);
                    mayuseit_fileb = DeviceClassIdentifier.MatchesFlag(match_fileb, DeviceFileMatch.SameAudience);

                    if (mayuseit_filea && !mayuseit_fileb)
                    {
                        return DeviceFileComparison.FileAIsBest;
                    }

                    if (!mayuseit_filea && mayuseit_fileb)
                    {
                        return DeviceFileComparison.FileBIsBest;
                    }

                    return DeviceFileComparison.NeitherIsBest;
                }
            }


            mayuseit_filea = DeviceClassIdentifier.MatchesFlag(match_filea, DeviceFileMatch.SameVariant);
            mayuseit_fileb = DeviceClassIdentifier.MatchesFlag(match_fileb, DeviceFileMatch.SameVariant);

            if (mayuseit_filea && !mayuseit_fileb)
            {
                return DeviceFileComparison.FileAIsBest;
            }

            if (!mayuseit_filea && mayuseit_fileb)
            {
                return DeviceFileComparison.FileBIsBest;
            }

            int diff_a;
            int diff_b;

            if (!mayuseit_filea && !mayuseit_fileb)
            {
                mayuseit_filea = DeviceClassIdentifier.MatchesFlag(match_filea, DeviceFileMatch.EarlierVariant);
                mayuseit_fileb = DeviceClassIdentifier.MatchesFlag(match_fileb, DeviceFileMatch.EarlierVariant);

                if (mayuseit_filea && !mayuseit_fileb)
                {
                    return DeviceFileComparison.FileAIsBest;
                }

                if (!mayuseit_filea && mayuseit_fileb)
                {
                    return DeviceFileComparison.FileBIsBest;
                }

                // Same distance rule as for plain files; equal distances fall through to the
                // firmware step.
                if (!mayuseit_filea && !mayuseit_fileb)
                {
                    diff_a = filea.Variant - this.Variant;
                    diff_b = fileb.Variant - this.Variant;
                }
                else
                {
                    diff_a = this.Variant - filea.Variant;
                    diff_b = this.Variant - fileb.Variant;
                }

                if (diff_a < diff_b)
                {
                    return DeviceFileComparison.FileAIsBest;
                }
                else if (diff_b < diff_a)
                {
                    return DeviceFileComparison.FileBIsBest;
                }
            }

            mayuseit_filea = DeviceClassIdentifier.MatchesFlag(match_filea, DeviceFileMatch.SameFirmware);
            mayuseit_fileb = DeviceClassIdentifier.MatchesFlag(match_fileb, DeviceFileMatch.SameFirmware);

            if (mayuseit_filea && !mayuseit_fileb)
            {
                return DeviceFileComparison.FileAIsBest;
            }

            if (!mayuseit_filea && mayuseit_fileb)
            {
                return DeviceFileComparison.FileBIsBest;
            }

            if (!mayuseit_filea && !mayuseit_fileb)
            {
                // Related firmware flags from the template matcher are not consulted here, so a
                // related level is ranked by its distance like any other non-matching level.
                diff_a = (int) (this.FirmwareLevel - filea.FirmwareLevel);
                diff_b = (int) (this.FirmwareLevel - fileb.FirmwareLevel);

                if (diff_a > 0 && diff_b < 0)
                {
                    return DeviceFileComparison.FileAIsBest;
                }

                if (diff_a < 0 && diff_b > 0)
                {
                    return DeviceFileComparison.FileBIsBest;
                }

                if (diff_a < 0)
                {
                    diff_a *= -1;
                }

                if (diff_b < 0)
                {
                    diff_b *= -1;
                }

                if (diff_a < diff_b)
                {
                    return DeviceFileComparison.FileAIsBest;
                }
                else if (diff_b < diff_a)
                {
                    return DeviceFileComparison.FileBIsBest;
                }
            }

            mayuseit_filea = DeviceClassIdentifier.MatchesFlag(match_filea, DeviceFileMatch.SameAudience);
            mayuseit_fileb = DeviceClassIdentifier.MatchesFlag(match_fileb, DeviceFileMatch.SameAudience);

            if (mayuseit_filea && !mayuseit_fileb)
            {
                return DeviceFileComparison.FileAIsBest;
            }

            if (!mayuseit_filea && mayuseit_fileb)
            {
                return DeviceFileComparison.FileBIsBest;
            }


            //if we're here, then we must be fairly good, lets take the more recent template revision
            if (filea.Revision > fileb.Revision)
            {
                return DeviceFileComparison.FileAIsBest;
            }

            if (fileb.Revision > filea.Revision)
            {
                return DeviceFileComparison.FileBIsBest;
            }


            // Same means the two templates tie on every step, including equal revisions.
            return DeviceFileComparison.Same;
        }


        /// <summary>
        /// Builds flags for a template file. File-format flags from its Type come first, then the
        /// audience, family and model checks as in GetMatchProperties, with different variant and
        /// firmware handling.
        /// </summary>
        public DeviceFileMatch GetTemplateMatchProperties(DeviceTemplateFileIdentifier fileid)
        {
            DeviceFileMatch retmatch = DeviceFileMatch.NoMatch;

            if (fileid == null)
            {
                return DeviceFileMatch.NoMatch;
            }

            // EC2 is flagged as the previous format, Unknown and ECF as obsolete; any other type
            // adds no format flag.
            switch (fileid.Type)
            {
                case DeviceTemplateType.EC2:
                {
                    retmatch |= DeviceFileMatch.PreviousFileFormat;
                    break;
                }


                case DeviceTemplateType.Unknown:
                case DeviceTemplateType.ECF:
                {
                    retmatch |= DeviceFileMatch.ObsoleteFileFormat;
                    break;
                }
            }

            if (fileid.Audience == this.Audience && this.Audience != null)
            {
                retmatch |= DeviceFileMatch.SameAudience;
            }

            if (fileid.Family == this.Family && this.Family != null)
            {
                retmatch |= DeviceFileMatch.SameFamily;
            }

            if (fileid.Model != this.Model || this.Model == null || fileid.Model == null)
            {
                return retmatch;
            }

            else
            {
                retmatch |= DeviceFileMatch.SameModel;

                // There is no control-character guard here, so a default zero variant on both
                // sides counts as SameVariant, while ordering still uses raw character codes.
                if (string.Compare(fileid.Variant.ToString(), this.Variant.ToString(), true) != 0)
                {
                    if (fileid.Variant < this.Variant)
                    {
                        retmatch |= DeviceFileMatch.EarlierVariant;
                    }

                    if (fileid.Variant > this.Variant)
                    {
                        retmatch |= DeviceFileMatch.LaterVariant;
                    }
                }
                else
                {
                    retmatch |= DeviceFileMatch.SameVariant;
                }

                UInt64 fileflv = fileid.FirmwareLevel;
                UInt64 idflv = this.FirmwareLevel;

                if (fileflv == idflv)
                {
                    retmatch |= DeviceFileMatch.SameFirmware;
                }
                else
                {
                    // Levels that differ only in the last digit share a trimmed value: 11045 and
                    // 11041 both trim to 1104. For EC3 templates that gives a related-earlier or
                    // related-later flag; for any other type it is treated as SameFirmware.
                    UInt64 filetrimmed = fileflv / 10;
                    UInt64 currenttrimmed = idflv / 10;

                    if (filetrimmed == currenttrimmed)
                    {
                        if (fileid.Type == DeviceTemplateType.EC3)
                        {
                            if (fileflv < idflv)
                            {
                                retmatch |= DeviceFileMatch.RelatedEarlierFirmare;
                            }

                            if (fileflv > idflv)
                            {
                                retmatch |= DeviceFileMatch.RelatedLaterFirmware;
                            }
                        }
                        else
                        {
                            retmatch |= DeviceFileMatch.SameFirmware;
                        }
                    }
                    else
                    {
                        // Levels in different groups use the same 100-level near/far split as
                        // plain files.
                        if (fileflv < idflv)
                        {
                            if ((idflv - fileflv) <= 100u)
                            {
                                retmatch |= DeviceFileMatch.EarlierFirmware;
                            }
                            else
                            {
                                retmatch |= DeviceFileMatch.MuchEarlierFirmware;
                            }
                        }
                        else
                        {
                            if ((fileflv - idflv) <= 100u)
                            {
                                retmatch |= DeviceFileMatch.LaterFirmware;
                            }
                            else
                            {
                                retmatch |= DeviceFileMatch.MuchLaterFirmware;
                            }
                        }
                    }
                }
            }

            return retmatch;
        }


        /// <summary>
        /// True only when every bit of flag is present in match, so a combined flag requires all
        /// its parts.
        /// </summary>
        public static bool MatchesFlag(DeviceFileMatch match, DeviceFileMatch flag)
        {
            if ((match & flag) == flag)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a weighted sum: the family comparison times 100000000, the model times 10000000,
        /// the variant times 1000000, plus the raw firmware level difference. Family and model are
        /// skipped when either side is null, all string parts ignore case, and a null other throws.
        /// For identical family, model and variant with levels 11045 and 11040 the result is 5.
        /// </summary>
        int IComparable<DeviceClassIdentifier>.CompareTo(DeviceClassIdentifier other)
        {
            if (other == null)
            {
                throw new Exception("Attempt to CompareTo with null DeviceClassIdentifier.");
            }

            int retval = 0;
            int value = 0;

            if (this.Family != null && other.Family != null)
            {
                value = string.Compare(this.Family, other.Family, true);
                retval += value * 100000000;
            }

            if (this.Model != null && other.Model != null)
            {
                value = string.Compare(this.Model, other.Model, true);
                retval += value * 10000000;
            }

            value = string.Compare(this.Variant.ToString(), other.Variant.ToString(), true);
            retval += value * 1000000;

            value = (int) (this.FirmwareLevel - other.FirmwareLevel);
            retval += value;

            return retval;
        }


        /// <summary>
        /// Builds a descriptive line: model, variant, alias, family, the description or " ECU",
        /// then major and unpadded minor in parentheses, then audience. Model "123", variant 'A',
        /// family "X", major '1', minor 45 and nothing else gives "123A (from X family) ECU (145)".
        /// </summary>
        public override string ToString()
        {
            string retstring = this.Model;

            // Characters below a space, including the default zero, are left out for both variant
            // and major.
            if (this.Variant >= ' ')
            {
                retstring = string.Format("{0}{1}", retstring, this.Variant);
            }

            if (this.ModelAlias != null && this.ModelAlias != "")
            {
                retstring += string.Format(" (shown as {0})", this.ModelAlias);
            }

            if (this.Family != null && this.Family != "")
            {
                retstring += string.Format(" (from {0} family)", this.Family);
            }

            if (this.Description != null)
            {
                retstring += string.Format(" {0}", this.Description);
            }
            else
            {
                retstring += " ECU";
            }

            retstring += " (";

            if (this.FirmwareMajor >= ' ')
            {
                retstring = string.Format("{0}{1}", retstring, this.FirmwareMajor);
            }

            // The minor is not padded, so major '1' with minor 5 prints "(15)", whereas SoftwareId
            // gives "1005".
            retstring += string.Format("{0})", this.FirmwareMinor);

            if (this.Audience != null && this.Audience != "")
            {
                retstring += string.Format(" for {0}", this.Audience);
            }

            return retstring;
        }


        /// <summary>
        /// Shorter display form: the alias replaces the model when set, the variant is upper-cased,
        /// the major lower-cased, and defaultdescription stands in for a missing Description.
        /// Family and audience are omitted. ConnectedDeviceIdentifier builds on it.
        /// </summary>
        public virtual string ToUserFriendlyString(string defaultdescription)
        {
            string retstring;

            if (ModelAlias == null)
            {
                retstring = Model;
            }
            else
            {
                retstring = ModelAlias;
            }

            if (this.Variant >= ' ')
            {
                retstring = string.Format("{0}{1}", retstring, char.ToUpper(this.Variant));
            }

            if (this.Description != null)
            {
                retstring += string.Format(" {0}", this.Description);
            }
            else
            {
                retstring += string.Format(" {0}", defaultdescription);
            }

            retstring += " (";

            if (this.FirmwareMajor >= ' ')
            {
                retstring = string.Format("{0}{1}", retstring, char.ToLower(this.FirmwareMajor));
            }

            retstring += string.Format("{0})", this.FirmwareMinor.ToString());

            return retstring;
        }

        /// <summary>
        /// Copies all eight data fields; a null source leaves this object unchanged.
        /// </summary>
        public void CopyFrom(DeviceClassIdentifier id)
        {
            if (id == null)
            {
                return;
            }

            this.Family = id.Family;
            this.Model = id.Model;
            this.Variant = id.Variant;
            this.FirmwareMajor = id.FirmwareMajor;
            this.FirmwareMinor = id.FirmwareMinor;
            this.Audience = id.Audience;
            this.ModelAlias = id.ModelAlias;
            this.Description = id.Description;
        }

        /// <summary>
        /// Exact, case-sensitive comparison of all eight fields, including alias and description.
        /// Unlike IsSameHardware, it also requires identical firmware and audience.
        /// </summary>
        public virtual bool IsEqual(DeviceClassIdentifier id)
        {
            if (id == null)
            {
                return false;
            }

            if (this.Family != id.Family)
            {
                return false;
            }

            if (this.Model != id.Model)
            {
                return false;
            }

            if (this.Variant != id.Variant)
            {
                return false;
            }

            if (this.FirmwareMajor != id.FirmwareMajor)
            {
                return false;
            }

            if (this.FirmwareMinor != id.FirmwareMinor)
            {
                return false;
            }

            if (this.Audience != id.Audience)
            {
                return false;
            }

            if (this.ModelAlias != id.ModelAlias)
            {
                return false;
            }

            if (this.Description != id.Description)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Compares family, model and variant ignoring case; firmware, audience, alias and
        /// description do not matter. A null family or model on both sides counts as equal.
        /// </summary>
        public bool IsSameHardware(DeviceClassIdentifier id)
        {
            if (id == null)
            {
                return false;
            }
            if (string.Compare(id.Family, this.Family, true) != 0)
            {
                return false;
            }

            if (string.Compare(id.Model, this.Model, true) != 0)
            {
                return false;
            }

            if (string.Compare(id.Variant.ToString(), this.Variant.ToString(), true) != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Looks for model plus variant, upper-cased, at the start of id or after one leading
        /// character such as the '#' of a device id. Model "123" with variant 'A' matches
        /// "#123A1045" at index 1; a match further in is rejected.
        /// </summary>
        public bool IsSameHardware(string id)
        {
            if (id == null || id == "")
            {
                return false;
            }

            string hwidtocheck = this.Model + this.Variant.ToString();
            hwidtocheck = hwidtocheck.ToUpper();
            id = id.ToUpper();
            int index = id.IndexOf(hwidtocheck);
            if (index < 0 || index > 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Compares the model only, ignoring case.
        /// </summary>
        public bool IsSameModel(DeviceClassIdentifier id)
        {
            if (id == null)
            {
                return false;
            }

            if (string.Compare(id.Model, this.Model, true) != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True when the model's first character is '8'; a null or empty model is never a boot id.
        /// </summary>
        public bool IsBootId
        {
            get
            {
                if (this.Model == null)
                    return false;

                if (this.Model.Length < 1)
                    return false;

                if (this.Model[0] == '8')
                    return true;

                return false;
            }
        }

        /// <summary>
        /// For a boot id, the leading '8' is replaced by '9' and the next two characters kept, so
        /// "812" gives "912" and characters after the third are dropped. Non-boot models and models
        /// shorter than three characters are returned unchanged.
        /// </summary>
        public string ApplicationModel
        {
            get
            {
                if (!this.IsBootId)
                    return this.Model;

                if (this.Model == null)
                    return this.Model;

                if (this.Model.Length < 3)
                    return this.Model;

                string tempmodelstr = string.Format("9{0}{1}", this.Model[1], this.Model[2]);

                return tempmodelstr;
            }
        }
    }


    /// <summary>
    /// Adds the port the device is reached through, stored as full and abbreviated XML attributes.
    /// </summary>
    [XmlRoot("connectedDeviceIdentifier")]
    public class ConnectedDeviceIdentifier : DeviceClassIdentifier
    {
        [XmlAttribute("port")]
        public string PortString;
        [XmlAttribute("abbreviated")]
        public string AbbreviatedPortString;

        public ConnectedDeviceIdentifier()
        {
        }

        /// <summary>
        /// Class fields come from the device's current identifier via the base constructor.
        /// GetFriendlyPortName(false) fills PortString and GetFriendlyPortName(true) fills
        /// AbbreviatedPortString.
        /// </summary>
        public ConnectedDeviceIdentifier(EldaRix.IO.Device device) : base(device.GetCurrentIdentifier())
        {
            this.PortString = device.GetFriendlyPortName(false);
            this.AbbreviatedPortString = device.GetFriendlyPortName(true);
        }

        /// <summary>
        /// Appends portconnectword and one of the port strings to the base display text; shorten
        /// picks the abbreviated one.
        /// </summary>
        public string ToUserFriendlyString(string defaultdescription, string portconnectword, bool shorten)
        {
            string temp = base.ToUserFriendlyString(defaultdescription);
            temp += string.Format(" {0} {1}", portconnectword, shorten ? this.AbbreviatedPortString : this.PortString);
            return temp;
        }
    }
}
