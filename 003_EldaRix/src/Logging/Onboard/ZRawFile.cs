/*
 * A packed-file container type for raw logger files, with no members of its own.
 */
using EldaRix.Compression;

namespace EldaRix.Logging.Onboard
{
	public class ZRAWFile : PackedFile
	{
		public ZRAWFile()
		{
		} 
	}
}
