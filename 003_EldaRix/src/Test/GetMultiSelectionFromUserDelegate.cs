/*
 * Callback given dialog settings that returns a bool for multi-selection.
 */
using EldaRix.Test.Script;

namespace EldaRix.Test
{
	public delegate bool GetMultiSelectionFromUserDelegate(MultiSelectorDialogSettings settings);
}
