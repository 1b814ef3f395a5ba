using System;
using System.Text;

namespace EldaRix.Identifiers
{
    /// <summary>
    /// Represents a hardware identifier in string form for an RENTEVAN device.
    /// This string form is generally the "RENTEVAN hardware" reference, e.g.
    /// used in software to specify that a programmer will program a device
    /// with a single variant model.
    /// For instance 940B specifies that a programmer will program an 940 B
    /// but not an 940 C.
    /// This string form, for an unspecified variant, is just 940.
    /// </summary>
    public class DeviceHardwareIdentifier
    {
        public string Model { get; protected set; }
        public string Variant { get; protected set; }
        public bool SpecifiesVariant
        {
            get
            {
                // Variant is set only for four-character IDs, so three-character IDs leave it
                // null.
                if (String.IsNullOrEmpty(Variant)) return false;
                return true;
            }
        }

        public DeviceHardwareIdentifier(string hardid, IModelAliasProvider aliasprovider)
        {
            // check to see if a model name alias is used and replace it with a device name
            if (aliasprovider != null)
                hardid = aliasprovider.ReplaceFileNameAliasWithModel(hardid);
            // The alias is replaced before validation, so an alias is accepted as long as it maps
            // to a valid ID.
            if (!IsValidRENTEVANHardwareId(hardid))
                throw new Exception("DeviceHardwareIdentifier() - Invalid id.");

            init(hardid);
        }

        public DeviceHardwareIdentifier(string hardid)
        {
            if (!IsValidRENTEVANHardwareId(hardid))
                throw new Exception("DeviceHardwareIdentifier() - Invalid id.");

            init(hardid);
        }

        protected void init(string hardid)
        {
            // Trimmed here because validation accepted a trimmed length of 3 or 4; without this,
            // leading spaces would shift the substrings.
            hardid = hardid.Trim();
            Model = hardid.Substring(0, 3).ToUpper();
            if (hardid.Length == 4)
                Variant = hardid.Substring(3, 1).ToUpper();
        }


        /// <summary>
        /// Determines if this is a valid RENTEVAN hardware ID.
        /// </summary>
        /// <param name="hardid"></param>
        /// <returns></returns>
        public static bool IsValidRENTEVANHardwareId(string hardid)
        {
            if (hardid == null) return false;
            hardid = hardid.Trim();

            // "940" and "940B" pass, while "94" and "940BC" fail. Only the first character is
            // checked, and it must be '9'.
            if (hardid.Length < 3 || hardid.Length > 4) return false;
            if (hardid[0] != '9') return false;
            return true;
        }

        public bool Matches(DeviceClassIdentifier id)
        {
            if (id == null) return false;
            // The model must match. When a variant is specified, it must match as well.
            if (String.Compare(id.Model, Model, true) != 0) return false;
            if (SpecifiesVariant)
                if (String.Compare(id.Variant.ToString(), Variant, true) != 0) return false;

            return true;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Model);
            if (SpecifiesVariant) sb.Append(Variant);
            return sb.ToString();
        }
    }
}
