/*
 * Token kinds for structured text; NumberOf sits last, so its value equals the count of token
 * kinds before it.
 */
namespace EldaRix.TextFile.Structured
{
   public enum StructuredTextTokenType
   {
      None,
      BlockLabel,
      StartBlockLabel,
      EndBlockLabel,
      AttributeLabel,
      Value,
      LastValue,
      Comment,
      InlineComment,
      BlockAttributeValue,
      BlockAttributeLastValue,
      NumberOf,
   };
}
