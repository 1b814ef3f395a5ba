using System;
using System.Collections.Generic;
using System.IO;
using EldaRix.Compression;

namespace EldaRix.Identifiers
{
    /// <summary>
    /// Extends the device identifier to include information about a device's associated
    /// code file, or a code file it can use.
    /// </summary>
    public class DeviceSoftwareFileIdentifier : DeviceAssociatedFileIdentifier
    {
        public LinkedList<string> Models { get; protected set; }

        /// <summary>
        /// Joins the models with ", ", for example "940, 960", and gives an empty string for an
        /// empty list.
        /// </summary>
        public string ModelListString
        {
            get
            {
                LinkedListNode<string> en;
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                for (en = Models.First; en != null; en = en.Next)
                {
                    sb.Append(en.Value);
                    if (en.Next != null) sb.Append(", ");

                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DeviceSoftwareFileIdentifier() : base()
        {
        }

        /// <summary>
        /// Construct from the pathname of the code file.
        /// The device description is made only from the code filename.
        /// </summary>
        /// <param name="pathname"></param>
        public DeviceSoftwareFileIdentifier(string pathname) : base(pathname)
        {
            init(pathname, null);
        }

        public DeviceSoftwareFileIdentifier(Uri uri, DateTime modifiedtime) : base(uri, modifiedtime)
        {
            init(uri.ToString(), null);
        }


        public DeviceSoftwareFileIdentifier(string pathname, IModelAliasProvider aliasprovider) : base(pathname)
        {
            init(pathname, aliasprovider);
        }

        public DeviceSoftwareFileIdentifier(BoxFile boxfile, IModelAliasProvider aliasprovider)
        {
            if (boxfile == null)
                throw new Exception("DeviceSoftwareFileIdentifier() - with null boxfile.");
            if (! boxfile.ContainsCode)
                throw new Exception("DeviceSoftwareFileIdentifier() - box file doesn't contain code.");

            // The identity comes from the code file name inside the box. Path, FileType, Packed
            // and Date are then overwritten so that they describe the archive itself.
            init(boxfile.CodeFilename, aliasprovider);
            Path = boxfile.LastPath;
            FileType = System.IO.Path.GetExtension(boxfile.LastPath).ToUpper();
            Packed = true;
            Date = File.GetLastWriteTime(boxfile.LastPath);
        }

        /// <summary>
        /// Allow instances of this contructer which fail not to throw an exception.
        /// </summary>
        /// <returns></returns>
        public static DeviceSoftwareFileIdentifier TryCreate(string pathname)
        {
            try
            {
                DeviceSoftwareFileIdentifier id = new DeviceSoftwareFileIdentifier(pathname);
                return id;
            }
            catch
            {
                return null;
            }
        }

        public static DeviceSoftwareFileIdentifier TryCreate(Uri uri, DateTime lastmodifiedtime)
        {
            try
            {
                DeviceSoftwareFileIdentifier id = new DeviceSoftwareFileIdentifier(uri, lastmodifiedtime);
                return id;
            }
            catch
            {
                return null;
            }
        }

        public static DeviceSoftwareFileIdentifier TryCreate(string pathname, IModelAliasProvider aliasprovider)
        {
            try
            {
                DeviceSoftwareFileIdentifier id = new DeviceSoftwareFileIdentifier(pathname, aliasprovider);
                return id;
            }
            catch
            {
                return null;
            }
        }

        public static DeviceSoftwareFileIdentifier TryCreate(BoxFile boxfile, IModelAliasProvider aliasprovider)
        {
            try
            {
                DeviceSoftwareFileIdentifier id = new DeviceSoftwareFileIdentifier(boxfile, aliasprovider);
                return id;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Does the basic processing of a path into a Device Code Identifier.
        /// This function can be called from the path or the archive box.
        /// </summary>
        /// <param name="pathname"></param>
        /// <param name="aliasprovider"></param>
        protected void init(string pathname, IModelAliasProvider aliasprovider)
        {
            // The model checks below read from fixed character positions, so a null or empty name
            // is rejected up front.
            if (String.IsNullOrEmpty(pathname))
                throw new Exception("DeviceSoftwareFileIdentifier() - with null pathname.");

            string codefilename = System.IO.Path.GetFileNameWithoutExtension(pathname);

            // check to see if a model name alias is used and replace it with a device name
            if (aliasprovider != null)
                codefilename = aliasprovider.ReplaceFileNameAliasWithModel(codefilename);


            // check the filename is not too short
            if (codefilename.Length < 8) throw new Exception("DeviceSoftwareFileIdentifier() - filename is too short.");
            Models = new LinkedList<string>();

            string idcode = null;

            // A name with any '-' is treated as a multi-model name; the last section must be at
            // least 8 characters long.
            string[] split = codefilename.Split('-');
            if (split.Length > 1)
            {
                // multi model code
                if (split[split.Length - 1].Length < 8)
                    throw new Exception("DeviceSoftwareFileIdentifier() - last section of multi-model filename is too short.");

                // read in the models from the mult model filename
                for (int depth = 0; depth < split.Length; depth++)
                {
                    // Models are taken in order until the first section that is shorter than 3
                    // characters or does not start with '9'; later sections are not read.
                    if ((split[depth].Length < 3) || (split[depth][0] != '9')) break;
                    Models.AddLast(split[depth].Substring(0, 3).ToUpper());
                }
                if (Models.Count < 1) throw new Exception("DeviceSoftwareFileIdentifier() - processing multi model filename resulted in no models.");

                // extract last section of string as the representative type, removing first 3 chars
                // and inserting the first device code.
                idcode = split[split.Length - 1];
                idcode = idcode.Remove(0, 3);
                idcode = idcode.Insert(0, Models.First.Value);


            }
            else
            {
                // Single-model example: "940BC050" gives Models ["940"] and idcode "940BC050".
                Models.AddLast(codefilename.Substring(0, 3).ToUpper());
                idcode = codefilename;
            }

            // skip past the 3-character model part of the code
            idcode = idcode.Substring(3);

            // create the class identifier from the truncated filename.
            idcode = idcode.Substring(0, 5); // take first 5 chars out of idcode only
            // For the single-model example this gives "#940BC050".
            idcode = string.Format("#{0}{1}", Models.First.Value, idcode); // insert first model code chars

            initfromdeviceid(idcode, false);
        }

        /// <summary>
        /// Determines if a device file is intended for a specific model string.
        /// Not to be mistaken with the == operator which checks model, variant,
        /// firmware level and firmware revision for an exact match.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool ForModel(string model)
        {
            if (String.IsNullOrEmpty(model)) return false;
            // Models are stored in upper case and Contains compares exactly, so the input is
            // upper-cased first.
            model = model.ToUpper();
            if (Models.Contains(model)) return true;
            return false;
        }

    }
}
