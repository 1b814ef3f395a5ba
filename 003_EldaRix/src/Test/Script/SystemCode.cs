namespace EldaRix.Test.Script
{
	/// <summary>
	/// Special function codes that the test actions send with ECUSystem.SendCommandDirect.
	/// </summary>
	public static class SystemCode
	{
		/// <summary>
		/// Drives a test resource of the ECU (a digital, PWM, crank, analog or servo output); the
		/// command string names the resource and its parameters, e.g. "ON0100100_00000". The
		/// serial link sends the code as one byte. The first commit does not give its value; this
		/// one is assumed.
		/// </summary>
		public const ushort ResourceControl = 0x0052;
	}
}
