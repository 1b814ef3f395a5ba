/*
 * Asks for a choice among a linked list of options, returning an int.
 */
using System.Collections.Generic;

namespace EldaRix.Test
{
	public delegate int GetSelectionFromUserDelegate(string message, LinkedList<string> options, int initialoption);
}
