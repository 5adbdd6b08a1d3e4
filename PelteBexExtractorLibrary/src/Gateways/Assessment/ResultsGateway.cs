/*
 * Collects assessment results for a school over a date range. It first lists groups through
 * "xod.1.Groups" with Type "RegGrp", then calls "xod.1.AssessmentResults" once per group for that
 * group's students within the range. _ExtractLatest reuses _ExtractByDates with a window ending
 * now, and both _HasByDates and _HasLatest answer true.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using FrogExtractorLibrary.Data.Assessment;
using FrogExtractorLibrary.Settings;
using Newtonsoft.Json.Linq;

namespace PelteBexExtractorLibrary.Gateways.Assessment
{
    public class ResultsGateway : FrogExtractorLibrary.Gateways.Assessment.ResultsGateway
    {
        private static ResultsGateway instance;

        private Controller controller;

        private ResultsGateway(Controller controller)
        {
            this.controller = controller;
        }

        public static ResultsGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new ResultsGateway(controller);
            }
            return instance;
        }

        protected override bool _HasByDates()
        {
            return true;
        }

        protected override bool _HasLatest()
        {
            return true;
        }

        protected override List<Result> _ExtractByDates(School school, DateTime from, DateTime to)
        {
            List<Result> results = new List<Result>();
            Result result = new Result();

            NameValueCollection parameters;
            NameValueCollection groupParameters;

            // One collection serves every group. Each pass overwrites the same three keys, so no
            // value from an earlier group carries into the next call.
            parameters = new NameValueCollection();
            groupParameters = new NameValueCollection();
            groupParameters.Add("Type", "RegGrp");
            groupParameters.Add("includeMembersIds", "");
            var groupsJson = Controller.Instance.ApiCallNew(school, "xod.1.Groups", groupParameters, "Group");
            foreach (var groupObj in groupsJson.Children())
            {
                parameters["Students"] = (string)groupObj["StudentIds"];
                // Dates go out as yyyy-MM-dd, so the time of day in from and to is dropped from
                // the request.
                parameters["ResultDateFrom"] = from.ToString("yyyy-MM-dd");
                parameters["ResultDateTo"] = to.ToString("yyyy-MM-dd");
                var resultsJson = Controller.Instance.ApiCallNew(school, "xod.1.AssessmentResults", parameters, "AsmResults");

                // One Result is added for each child record in the response, so the list length
                // equals the record count summed over all groups.
                foreach (var resultObj in resultsJson.Children())
                {
                    result = new Result();
                    results.Add(result);
                }
            }


            return results;
        }

        /// <summary>
        /// The range starts at the current local time minus 14 days and ends now. Both ends are cut
        /// to calendar dates when sent.
        /// </summary>
        protected override List<Result> _ExtractLatest(School school)
        {
            return _ExtractByDates(school, DateTime.Now.AddDays(-14), DateTime.Now);
        }
    }
}
