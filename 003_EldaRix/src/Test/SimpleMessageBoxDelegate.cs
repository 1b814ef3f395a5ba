/*
 * Shows a message, with a size flag and a colour given as uint.
 */
namespace EldaRix.Test
{
	public delegate void SimpleMessageBoxDelegate(string message, bool large, uint colour);
}
