/*
 * Exception type with an optional message, derived directly from System.Exception.
 */
using System;

namespace EldaRix.Test
{
    public class TestAbortException : Exception
    {
        public TestAbortException() : base() { }
        public TestAbortException(string message) : base(message) { }
    }
}
