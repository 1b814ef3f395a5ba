/*
 * The structured text formats: one named format, comma-separated or tab-separated values.
 */
namespace EldaRix.TextFile.Structured
{
   public enum StructuredTextType
   {
      RentevanInformation,
      CommaSeperatedValue,
      TabSeperatedValue
   }
}
