/*
 * Builds one History object for each element of the GradeSetHistory array in a school's gradeset
 * structure, keeping only the entry's Id and its GradeSetId. The grades gateway reads the same
 * structure source, and its records carry a GradeSetHistoryId.
 */
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using FrogExtractorLibrary.Data.Gradesets;
using FrogExtractorLibrary.Settings;


namespace PelteBexExtractorLibrary.Gateways.Gradesets
{
    public class HistoryGateway : FrogExtractorLibrary.Gateways.Gradesets.HistoryGateway
    {
        // Singleton
        private static HistoryGateway instance;
        private Controller controller;
        private HistoryGateway(Controller controller) { this.controller = controller; }
        public static HistoryGateway Instance(Controller controller)
        {
            if (instance == null)
                instance = new HistoryGateway(controller);
            return instance;
        }

        protected override bool _Has() { return true; }

        protected override List<History> _Extract(School school)
        {
            List<History> history_list = new List<History>();
            History history = new History();
            JArray peltebex_data;

            // A structure without a GradeSetHistory array makes this cast null and the loop throw,
            // while an empty array yields an empty list.
            peltebex_data = (JArray)Controller.Instance.getGradesetStructure(school)["GradeSetHistory"];

            foreach (JToken obj in peltebex_data.Children())
            {
                history = new History();
                history.Id = (string)obj["Id"];
                history.GradesetId = (string)obj["GradeSetId"];

                history_list.Add(history);
            }

            return history_list;
        }
    }
}
