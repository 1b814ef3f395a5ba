namespace EldaRix.Test.Script
{
	public enum TestResultFormat
	{
		/// <summary>
		/// Explicit values with aliases: Hex, Dec, Bin, Float and Bool share the numbers of their
		/// long forms. For example, Hex equals 2 equals Hexadecimal, so ToString may return either
		/// name and the two cannot be told apart.
		/// </summary>
		Default = 0,
		Scaled = 1,
		Hexadecimal = 2,
		Decimal = 3,
		Binary = 4,
		Text = 5,
		Boolean = 6,
		Unsigned = 7,
		/// <summary>
		/// A serial number shown as eight digits with leading zeros, e.g. 1234 as "00001234".
		/// </summary>
		Padded8Digit = 8,
		Hex = Hexadecimal,
		Dec = Decimal,
		Bin = Binary,
		Float = Scaled,
		Bool = Boolean
	}
}
