/*
 * Script date-time formats; ShortDateShortTime is the only member, at 0.
 */
namespace EldaRix.Test.Script
{
	public enum DateTimeFormat
	{
		ShortDateShortTime
	}
}
