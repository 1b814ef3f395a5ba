/*
 * Asks for a file path to save or open, with filter and folder.
 */
namespace EldaRix.Test
{
	public delegate string GetUserSelectFile(bool issave, string filter, string initfolder);
}
