/*
 * Builds timetable periods from the TTPeriods array in the timetable structure, one Period per
 * entry, each with its name and day id. The period id comes from EventId, or from the entry's Id
 * when the MIS named in the structure's first meta entry is isams. InstanceGateway applies the
 * same rule to its PeriodId.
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
    public class PeriodsGateway : FrogExtractorLibrary.Gateways.Timetables.PeriodsGateway
    {
        Controller controller;
        private static PeriodsGateway instance;
        PeriodsGateway(Controller controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// The instance is made once, and controller arguments on later calls are ignored.
        /// </summary>
        public static PeriodsGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new PeriodsGateway(controller);
            }
            return instance;
        }
        protected override bool _Has()
        {
            return true;
        }

        protected override List<Period> _Extract(School school)
        {
            List<Period> periods = new List<Period>();
            Period period = new Period();
            JObject ttstructure = Controller.Instance.getTimetableStructure(school);
            JArray ttperiods = ((JArray)ttstructure["TTPeriods"]);
            string mis = ((JArray)ttstructure["meta"])[0]["MIS"].ToString().ToLower();
            foreach (JToken token in ttperiods.Children())
            {
                period = new Period();
                // Entries that share an EventId give Periods with the same Id. None are merged, so
                // the list can hold repeats.
                period.Id = (string)token["EventId"];
                if (mis == "isams")
                {
                    period.Id = (string)token["Id"];
                }
                period.Name = (string)token["EventDescription"];
                period.DayId = (string)token["DayId"];
                periods.Add(period);
            }
            return periods;
        }
    }
}
