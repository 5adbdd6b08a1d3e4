/*
 * Turns each entry of the TTPeriods array in the timetable structure into an Instance holding the
 * entry's Id, a period id, and optional start and end times. The period id follows the same rule
 * that PeriodsGateway uses for Period.Id, so each Instance points at a Period built from the same
 * entry or event.
 */
using FrogExtractorLibrary.Data.Timetables;
using FrogExtractorLibrary.Settings;
using PelteBexExtractorLibrary.Gateways.Users;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PelteBexExtractorLibrary.Gateways.Timetables
{
    public class InstanceGateway : FrogExtractorLibrary.Gateways.Timetables.InstanceGateway
    {
        Controller controller;
        private static InstanceGateway instance;
        InstanceGateway(Controller controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// The instance is made once, and controller arguments on later calls are ignored.
        /// </summary>
        public static InstanceGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new InstanceGateway(controller);
            }
            return instance;
        }
        protected override bool _Has()
        {
            return true;
        }

        protected override List<Instance> _Extract(School school)
        {
            List<Instance> nodes = new List<Instance>();
            Instance node = new Instance();
            JObject ttstructure = Controller.Instance.getTimetableStructure(school);
            JArray periods = ((JArray)ttstructure["TTPeriods"]);
            // MIS is read from the first meta entry and lowercased, so "iSAMS" and "ISAMS" both
            // compare equal to "isams".
            string mis = ((JArray)ttstructure["meta"])[0]["MIS"].ToString().ToLower();
            foreach (JToken token in periods.Children())
            {
                node = new Instance();
                node.Id = (string)token["Id"];
                node.PeriodId = (string)token["EventId"];
                // For isams the entry's own Id becomes the period id, as in PeriodsGateway;
                // otherwise EventId is used.
                if (mis == "isams")
                {
                    node.PeriodId = (string)token["Id"];
                }


                // A time is cast only when its key exists and is not JSON null; otherwise Start or
                // End is left unset.
                if (token["StartDateTime"] != null && token["StartDateTime"].Type != Newtonsoft.Json.Linq.JTokenType.Null)
                {
                    node.Start = (DateTime)token["StartDateTime"];
                }
                if (token["EndDateTime"] != null && token["EndDateTime"].Type != Newtonsoft.Json.Linq.JTokenType.Null)
                {
                    node.End = (DateTime)token["EndDateTime"];
                }
                nodes.Add(node);
            }
            return nodes;
        }
    }
}
