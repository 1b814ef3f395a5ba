/*
 * Filter contract: gives a FilterAction for each node and exposes a string key.
 */
namespace EldaRix.ViewModel
{
   public interface IItemViewModelFilter
   {
      ItemViewModel.FilterAction Filter(ItemViewModel node);

      string IdentityKey { get; }
   }
}
