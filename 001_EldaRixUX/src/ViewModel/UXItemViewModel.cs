/*
 * An abstract ItemViewModel base for UX view models, with constructors that pass straight to the
 * base class, with or without a parent.
 */
using EldaRix.ViewModel;

namespace EldaRix.UX.ViewModel
{
  public abstract class UXItemViewModel: ItemViewModel
  {
    // ====================================================================
    // CONSTRUCTORS

    public UXItemViewModel()
      : base()
    {

    }
    protected UXItemViewModel( ItemViewModel parent )
      : base( parent )
    {

    }

  }
}
