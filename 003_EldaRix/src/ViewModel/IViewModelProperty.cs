/*
 * Contract for a view-model property that tracks changes, resets, refreshes and reports
 * categories.
 */
namespace EldaRix.ViewModel
{
public interface IViewModelProperty
{
bool GetIsModified();
void Reset();
void ReInitialize();
void ForceUpdateOwner();
void Refresh();
ViewModelPropertyCategory GetCategories();
}
}
