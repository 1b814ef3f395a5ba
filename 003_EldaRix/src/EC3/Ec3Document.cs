using System;
using System.Text;
using EldaRix.Data;

namespace EldaRix.EC3
{
    /// <summary>
    /// A serializable Version 3 "Extensible Command and Control" (EC3) document
    /// </summary>

    [System.Xml.Serialization.XmlRoot("Ec3Document")]
    public class Ec3Document
    {
        /// <summary>
        /// Gets or sets the schema version
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("version")]
        public int SchemaVersion;
        /// <summary>
        /// Raise this whenever the serialized shape changes, because every new document is stamped
        /// with this value.
        /// </summary>
        public const int Ec3CurrentSchemaVersion = 1; // increment whenever the EC3 document schema changes.

        /// <summary>
        /// Gets or sets the certificate level, which indicates the degree to which the document has been validated
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("certlevel")]
        public Ec3DocumentCertificateLevel CertificateLevel;

        /// <summary>
        /// Context-oriented metadata about the document
        /// </summary>
        [System.Xml.Serialization.XmlElement("Properties")]
        public Ec3Properties Properties { get; set; }

        /// <summary>
        /// Lists the changes to the document since its previous certification level.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem("ChangeListItem")]
        [System.Xml.Serialization.XmlArray("ChangeList")]
        public Collections.SerializableLinkedList<Ec3ChangeListItem> ChangeList;

        /// <summary>
        /// Compositional defintion of the device data packet and its data items
        /// </summary>
        [System.Xml.Serialization.XmlElement("DataStructure")]
        public Ec3DataStructure DataStructure { get; set; }


        /// <summary>
        /// Associative definitions for data items and user items/bindings
        /// </summary>

        [System.Xml.Serialization.XmlElement("UserInterface")]
        public Ec3UserInterface UserInterface { get; set; }

        /// <summary>
        /// Bindings to external command/function functions
        /// </summary>
        [System.Xml.Serialization.XmlElement("CommandInterface")]
        public Ec3CommandFunctionInterface CommandInterface;

        /// <summary>
        /// Interface to external functions for implementing custom scripted behaviors
        /// </summary>
        [System.Xml.Serialization.XmlElement("ScriptInterface")]
        public Ec3ScriptInterface ScriptInterface;

        /// <summary>
        /// Interface for processing collected raw data
        /// </summary>
        [System.Xml.Serialization.XmlElement("DefaultDataInterface")]
        public Ec3DefaultDataInterface DefaultDataInterface;

        /// <summary>
        /// Interface for calibrating the device
        /// </summary>
        [System.Xml.Serialization.XmlElement("CalibrationInterface")]
        public Ec3CalibrationInterface CalibrationInterface;

        /// <summary>
        /// Gets the document's pathname (blank if not yet saved or loaded from disk)
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string Pathname { get; protected set; }

        /// <summary>
        /// Gets the EC3 document source type, which will be the type of the parent (if any).
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Ec3DocumentSourceType SourceType { get; protected set; }

        /// <summary>
        /// Validates the syntax of an EC3 identity key
        /// </summary>
        public static bool IsKeyValid(string key)
        {
            // Null becomes empty and the key is compared in upper case, so "abc_1" and " ABC_1 "
            // are both valid. After trimming, the null test below can never be true.
            key = (key ?? "").Trim().ToUpper();

            if (key == "" || key == null) return false;

            // Only the characters 0-9, A-Z and underscore are allowed. An empty key or one
            // containing spaces or other punctuation is rejected.
            foreach (char c in key)
            {
                if (c < '0' || c > '9')
                {
                    if (c < 'A' || c > 'Z')
                    {
                        if (c != '_') return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Initializes a new instance 
        /// </summary>
        public Ec3Document()
        {
            // New documents start at the current schema and the lowest certificate level. Loading
            // from XML overwrites both from the file's attributes.
            SchemaVersion = Ec3CurrentSchemaVersion;
            CertificateLevel = Ec3DocumentCertificateLevel.Temporary;

            // These parts are created with a back-reference to this document. ScriptInterface,
            // DefaultDataInterface and CalibrationInterface are left null until something assigns
            // them.
            Properties = new Ec3Properties(this);
            DataStructure = new Ec3DataStructure(this);
            UserInterface = new Ec3UserInterface(this);
            CommandInterface = new Ec3CommandFunctionInterface();
        }

        /// <summary>
        /// Re-links each part to the given root after deserialization, since the serializer builds
        /// the parts with no root. Call this before using any binding, because bindings resolve
        /// their sources by key from this root.
        /// </summary>
        public void PostRead(Ec3Document root)
        {
            Properties.PostRead(root);
            DataStructure.PostRead(root);
            UserInterface.PostRead(root);
        }


        /// <summary>
        /// Reads and returns an EC file of the specified pathname
        /// </summary>
		public static Ec3Document Read(string filename)
		{
            // A null result is passed straight back to the caller, and PostRead is only called
            // when a document was produced.
            Ec3Document ecf = XmlFiler<Ec3Document>.Read(filename);
			
			if (ecf != null)
			{    
				ecf.PostRead(ecf);
				// Set only after PostRead returns, so a document that fails to resolve its
				// bindings is never stamped with a path.
				ecf.Pathname = filename;
            	ecf.SourceType = Ec3DocumentSourceType.Ec3File;
			}

            return ecf;
        }

        /// <summary>
        /// Reads the document from the specified Stream.
        /// </summary>
        public static Ec3Document Read(System.IO.Stream stream)
        {
            // A stream has no name, so Pathname and SourceType keep their defaults here, unlike
            // the file overload.
            Ec3Document ecf = XmlFiler<Ec3Document>.Read(stream);
			
			if (ecf != null)
			{    
				ecf.PostRead(ecf);
			}

            return ecf;
        }

        /// <summary>
        /// Unlike the file overload, this leaves Pathname and SourceType unchanged.
        /// </summary>
        public static bool Write(System.IO.Stream stream, Ec3Document source)
        {
            bool success = XmlFiler<Ec3Document>.Write(stream, source);

            return success;
        }

        /// <summary>
        /// Pathname and SourceType are updated only on success, so a failed save keeps the document
        /// tied to its previous file.
        /// </summary>
        public static bool Write(string filename, Ec3Document source)
        {
            bool success = XmlFiler<Ec3Document>.Write(filename, source);

            if (success)
            {
                // From this point the document counts as an EC3 file, even if it was converted
                // from EC2 before saving.
                source.Pathname = filename;
                source.SourceType = Ec3DocumentSourceType.Ec3File;
            }

            return success;
        }

        /// <summary>
        /// Sets conversion source properties
        /// </summary>
        public void SetConversionSource(Ec3DocumentSourceType sourcetype, string pathname)
        {
            Pathname = pathname;
            SourceType = sourcetype;
        }
        /// <summary>
        /// Returns an EC3 document object read from an Ec2 document at the specified pathname.
        /// </summary>
        public static Ec3Document FromEC2(string pathname)
        {  
            DeviceDescription.EC2.EC2Document ec2 = new DeviceDescription.EC2.EC2Document();
            // Returns null both when the EC2 file cannot be read and when conversion fails.
            if (!ec2.Read(pathname, true)) return null;

            Ec2ToEc3Converter converter = new Ec2ToEc3Converter();
            // Conversion uses the RelationalError level for EC2 document errors.
            Ec3Document ec3 = converter.Convert(ec2, TextFile.DocumentErrorLevel.RelationalError);

            if (ec3 != null)
            {
                // Only the path is set here, so SourceType keeps whatever value the converter
                // left.
                ec3.Pathname = pathname;
            }

           return ec3;
        }

        /// <summary>
        /// Builds an empty binary file of the document's data size. When a comment field is
        /// defined, the file records that field's offset and byte length.
        /// </summary>
        public BinaryFile GetTemplateDataFile()
        {
            BinaryFile bf = new BinaryFile(Properties.DataSize);
            if (Properties.CommentField != null)
            {
                // The length is narrowed to ushort, so a comment field longer than 65535 bytes
                // would wrap around.
                bf.CommentFieldLength = (ushort)Properties.CommentField.Data.NumberBytes;
                bf.CommentFieldOffset = Properties.CommentField.Data.AbsoluteAddress;
            }

            return bf;
        }
    }
}
