/*
 * Turns the "GradeSets" array of a school's gradeset structure into Gradeset records, one per
 * array element, and hands out the grades and history gateways for the same controller. A single
 * cached instance is shared, so the controller given to the first Instance call is the one passed
 * to those gateways.
 */
using System.Collections.Generic;
using FrogExtractorLibrary.Data;
using FrogExtractorLibrary.Gateways.Gradesets;
using FrogExtractorLibrary.Settings;
using Newtonsoft.Json.Linq;

namespace PelteBexExtractorLibrary.Gateways
{
    public class GradesetsGateway : FrogExtractorLibrary.Gateways.GradesetsGateway
    {
        private static GradesetsGateway instance;
        private Controller controller;

        private GradesetsGateway(Controller controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// Creates the shared instance on the first call only; later calls return it unchanged and
        /// ignore their controller argument.
        /// </summary>
        public static GradesetsGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new GradesetsGateway(controller);
            }

            return instance;
        }

        public override GradesGateway Grades()
        {
            return PelteBexExtractorLibrary.Gateways.Gradesets.GradesGateway.Instance(controller);
        }

        public override HistoryGateway History()
        {
            return PelteBexExtractorLibrary.Gateways.Gradesets.HistoryGateway.Instance(controller);
        }

        protected override bool _Has()
        {
            return true;
        }

        protected override List<Gradeset> _Extract(School school)
        {
            List<Gradeset> gradesets = new List<Gradeset>();
            Gradeset gradeset = new Gradeset();

            // The structure is fetched once per call, and each element of its GradeSets array
            // becomes one Gradeset in array order, so an empty array gives an empty list.
            dynamic gradesetStructure = Controller.Instance.getGradesetStructure(school);
            JArray gradesetsJson = (JArray)gradesetStructure["GradeSets"];

            foreach (JToken g in gradesetsJson.Children())
            {
                gradeset = new Gradeset();
                // Casting a missing key to string yields null, so an element without Id, Name or
                // Notes still produces a Gradeset with that property null. Notes feeds
                // Description.
                gradeset.Id = (string)g["Id"];
                gradeset.Name = (string)g["Name"];
                gradeset.Description = (string)g["Notes"];
                gradesets.Add(gradeset);

            }


            return gradesets;
        }
    }
}
