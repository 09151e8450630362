using System;

namespace Infrastructure.Core.Logging
{
    public static class SubmitterFactory
    {
        /// <summary>
        /// Create a valid submitter, reading the configuration from the application configuration.
        /// </summary>
        /// <param name="submitterName">Valid values:
        ///    exceptionless
        ///    console</param>
        /// <returns>The submitter created or null if the submitter does not exist</returns>
        public static EventSubmitter Create(string submitterName)
        {
            // Matching ignores case, so "Console" and "EXCEPTIONLESS" both work; a null name
            // throws before any match.
            switch (submitterName.ToLower())
            {
                case "exceptionless":
                    var exceptionLessSubmitter = new ExceptionLessEventSubmitter();
                    // Only the Exceptionless submitter reads the application configuration; the
                    // console one needs no setup.
                    exceptionLessSubmitter.ReadFromConfig();
                    return exceptionLessSubmitter;
                case "console":
                    return new ConsoleEventSubmitter();
                // Unknown names give null rather than throwing, so callers must check the result.
                default:
                    return null;
            }
        }
    }
}
