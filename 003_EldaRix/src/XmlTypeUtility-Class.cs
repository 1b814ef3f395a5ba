/*
 * Maps XML Schema source types to CLR types and uses CodeDom to add pairs of members to a
 * generated class. Each pair is a typed public field hidden from the XML serializer and a public
 * string property the serializer does see. The property's getter and setter call, by name, the
 * matching to... and from... converters of this same static class. GetCodeTypeFromSourceType picks
 * the field type and must agree with the converter stem AddValueFieldToClass picks, because the
 * generated code only compiles when the converter's parameter and return types match the field.
 * The last two helpers turn schema annotation text into doc-comment statements for generated
 * members.
 */
using System;
using System.Xml.Linq;
using System.Linq;
using System.CodeDom;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Globalization;

namespace EldaRix
{
    public static partial class XmlTypeUtility
    {
        #region Class Serialization related utilities.

        /// <summary>
        /// Returns the CLR type for a source type, or its array form when listtype is true. Several
        /// schema kinds share one CLR type: every integer kind maps to decimal, every date and time
        /// piece to DateTime, and every string derivative to string. The default branch returns
        /// null for Unresolved, ComplexTypeReference and Enumeration, and that null is what makes
        /// AddValueFieldToClass refuse them.
        /// </summary>
        public static System.Type GetCodeTypeFromSourceType(SourceTypes source, bool listtype)
        {
            switch (source)
            {
                case SourceTypes.Boolean:
                    return (listtype ? typeof(bool[]) : typeof(bool));
                case SourceTypes.Base64Binary:
                    // Base64Binary ignores listtype and always gives byte[], since one base64 text
                    // already holds the whole byte sequence; this matches the single
                    // Base64BinaryString converter pair.
                    return typeof(byte[]);
                case SourceTypes.HexBinary:
                    // hexBinary is held as one ulong, so only values of up to 16 hex digits fit;
                    // its converters print and parse base 16.
                    return (listtype ? typeof(ulong[]) : typeof(ulong));
                case SourceTypes.AnyUri:
                    return (listtype ? typeof(Uri[]) : typeof(Uri));
                case SourceTypes.Byte:
                    // The schema byte kind maps to signed sbyte, matching fromByteString and
                    // toByteString, which read and write sbyte.
                    return (listtype ? typeof(sbyte[]) : typeof(sbyte));
                case SourceTypes.Decimal:
                case SourceTypes.Integer:
                case SourceTypes.NegativeInteger:
                case SourceTypes.NonNegativeInteger:
                case SourceTypes.NonPositiveInteger:
                case SourceTypes.PositiveInteger:
                    // decimal holds 28 to 29 significant digits, more than long, so integer kinds
                    // without a fixed width share it with Decimal.
                    return (listtype ? typeof(decimal[]) : typeof(decimal));
                case SourceTypes.Double:
                    return (listtype ? typeof(double[]) : typeof(double));
                case SourceTypes.Float:
                    return (listtype ? typeof(float[]) : typeof(float));
                case SourceTypes.Int:
                    return (listtype ? typeof(int[]) : typeof(int));
                case SourceTypes.Long:
                    return (listtype ? typeof(long[]) : typeof(long));
                case SourceTypes.Short:
                    return (listtype ? typeof(short[]) : typeof(short));
                case SourceTypes.UnsignedByte:
                    return (listtype ? typeof(byte[]) : typeof(byte));
                case SourceTypes.UnsignedInt:
                    return (listtype ? typeof(uint[]) : typeof(uint));
                case SourceTypes.UnsignedLong:
                    return (listtype ? typeof(ulong[]) : typeof(ulong));
                case SourceTypes.UnsignedShort:
                    return (listtype ? typeof(ushort[]) : typeof(ushort));
                case SourceTypes.Date:
                case SourceTypes.Time:
                case SourceTypes.GDay:
                case SourceTypes.GMonth:
                case SourceTypes.GMonthDay:
                case SourceTypes.GYear:
                case SourceTypes.GYearMonth:
                case SourceTypes.DateTime:
                    // All eight date and time kinds share DateTime, and only the converters'
                    // format strings differ. So a Time field still carries a date part, and a
                    // GYear field carries a month and day that are never written out.
                    return (listtype ? typeof(DateTime[]) : typeof(DateTime));
                case SourceTypes.Duration:
                    return (listtype ? typeof(TimeSpan[]) : typeof(TimeSpan));
                case SourceTypes.DrawingColour:
                    // DrawingColour and Guid come only from GetSourceTypeFromCustomDataType.
                    // Language comes from the schema name "language" but is held as a CultureInfo
                    // rather than a string.
                    return (listtype ? typeof(System.Drawing.Color[]) : typeof(System.Drawing.Color));
                case SourceTypes.Language:
                    return (listtype ? typeof(CultureInfo[]) : typeof(CultureInfo));
                case SourceTypes.Guid:
                    return (listtype ? typeof(Guid[]) : typeof(Guid));

                case SourceTypes.NormalizedString:
                case SourceTypes.String:
                case SourceTypes.Token:
                case SourceTypes.Name:
                case SourceTypes.NcName:
                case SourceTypes.QName:
                case SourceTypes.Notation:
                case SourceTypes.Entity:
                case SourceTypes.Id:
                case SourceTypes.IdRef:
                case SourceTypes.NmToken:
                case SourceTypes.AnyType:
                case SourceTypes.AnySimpleType:
                    return (listtype ? typeof(string[]) : typeof(string));

                case SourceTypes.Entities:
                case SourceTypes.IdRefs:
                case SourceTypes.NmTokens:
                    // The three plural kinds ignore listtype and always give string[], matching
                    // the ...StringList converters that AddValueFieldToClass picks for them
                    // whatever the flag.
                    return typeof(string[]);

                default: return null;
            }
        }

        /// <summary>
        /// Example: fieldname "Size", sourcetype Int and listtype false add a public int field Size
        /// marked XmlIgnore. They also add a public string property serialized_Size, marked
        /// XmlElement or XmlAttribute with xmlname, whose getter returns
        /// XmlTypeUtility.toIntString(Size) and whose setter runs Size =
        /// XmlTypeUtility.fromIntString(value). The method returns true once both members are
        /// added, and false, with the class left untouched, when the input is rejected.
        /// </summary>
        public static bool AddValueFieldToClass(
            CodeTypeDeclaration targetclass,
            string fieldname,
            string xmlname,
            bool isattribute,
            SourceTypes sourcetype,
            bool listtype,
            string comments)
        {
            // Rejects input before any member is built, so a false result never leaves half of a
            // pair in the class.
            if (targetclass == null || fieldname == null || fieldname == "") return false;

            Type clrtype = GetCodeTypeFromSourceType(sourcetype, listtype);
            // Unresolved, ComplexTypeReference and Enumeration stop here with false.
            if (clrtype == null)
                return false;

            // methodname is the stem shared by the to... and from... converters. It stays null
            // only in the default branch, which covers the same kinds that gave no CLR type above.
            string methodname = null;
            //Based on the datatype/class-type combo, find the appropriate ToString and Parse methods for the conversion.
            //Derived from MSDN structure description.
            switch (sourcetype)
            {
                //Primative
                case SourceTypes.Boolean:
                    methodname = listtype ? "BooleanStringList" : "BooleanString"; break;
                case SourceTypes.Base64Binary:
                    methodname = "Base64BinaryString"; break;
                case SourceTypes.HexBinary:
                    methodname = listtype ? "HexBinaryStringList" : "HexBinaryString"; break;
                case SourceTypes.AnyUri:
                    methodname = listtype ? "UriStringList" : "UriString"; break;
                case SourceTypes.Byte:
                    methodname = listtype ? "ByteStringList" : "ByteString"; break;
                case SourceTypes.Decimal:
                    methodname = listtype ? "DecimalStringList" : "DecimalString"; break;
                case SourceTypes.Integer:
                    methodname = listtype ? "IntegerStringList" : "IntegerString"; break;
                case SourceTypes.NegativeInteger:
                    methodname = listtype ? "NegativeIntegerStringList" : "NegativeIntegerString"; break;
                case SourceTypes.NonNegativeInteger:
                    methodname = listtype ? "NonNegativeIntegerStringList" : "NonNegativeIntegerString"; break;
                case SourceTypes.NonPositiveInteger:
                    methodname = listtype ? "NonPositiveIntegerStringList" : "NonPositiveIntegerString"; break;
                case SourceTypes.PositiveInteger:
                    methodname = listtype ? "PositiveIntegerStringList" : "PositiveIntegerString"; break;
                case SourceTypes.Double:
                    methodname = listtype ? "DoubleStringList" : "DoubleString"; break;
                case SourceTypes.Float:
                    methodname = listtype ? "FloatStringList" : "FloatString"; break;
                case SourceTypes.Int:
                    methodname = listtype ? "IntStringList" : "IntString"; break;
                case SourceTypes.Long:
                    methodname = listtype ? "LongStringList" : "LongString"; break;
                case SourceTypes.Short:
                    methodname = listtype ? "ShortStringList" : "ShortString"; break;
                case SourceTypes.UnsignedByte:
                    methodname = listtype ? "UnsignedByteStringList" : "UnsignedByteString"; break;
                case SourceTypes.UnsignedInt:
                    methodname = listtype ? "UnsignedIntStringList" : "UnsignedIntString"; break;
                case SourceTypes.UnsignedLong:
                    methodname = listtype ? "UnsignedLongStringList" : "UnsignedLongString"; break;
                case SourceTypes.UnsignedShort:
                    methodname = listtype ? "UnsignedShortStringList" : "UnsignedShortString"; break;
                case SourceTypes.Date:
                    methodname = listtype ? "DateStringList" : "DateString"; break;
                case SourceTypes.Time:
                    methodname = listtype ? "TimeStringList" : "TimeString"; break;
                case SourceTypes.GDay:
                    methodname = listtype ? "GDayStringList" : "GDayString"; break;
                case SourceTypes.GMonth:
                    methodname = listtype ? "GMonthStringList" : "GMonthString"; break;
                case SourceTypes.GMonthDay:
                    methodname = listtype ? "GMonthDayStringList" : "GMonthDayString"; break;
                case SourceTypes.GYear:
                    methodname = listtype ? "GYearStringList" : "GYearString"; break;
                case SourceTypes.GYearMonth:
                    methodname = listtype ? "GYearMonthStringList" : "GYearMonthString"; break;
                case SourceTypes.DateTime:
                    methodname = listtype ? "DateTimeStringList" : "DateTimeString"; break;
                case SourceTypes.Duration:
                    methodname = listtype ? "DurationStringList" : "DurationString"; break;
                case SourceTypes.DrawingColour:
                    methodname = listtype ? "DrawingColourStringList" : "DrawingColourString"; break;
                case SourceTypes.Language:
                    methodname = listtype ? "LanguageStringList" : "LanguageString"; break;
                case SourceTypes.Guid:
                    methodname = listtype ? "GuidStringList" : "GuidString"; break;

                //The string types, oddly these just proxy for string, whilst the lists like ENTITIES are handled as lists
                case SourceTypes.NormalizedString:
                    methodname = listtype ? "NormalizedStringList" : "NormalizedString"; break;
                case SourceTypes.String:
                    methodname = listtype ? "StringList" : "String"; break;
                case SourceTypes.Token:
                    methodname = listtype ? "TokenStringList" : "TokenString"; break;
                case SourceTypes.Name:
                    methodname = listtype ? "NameStringList" : "NameString"; break;
                case SourceTypes.NcName:
                    methodname = listtype ? "NcNameStringList" : "NcNameString"; break;
                case SourceTypes.QName:
                    methodname = listtype ? "QNameStringList" : "QNameString"; break;
                case SourceTypes.Notation:
                    methodname = listtype ? "NotationStringList" : "NotationString"; break;
                case SourceTypes.Entity:
                    // In list form, Entity, IdRef and NmToken reuse the plural converters of
                    // Entities, IdRefs and NmTokens, which also convert string[], the type chosen
                    // above.
                    methodname = listtype ? "EntitiesStringList" : "EntityString"; break;
                case SourceTypes.Id:
                    methodname = listtype ? "IdStringList" : "IdString"; break;
                case SourceTypes.IdRef:
                    methodname = listtype ? "IdRefsStringList" : "IdRefString"; break;
                case SourceTypes.NmToken:
                    methodname = listtype ? "NmTokensStringList" : "NmTokenString"; break;
                case SourceTypes.AnyType:
                    methodname = listtype ? "AnyTypeStringList" : "AnyTypeString"; break;
                case SourceTypes.AnySimpleType:
                    methodname = listtype ? "AnySimpleTypeStringList" : "AnySimpleTypeString"; break;

                //These come after NmTokens/IdRefs to preserve hash file order
                case SourceTypes.Entities:
                    // Plural kinds always take list converters whatever listtype says, in line
                    // with their fixed string[] type.
                    methodname = "EntitiesStringList"; break;
                case SourceTypes.IdRefs:
                    methodname = "IdRefsStringList"; break;
                case SourceTypes.NmTokens:
                    methodname = "NmTokensStringList"; break;
                default:
                    break;
            }
            if (methodname == null)
                return false;

            // The converter is named only by string, "to" or "from" plus the stem, e.g.
            // toIntStringList for a list of Int. Nothing here checks that a public static method
            // of that name exists on XmlTypeUtility; that only shows when the generated code is
            // compiled. Using typeof(XmlTypeUtility) also means the generated code needs this
            // assembly.
            CodeMethodReferenceExpression totypemethodref = new CodeMethodReferenceExpression(new CodeTypeReferenceExpression(typeof(XmlTypeUtility)), "to" + methodname);

            CodeMethodReferenceExpression fromtypemethodref = new CodeMethodReferenceExpression(new CodeTypeReferenceExpression(typeof(XmlTypeUtility)), "from" + methodname);

            //Create a "serialized" version of the field, i.e. a string.
            CodeMemberProperty serializationstringwrapper = new CodeMemberProperty();
            // The property name is the field name with "serialized_" in front. Nothing here checks
            // whether the class already has a member of either name.
            serializationstringwrapper.Name = "serialized_" + fieldname;
            serializationstringwrapper.Type = new CodeTypeReference(typeof(string));
            serializationstringwrapper.Attributes = MemberAttributes.Public;
            // The attribute names are bare strings, so the generated source must import the
            // serialization namespace for them to resolve. xmlname becomes the element or
            // attribute name the serializer writes.
            serializationstringwrapper.CustomAttributes.Add(new CodeAttributeDeclaration(isattribute ? "XmlAttribute" : "XmlElement",
                new CodeAttributeArgument(new CodePrimitiveExpression(xmlname))));
            // Getter: converts the typed field to text. CodeVariableReferenceExpression emits the
            // bare name, which inside the generated property resolves to the instance field.
            serializationstringwrapper.GetStatements.Add(new CodeMethodReturnStatement(
                    new CodeMethodInvokeExpression(
                    totypemethodref,
                    new CodeVariableReferenceExpression(fieldname))));
            // Setter: CodePropertySetValueReferenceExpression emits the value keyword, so
            // deserialized text is parsed into the typed field. Any parse exception from the
            // converter surfaces during deserialization.
            serializationstringwrapper.SetStatements.Add(new CodeAssignStatement(
                    new CodeVariableReferenceExpression(fieldname),
                    new CodeMethodInvokeExpression(fromtypemethodref,
                    new CodePropertySetValueReferenceExpression())));
            serializationstringwrapper.Comments.Add(new CodeCommentStatement(String.Format(@"<summary>Serialized version of {0}</summary>", fieldname), true));


            // The field carries the CLR type. XmlIgnore stops the serializer from writing the
            // value a second time beside the string property.
            CodeMemberField valuestore = new CodeMemberField(clrtype, fieldname);
            valuestore.Attributes = System.CodeDom.MemberAttributes.Public;
            valuestore.CustomAttributes.Add(new CodeAttributeDeclaration("XmlIgnore"));
            // comments is placed in the summary as is. A null value gives an empty summary, since
            // String.Format writes null arguments as empty text.
            valuestore.Comments.Add(new CodeCommentStatement(String.Format("<summary>{0}</summary>", comments), true));

            //And register the value.
            targetclass.Members.Add(valuestore);
            targetclass.Members.Add(serializationstringwrapper);
            return true;
        }

        /// <summary>
        /// Gathers the text of every documentation child of definition's first annotation child,
        /// both in namespace nsp, trimming each and ending each with a newline. It returns null
        /// when there is no annotation or the annotation has no documentation. Example:
        /// documentation texts "  a " and "b" give "a", newline, "b", newline. GetCodeComments
        /// splits text of this shape back into one doc-comment line per line.
        /// </summary>
        public static string GetDocumentationFromSchemaNode(XNamespace nsp, XElement definition)
        {
            string output = null;
            // Element returns only the first annotation, so any later ones are ignored. A null
            // definition throws here.
            XElement annotation = definition.Element(nsp + "annotation");

            if (annotation != null)
            {
                IEnumerable<XElement> documentations = annotation.Elements(nsp + "documentation");
                // An annotation with no documentation children leaves output null rather than an
                // empty string.
                if (documentations.Count() > 0)
                {
                    StringBuilder cb = new StringBuilder();
                    foreach (XElement doc in documentations)
                    {
                        // Value joins the text of any nested elements, so inner markup is
                        // flattened into plain text before trimming.
                        string doctext = doc.Value.Trim();
                        cb.AppendLine(doctext);
                    }
                    output = cb.ToString();
                }
            }
            return (output);
        }

        /// <summary>
        /// Wraps text in summary tags as doc-comment statements, one statement per line, ready to
        /// attach to a CodeDom member. Null or empty remarks give null rather than an empty
        /// collection, so callers must check before adding the result. Example: "a\nb\n" gives four
        /// statements, &lt;summary&gt;, a, b and &lt;/summary&gt;, because ReadLine returns no
        /// empty line after the final newline.
        /// </summary>
        public static CodeCommentStatementCollection GetCodeComments(string remarks)
        {
            CodeCommentStatementCollection ret = null;
            if (remarks != null && remarks != "")
            {
                ret = new CodeCommentStatementCollection();
                ret.Add(new CodeCommentStatement("<summary>", true));
                StringReader sr = new StringReader(remarks);
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    // Lines are added unchanged, so blank lines inside the text stay as empty
                    // comment lines, and characters such as < are not escaped.
                    ret.Add(new CodeCommentStatement(line, true));
                }
                ret.Add(new CodeCommentStatement("</summary>", true));
            }
            return (ret);
        }
        #endregion
    }
}
