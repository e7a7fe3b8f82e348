// Stand-in for UnityEngine.Assertions' Assert: a failed check throws an AssertionException.
using System;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message) : base(message)
        {
        }
    }

    public static class Assert
    {
        public static void IsTrue(bool condition)
        {
            // Always throws here; Unity only logs a failed assertion unless Assert.raiseExceptions
            // is set.
            if (!condition)
            {
                throw new AssertionException("Assertion failure. Value was False\nExpected: True");
            }
        }
    }
}
