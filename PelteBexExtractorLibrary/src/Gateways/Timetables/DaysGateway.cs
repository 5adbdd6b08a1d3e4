/*
 * Builds the list of timetable days for a school from the TTDays array in the timetable structure
 * that the shared Controller fetches. Each entry becomes one Day, named from its EventDescription,
 * and _Has reports days as available.
 */
using FrogExtractorLibrary.Data.Timetables;
using FrogExtractorLibrary.Settings;
using PelteBexExtractorLibrary.Gateways.Users;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PelteBexExtractorLibrary.Gateways.Timetables
{
    public class DaysGateway : FrogExtractorLibrary.Gateways.Timetables.DaysGateway
    {
        Controller controller;
        private static DaysGateway instance;
        DaysGateway(Controller controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// The instance is made once, on the first call, and the controller given on any later call
        /// is ignored.
        /// </summary>
        public static DaysGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new DaysGateway(controller);
            }
            return instance;
        }
        protected override bool _Has()
        {
            return true;
        }

        protected override List<Day> _Extract(School school)
        {
            List<Day> days = new List<Day>();
            Day day = new Day();
            // Every TTDays entry is kept; there is no filtering on a missing Id or name.
            foreach (JToken token in ((JArray)Controller.Instance.getTimetableStructure(school)["TTDays"]).Children())
            {
                day = new Day();
                day.Id = (string)token["Id"];
                day.Name = (string)token["EventDescription"];
                days.Add(day);
            }
            return days;
        }
    }
}
