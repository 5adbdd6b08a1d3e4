/*
 * Exception raised by the client utilities that can carry the HTTP outcome behind the failure. One
 * constructor keeps a raw HttpStringResult and, when it has a body, also copies the body, status
 * and headers into an EndpointResponse. Another takes an EndpointResponse directly and leaves
 * Result null. StatusCode and StatusDescription are never set by a constructor and must be
 * assigned afterwards.
 */
using System;
using System.Linq;

namespace Peltebex.XporterOnDemand.Client
{
    public class XodClientUtilsException : Exception
    {
        public XodClientUtilsException(string message)
            : base(message)
        {
        }

        public XodClientUtilsException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Result is always stored. Response stays null when Result is null or its StringResult is
        /// empty.
        /// </summary>
        public XodClientUtilsException(string message, Exception innerException, Utils.HttpStringResult Result)
            : base(message, innerException)
        {
            this.Result = Result;

            //Convert HttpStringResult to EndpointResponse
            if (Result != null && !string.IsNullOrEmpty(Result.StringResult))
            {
                 Response = new Models.EndpointResponse
                {
                    JsonString = Result.StringResult,
                    StatusCode = Result.StatusCode,
                    StatusDescription = Result.StatusDescription,
                    Headers = Result.Headers
                };
            }            
        }
        public XodClientUtilsException(string message, Exception innerException, Models.EndpointResponse Response)
            : base(message, innerException)
        {            
            this.Response = Response;            
        }

        /// <summary>
        /// The status Code from the API
        /// </summary>
        public int StatusCode
        {
            // No constructor sets this, so it stays 0 unless assigned after construction.
            get;
            set;
        }


        /// <summary>
        ///   **IMPORTANT** This should not be displayed to the public, it's for administrators only.
        /// </summary>
        public string StatusDescription
        {
            get;
            set;
        }

        public Models.EndpointResponse Response
        {
            get;
            set;
        }

        public Utils.HttpStringResult Result
        {
            get;
            set;
        }
    }
}
