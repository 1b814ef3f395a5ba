/*
 * Label print modes for legacy tests: logo, text, or text with barcodes.
 */
namespace EldaRix.Test.Legacy
{
	public enum LegacyTestLabelPrintMode
	{
		Logo,
		TextOnly,
		TextWithBarCodes
	}
}
