/*
 * Combinable bit options for database commands; None is zero.
 */
using System;

namespace Infrastructure.Core.Database
{
    [Flags]
    public enum CommandFlags
    {
        None = 0,
        Buffered = 1,
        Pipelined = 2,
        NoCache = 4,
    }
}
