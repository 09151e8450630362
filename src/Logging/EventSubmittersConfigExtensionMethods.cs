/*
 * Adds one submitter to an event builder for each appSettings key that starts with "logto:",
 * ignoring case.
 */
using System.Configuration;
using System.Linq;

namespace Infrastructure.Core.Logging
{
    public static class EventSubmittersConfigExtensionMethods
    {
        public static void LoadSubmittersFromConfig(this EventBuilder eventBuilder)
        {
            if (eventBuilder == null)
            {
                return;
            }

            var submitterKeys = ConfigurationManager.AppSettings.AllKeys.Where(key => key.ToLower().StartsWith("logto:"));
            // Only the key is used: "LogTo:Console" yields "console", and anything after a second
            // colon is dropped.
            var submittersNames = submitterKeys.Select(key => key.ToLower().Split(':')[1]);

            foreach (var submitterName in submittersNames)
            {
                var submitter = SubmitterFactory.Create(submitterName);
                // A null returned by SubmitterFactory.Create is skipped.
                if (submitter != null)
                {
                    eventBuilder.AddSubmitter(submitter);
                }
            }
        }
    }
}
