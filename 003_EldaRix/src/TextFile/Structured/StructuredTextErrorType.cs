/*
 * Kinds of structural error found in structured text: list, attribute, block or empty label.
 */
namespace EldaRix.TextFile.Structured
{
   public enum StructuredTextErrorType
   {
      ListBadlyFormed,
      AttributeBadlyFormed,
      BlockBadlyFormed,
      BlockLabelEmpty
   };
}
