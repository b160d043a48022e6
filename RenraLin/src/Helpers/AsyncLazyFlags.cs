/*
 * Combinable option bits for lazily started async work. None means no options.
 */
using System;

namespace RenraLin.Helpers
{
    [Flags]
    public enum AsyncLazyFlags
    {
        None = 0,
        ExecuteOnCallingThread = 1,
        RetryOnFailure = 2
    }
}
