namespace EldaRix.Document.CodeObject.IEEE695
{
	/// <summary>
	/// The kind of debugging symbol; only line-of-code symbols are used, anything else read
	/// stays Unsupported.
	/// </summary>
	public enum IEEE695SymbolType
	{
		Unsupported,
		LineOfCode
	}
}
