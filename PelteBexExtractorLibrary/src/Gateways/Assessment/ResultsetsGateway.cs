/*
 * Reads the school's result sets from the "ResultSets" collection of the "xod.1.AssessmentTables"
 * call. Only records with a non-null Name are kept, each as a new Resultset holding its Id and
 * Name. Instance returns one shared gateway, and _Has answers true alongside the _Extract
 * override.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using FrogExtractorLibrary.Data.Assessment;
using FrogExtractorLibrary.Settings;
using Newtonsoft.Json.Linq;

namespace PelteBexExtractorLibrary.Gateways.Assessment
{
    public class ResultsetsGateway : FrogExtractorLibrary.Gateways.Assessment.ResultsetsGateway
    {
        private static ResultsetsGateway instance;

        private Controller controller;

        private ResultsetsGateway(Controller controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// The first call's controller is stored; later calls get the same instance back.
        /// </summary>
        public static ResultsetsGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new ResultsetsGateway(controller);
            }
            return instance;
        }

        protected override bool _Has()
        {
            return true;
        }

        /// <summary>
        /// No Resultset is shared between list entries, because each record gets a new one. A
        /// response with no children yields an empty list.
        /// </summary>
        protected override List<Resultset> _Extract(School school)
        {
            List<Resultset> resultSets = new List<Resultset>();
            Resultset resultSet = new Resultset();

            NameValueCollection parameters;

            parameters = new NameValueCollection();
            var resultsJson = Controller.Instance.ApiCallNew(school, "xod.1.AssessmentTables", parameters, "ResultSets");

            foreach (var resultSetObj in resultsJson.Children())
            {
                resultSet = new Resultset();

                resultSet.Id = (string)resultSetObj["Id"];
                // A record whose Name is missing or JSON null is left out, even though its Id was
                // already read.
                if ((resultSetObj["Name"] != null) &&
                   (resultSetObj["Name"].Type != JTokenType.Null))
                {
                    resultSet.Name = (string)resultSetObj["Name"];
                    resultSets.Add(resultSet);
                }
            }

            return resultSets;
        }
    }
}
