/*
 * Turns a raw HTTP reply body into typed results. Setting JsonString keeps the body as JSON only
 * when it opens with a brace or bracket, and otherwise stores it as ResponseString. It then clears
 * every cached value and eagerly rebuilds the DataSet. While that DataSet is built, checkDataset
 * lifts the special tables into Messages, Pagination, ChangedRows, DBStatus and TrackingId, and
 * normally removes them so only data tables remain. The getters for those values rebuild the
 * DataSet lazily whenever it is still null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Peltebex.XporterOnDemand.Client.Models
{
    public class EndpointResponse
    {
        private dynamic d;
        private string jsonString;
        private DataSet ds;
        private Pagination pagination;
        private ChangedRows changedRows;
        private List<string> messages;
        private List<DBStatus> dbstatus;

        /// <summary>
        /// Leaves every value null until JsonString or DataSet is assigned.
        /// </summary>
        public EndpointResponse()
        {
        }

        /// <summary>
        /// Goes through the JsonString setter, so the body is parsed and the special tables
        /// extracted during construction.
        /// </summary>
        public EndpointResponse(string json)
        {
            JsonString = json;
        }

        public dynamic Data
        {
            get
            {
                // The JSON, an object or an array, is parsed once and cached until JsonString is
                // set again.
                if (d == null && !string.IsNullOrEmpty(jsonString))
                {
                    d = JToken.Parse(jsonString);
                }

                return d;
            }
        }

        public List<Header> Headers { get; set; }
        public int StatusCode { get; set; }
        public string StatusDescription { get; set; }
        public string ResponseString { get; set; }

        /// <summary>
        /// Read while the DataSet is built, which the JsonString setter does at once. It therefore
        /// has to be set before JsonString to keep the special tables in the set.
        /// </summary>
        public bool DoNotRemoveSpecialTablesFromDataset { get; set; }

        public string JsonString
        {
            get => jsonString;

            set
            {
                
                // Only the first character is checked. A body such as " {…}" with leading
                // whitespace goes to ResponseString and leaves jsonString null, so Data and
                // DataSet stay null.
                if (!string.IsNullOrEmpty(value) && (value.StartsWith("{") || value.StartsWith("[")))
                {
                    jsonString = value;
                }
                else
                {
                    jsonString = null;
                    // ResponseString is written only on this path, so a later JSON body does not
                    // overwrite an earlier non-JSON one.
                    ResponseString = value;
                }
                
                // The cached values are cleared before the re-parse so nothing from the previous
                // body survives.
                ds = null;
                d = null;
                messages = null;
                pagination = null;
                changedRows = null;
                dbstatus = null;
                TrackingId = null;

                // Cleared here because the DataSet getter only ever sets ExceptionMessage and
                // never resets it.
                ExceptionMessage = null;
                var temp = DataSet; //recalculate these things
            }
        }

        public string ExceptionMessage { get; private set; }

        public string ErrorMessage
        {
            // Returns the first message starting with "Error", or null when there are no messages
            // or none matches.
            get { return Messages?.FirstOrDefault(f => f.StartsWith("Error")); }
        }

        public string TrackingId { get; set; }

        public DataSet DataSet
        {
            get
            {
                // If the parse yields no DataSet, ds stays null and each later access repeats the
                // whole attempt.
                if (ds == null && !string.IsNullOrEmpty(JsonString))
                {
                    // With dynamic access a JObject returns null for a missing "DataSet" property,
                    // so this branch runs only when the body wraps its tables in that property.
                    if (Data is JObject && Data.DataSet != null)
                    {
                        try
                        {
                            var data = Data.DataSet as JObject;

                            ds = data.ToObject<DataSet>();
                        }
                        catch (Exception e)
                        {
                            // A conversion failure is only traced. ds stays null, so the
                            // whole-body fallback below can still run when Message is absent.
                            Trace.TraceError("Error in DataSet Deserialize " + e.Message);
                        }
                    }

                    // A reply whose Message is "Error" takes its ExceptionMessage from the body.
                    // Any non-null Message skips the fallback that reads the whole body, an array
                    // among them, as a DataSet.
                    if (Data is JObject && Data.Message != null)
                    {
                        if (Data.Message == "Error")
                        {
                            ExceptionMessage = Data.ExceptionMessage;
                        }
                    }
                    else if (ds == null)
                    {
                        try
                        {
                            ds = JsonConvert.DeserializeObject<DataSet>(JsonString);
                        }
                        catch (Exception e)
                        {
                            Trace.TraceError("Error in Deserialize for DataSet " + e.Message);
                        }
                    }

                    // Runs even when ds is null, because checkDataset checks for that itself.
                    checkDataset();
                }

                return ds;

            }
            // Assigning a set directly extracts its special tables. Values whose tables are absent
            // from the new set keep what they held before.
            set
            {
                
                ds = value;

                checkDataset();
               
            }
        }

        private void checkDataset()
        {
         
            if (ds != null && ds.Tables!=null)
            {

                try
                {
                    var messageTable = ds.Tables["__messages__"];

                    if (messageTable != null)
                    {
                        // Each row contributes the string in its first column. If one row fails
                        // the cast, the loop stops and the rows already added are kept.
                        Messages = new List<string>();

                        foreach (DataRow r in messageTable.Rows)
                        {
                            Messages.Add((string)r[0]);
                        }

                        if (!DoNotRemoveSpecialTablesFromDataset)
                            ds.Tables.Remove(messageTable);
                    }
                }
                catch (Exception)
                {
                }

               
                try
                {
                    var paginationTable = ds.Tables["__pagination__"];

                    if (paginationTable != null)
                    {
                        // Only the first row becomes Pagination.
                        var list = paginationTable.ToList<Pagination>();

                        if (list != null)
                        {
                            Pagination = list.FirstOrDefault();

                            if (!DoNotRemoveSpecialTablesFromDataset)
                                ds.Tables.Remove(paginationTable);
                        }
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    var changedRowsTable = ds.Tables["__changedRows__"];

                    if (changedRowsTable != null)
                    {
                        var list = changedRowsTable.ToList<ChangedRows>();

                        if (list != null)
                        {
                            // As with pagination, only the first row is kept.
                            ChangedRows = list.FirstOrDefault();
                        }

                        if (!DoNotRemoveSpecialTablesFromDataset)
                            ds.Tables.Remove(changedRowsTable);
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    var dbstatusTable = ds.Tables["__DBStatus__"];

                    if (dbstatusTable != null)
                    {
                        // Unlike the other tables, every row is kept here as a list.
                        DBStatus = dbstatusTable.ToList<DBStatus>();

                        if (!DoNotRemoveSpecialTablesFromDataset)
                            ds.Tables.Remove(dbstatusTable);
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    // This table is read but never removed. It supplies TrackingId only when it
                    // has exactly one row and a column that is also named "trackingid".
                    var trackingTable = ds.Tables["trackingid"];

                    if (trackingTable != null && trackingTable.Columns!=null && trackingTable.Rows!=null && trackingTable.Rows.Count == 1)
                    {
                        var column = trackingTable.Columns["trackingid"];
                        if (column != null)
                        {
                            TrackingId = trackingTable.Rows[0][column] + "" ??"";
                        }
                        
                    }
                }
                catch (Exception)
                {
                }
                    

                // Example: a body holding only __messages__ with "Error: timeout" loses that table
                // above, leaving zero tables. ExceptionMessage then becomes "Error: timeout". When
                // DoNotRemoveSpecialTablesFromDataset is true, the tables stay and this rule does
                // not apply.
                if (ds.Tables.Count == 0 && string.IsNullOrEmpty(ExceptionMessage) && Messages != null)
                {
                    ExceptionMessage = ErrorMessage;
                }

            }
        }

        /// <summary>
        /// Like the other extracted values, this is filled only as a side effect of building the
        /// DataSet. Reading it first triggers that build when ds is still null.
        /// </summary>
        public Pagination Pagination
        {
            get
            {

                if (ds == null && !string.IsNullOrEmpty(JsonString))
                {
                    var temp = DataSet; //recalculate these things
                }

                return pagination;
            }

            set
            {
                pagination = value;
            }
        }

        public ChangedRows ChangedRows
        {
            get
            {

                if (ds == null && !string.IsNullOrEmpty(JsonString))
                {
                    var temp = DataSet; //recalculate these things
                }

                return changedRows;
            }

            // Setting the value directly bypasses the DataSet, and the next rebuild from
            // JsonString can overwrite it.
            set
            {
                changedRows = value;
            }
        }

        public List<string> Messages
        {
            get
            {

                // Inside checkDataset ds is already non-null, so the getter's call to DataSet
                // there cannot recurse.
                if (ds == null && !string.IsNullOrEmpty(JsonString))
                {
                    var temp = DataSet; //recalculate these things
                }

                return messages;
            }

            set
            {
                messages = value;
            }
        }

        public List<DBStatus> DBStatus
        {
            get
            {

                // An empty or non-JSON body leaves JsonString empty, so this returns null without
                // any parse.
                if (ds == null && !string.IsNullOrEmpty(JsonString))
                {
                    var temp = DataSet; //recalculate these things
                }

                return dbstatus;
            }

            set
            {
                dbstatus = value;
            }
        }
    }
}
