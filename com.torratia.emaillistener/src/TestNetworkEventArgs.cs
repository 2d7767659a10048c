/*
 * Holds one pass/fail result for a network test; it is false until set.
 */
using System;

namespace com.torratia.emaillistener
{
    public class TestNetworkEventArgs : EventArgs
    {
        public Boolean Passed;
    }
}
