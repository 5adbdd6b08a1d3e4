/*
 * Builds one Grade for each element of the Grades array in a school's gradeset structure, which is
 * read through Controller.Instance. Fields are copied straight across, and only the numeric value
 * is guarded, so an unusable value becomes 0.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using FrogExtractorLibrary.Data.Gradesets;
using FrogExtractorLibrary.Settings;

namespace PelteBexExtractorLibrary.Gateways.Gradesets
{
    public class GradesGateway : FrogExtractorLibrary.Gateways.Gradesets.GradesGateway
    {
        // Singleton
        private static GradesGateway instance;
        private Controller controller;
        private GradesGateway(Controller controller) { this.controller = controller; }
        public static GradesGateway Instance(Controller controller)
        {
            if (instance == null)
                instance = new GradesGateway(controller);
			return instance;
        }

        protected override bool _Has() { return true; }

        protected override List<Grade> _Extract(School school)
        {
            List<Grade> grades_list = new List<Grade>();
            Grade grade = new Grade();
            JArray peltebex_data;

            // The structure must contain a Grades array, because a missing key makes this cast
            // null and the loop below throws.
            peltebex_data = (JArray)Controller.Instance.getGradesetStructure(school)["Grades"];

            foreach (JToken obj in peltebex_data.Children())
            {
                grade = new Grade();
                grade.Id = (string)obj["Id"];
                grade.GradesetHistoryId = (string)obj["GradeSetHistoryId"];
                grade.Description = (string)obj["Description"];

                // A missing NumericValue gives 0 directly. A JSON null or non-numeric text such as
                // "A" makes the double cast throw, and the catch then gives 0. Numeric text such
                // as "7.5" converts to 7.5.
                try
                {
                    if (obj["NumericValue"] == null)
                    {
                        grade.Value = 0;
                    }
                    else
                    {
                        grade.Value = (double)obj["NumericValue"];
                    }
                }
                catch (Exception)
                {
                    grade.Value = 0;
                }
                grade.Label = (string)obj["Value"];
                // This cast is unguarded, unlike NumericValue, so a missing or null DisplayOrder
                // throws out of _Extract and no grades are returned.
                grade.Order = (int)obj["DisplayOrder"];

                grades_list.Add(grade);
            }

            return grades_list;
        }
    } // End class
} // End namespace
