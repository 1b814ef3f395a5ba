using System;
using System.Linq;

namespace EldaRix.Test
{
    /// <summary>
    /// Serial is currently the only power supply type, so adding one means handling every place
    /// that switches on this enum.
    /// </summary>
    public enum PSUType
    {
        TTISerial,
    }

    /// <summary>
    /// None means no link to the ECU is made; the other members choose the physical link used to
    /// reach the device.
    /// </summary>
    public enum ConnectToECUCommsType
    {
        /// <summary>
        /// As the first member, None is the value a new or unset field of this type holds.
        /// </summary>
        None,
        Serial,
        USB,
        /// <summary>
        /// USBToCAN is a USB adapter bridging onto a CAN bus, kept separate from a direct USB link.
        /// </summary>
        USBToCAN
    }

    /// <summary>
    /// Enumeration for the run mode of a test script,
    /// and whether we are in a Run-Once or Looping test script.
    /// </summary>
    public enum TestScriptRunMode
    {
        /// <summary>
        /// Test script will run once, through all of its items and groups.
        /// All result groups will scroll once "into view" during the test
        /// script.
        /// </summary>
        Single,

        /// <summary>
        /// Test script will run continuously until it is told to stop.
        /// As the iterations go on, just the current iteration will be in view.
        /// </summary>
        Continuous
    }

    /// <summary>
    /// State within a test script execution for the Action types
    /// </summary>
    public enum TestScriptActionContext
    {
        /// <summary>
        /// Init and Cleanup let actions tell set-up and tear-down runs apart from ordinary
        /// execution, as the external process action does when flagging its item.
        /// </summary>
        Default, Init, Cleanup
    }

    /// <summary>
    /// Test result formatting types.
    /// </summary>
    /// <seealso cref="TestDevice.FormatValue(decimal)"/>
    public enum TestResultFormat
    {
        /// <summary>
        /// The default formatting type, this is quite likely to change
        /// if any new modes are added - so do not presume it will not change.
        /// </summary>
        Default,

        /// <summary>
        /// Scale the value in increments of 1000 to the correct unit designation
        /// (kilo, mega, giga). 
        /// </summary>
        Scaled,

        /// <summary>
        /// Hexadecimal representation of the number (Displayed as "0x00")
        /// </summary>
        Hexadecimal,

        /// <summary>
        /// Decimal representation of the number - a <code>TestDevice</code> might override this
        /// to support different formatting.
        /// </summary>
        Decimal,

        /// <summary>
        /// Defines the result to be binary, displayed with "0b" followed by the binary number
        /// and padded to the number of bits used, for example (8-bit register):
        /// "0b00100111".
        /// </summary>
        /// <example>A number, `156` is now displayed as "0b10011100"</example>
        Binary,

        /// <summary>
        /// The text to be displayed should be obtained from the StringValue.
        /// </summary>
        Text,

        /// <summary>
        /// Do not display any result, leaves a blank box for results.
        /// </summary>
        NoDisplay
    }

    /// <summary>
    /// The method to use for executing a subtest
    /// </summary>
    public enum SubTestMode
    {
        /// <summary>
        /// Executes all items that reference the given subtest
        /// </summary>
        None,
        /// <summary>
        /// Executes all items that specifically reference the target that is being used in the Run method
        /// </summary>
        ByTarget
    }
}
