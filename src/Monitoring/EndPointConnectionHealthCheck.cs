/*
 * Checks that an HTTP endpoint answers by sending a blocking GET to the URL and accepting only a
 * few status codes. Execute reports failure only by throwing a HealthStatusException tagged
 * EndPointConnectionFailed with the URL attached, and Diagnose turns that into a timed
 * HealthDiagnostic through HealthDiagnosticRegister.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace Infrastructure.Core.Monitoring
{
    public class EndPointConnectionHealthCheck : HealthCheck
    {
        private readonly string url;

        public EndPointConnectionHealthCheck(string url)
        {
            this.url = url;
        }

        public void Execute()
        {
            try
            {
                var httpClient = new HttpClient();
                // .Result blocks until the response arrives; a network failure surfaces as an
                // AggregateException whose inner exception is kept as the cause in the catch
                // below.
                var response = httpClient.GetAsync(url).Result;
                if (!IsAValidResponse(response.StatusCode))
                {
                    var exception = new HealthStatusException(HealthStatus.EndPointConnectionFailed);

                    exception.AddData("Url", url);
                    
                    throw exception;
                }
            }
            catch (Exception e)
            {
                var exception = new HealthStatusException(HealthStatus.EndPointConnectionFailed, e.InnerException);

                exception.AddData("Url", url);

                throw exception;
            }
        }

        public HealthDiagnostic Diagnose()
        {
            return HealthDiagnosticRegister.Register(this);
        }

        /// Defines what status codes are considered valids
        private bool IsAValidResponse(HttpStatusCode statusCode)
        {
            // 401 and 403 count as valid because the server still answered; e.g. 404 or 500 fail
            // the check.
            var validStatusCodes = new List<HttpStatusCode>
            {
                HttpStatusCode.OK,
                HttpStatusCode.Forbidden,
                HttpStatusCode.Unauthorized
            };
            return validStatusCodes.Contains(statusCode);
        }
    }
}
