/*
 * Carries a query call's parameters, an optional post body as a JObject or a DataSet, and tracking
 * data. ExtendedQueryRequest copies such a request and adds paging and filtering fields.
 */
using Newtonsoft.Json.Linq;
using System.Data;

namespace Peltebex.XporterOnDemand.Client.Models
{
    public class QueryRequest : ApiRequestBase
    {
        public string QueryParams { get; set; }       
        public bool AddMessages { get; set; }
        public string UrlPath { get; set; }
        public JObject PostData { get; set; }
        public DataSet PostDataSet { get; set; }
        public string TrackingId { get; set; }
        public bool updateLastQueried { get; set; }
    }

    public class ExtendedQueryRequest : QueryRequest
    {
        public ExtendedQueryRequest() {}
        /// <summary>
        /// Copies property by property, so the copy shares the same PostData and PostDataSet
        /// instances. Any property added to QueryRequest must also be copied here, and a null model
        /// throws.
        /// </summary>
        public ExtendedQueryRequest(QueryRequest model)
        {
            this.QueryParams = model.QueryParams;
            this.AddMessages = model.AddMessages;
            this.UrlPath = model.UrlPath;
            this.PostData = model.PostData;
            this.PostDataSet = model.PostDataSet;
            this.TrackingId = model.TrackingId;
            this.updateLastQueried = model.updateLastQueried;
            this.id = model.id;
            this.estab = model.estab;
        }

        /// <summary>
        /// The copy constructor does not set these, so they start at 0, null and false.
        /// </summary>
        public int DefaultPageSize { get; set; }
        public string ChangedRows { get; set; }
        public bool HaveFilteredResults { get; set; }


    }
}
