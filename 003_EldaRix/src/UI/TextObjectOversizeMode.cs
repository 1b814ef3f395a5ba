/*
 * Ways a text object handles content larger than its area.
 */
namespace EldaRix.UI
{
   public enum TextObjectOversizeMode
   {
      Spill,
      Shrink,
      Wrap,
      Scroll
   }
}
