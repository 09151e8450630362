/*
 * Registers the submitter's Exceptionless client; SubmitterFactory runs this right after
 * constructing an ExceptionLessEventSubmitter.
 */
using Exceptionless;

namespace Infrastructure.Core.Logging
{
    public static class ExceptionlessEventSubmitterExtensionMethods
    {
        public static void ReadFromConfig(this ExceptionLessEventSubmitter submitter)
        {
            submitter.Client.Register();
        }
    }
}
