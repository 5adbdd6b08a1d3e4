using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using FrogExtractorLibrary.Data.Behaviours;
using FrogExtractorLibrary.Settings;
using Newtonsoft.Json.Linq;

namespace PelteBexExtractorLibrary.Gateways.Behaviour
{
    /// <summary>
    /// Gateway for behaviour incidents. It joins each conduct to its student and staff rows.
    /// </summary>
    public class NegativeGateway : FrogExtractorLibrary.Gateways.Behaviour.NegativeGateway
    {
        private static NegativeGateway instance;

        private Controller controller;

        private NegativeGateway(Controller controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// Only the first call creates the instance. The controller passed on later calls is
        /// ignored.
        /// </summary>
        public static NegativeGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new NegativeGateway(controller);
            }
            return instance;
        }

        protected override bool _HasByDates()
        {
            return true;
        }

        protected override bool _HasLatest()
        {
            return false;
        }

        /// <summary>
        /// The behaviour category is requested for the whole range in one call. The dates are sent
        /// as yyyy-MM-dd, so any time of day is dropped.
        /// </summary>
        protected override List<Negative> _ExtractByDates(School school, DateTime from, DateTime to)
        {
            List<Negative> negatives = new List<Negative>();
            Negative negative = new Negative();

            NameValueCollection parameters;

            parameters = new NameValueCollection();
            parameters["conductCategory"] = "Beh";
            parameters["DateFrom"] = from.ToString("yyyy-MM-dd");
            parameters["DateTo"] = to.ToString("yyyy-MM-dd");
            var jsonArray = Controller.Instance.ApiCall(school, "xod.1.ConductForDateRange", parameters);
            var studentConducts = (JArray)jsonArray["Conducts"];

            // The student rows are grouped by ConductId before the conducts are walked, so each
            // conduct finds its rows in one lookup instead of scanning the array. Several rows can
            // share one ConductId, which is why each key holds a list.
            var theseStudentConducts = (JArray)jsonArray["StudentConducts"];
            var studentConductsLookup = new Dictionary<string, List<JToken>>();
            foreach (var studentConduct in theseStudentConducts.Children())
            {
                if (!studentConductsLookup.ContainsKey((string)studentConduct["ConductId"]))
                {
                    studentConductsLookup.Add((string)studentConduct["ConductId"], new List<JToken>());
                }
                studentConductsLookup[((string)studentConduct["ConductId"])].Add(studentConduct);
            }

            // The staff rows are grouped the same way to fill TeacherIds.
            var theseStaffConducts = (JArray)jsonArray["StaffConducts"];
            var staffConductsLookup = new Dictionary<string, List<JToken>>();
            foreach (var staffConduct in theseStaffConducts.Children())
            {
                if (!staffConductsLookup.ContainsKey((string)staffConduct["ConductId"]))
                {
                    staffConductsLookup.Add((string)staffConduct["ConductId"], new List<JToken>());
                }
                staffConductsLookup[((string)staffConduct["ConductId"])].Add(staffConduct);
            }

            // Each conduct gives exactly one Negative. A conduct with no student or staff rows
            // still gets one, with empty StudentIds or TeacherIds.
            foreach (var studentConduct in studentConducts.Children())
            {
                negative = new Negative();
                negative.Id = (string)studentConduct["Id"];

                if (studentConductsLookup.ContainsKey((string)studentConduct["Id"]))
                {
                    // Points and Outcome are single values but are read from every student row, so
                    // the last row for the conduct wins.
                    foreach (var studentsConduct in studentConductsLookup[((string)studentConduct["Id"])])
                    {
                        negative.StudentIds.Add((string)studentsConduct["StudentId"]);
                        if ((studentsConduct["Points"] != null) &&
                        (studentsConduct["Points"].Type != JTokenType.Null))
                            negative.Points = (int)studentsConduct["Points"];

                        if ((studentsConduct["Outcome"] != null) &&
                            (studentsConduct["Outcome"].Type != JTokenType.Null))
                            negative.Outcome = (string)studentsConduct["Outcome"];
                    }
                }

                if ((studentConduct["Activity"] != null) &&
                    (studentConduct["Activity"].Type != JTokenType.Null))
                    negative.Activity = (string)studentConduct["Activity"];

                if ((studentConduct["ConductType"] != null) &&
                   (studentConduct["ConductType"].Type != JTokenType.Null))
                    negative.BehaviourTypes.Add((string)studentConduct["ConductType"]);

                if ((studentConduct["Description"] != null) &&
                   (studentConduct["Description"].Type != JTokenType.Null))
                    negative.Description = (string)studentConduct["Description"];

                if ((studentConduct["Date"] != null) &&
                  (studentConduct["Date"].Type != JTokenType.Null))
                    negative.Date = (DateTime?)studentConduct["Date"];

                if ((studentConduct["Location"] != null) &&
                  (studentConduct["Location"].Type != JTokenType.Null))
                    negative.Location = (string)studentConduct["Location"];

                // This runs after the student rows, so an Outcome on the conduct itself replaces
                // any Outcome taken from a student row.
                if ((studentConduct["Outcome"] != null) &&
                  (studentConduct["Outcome"].Type != JTokenType.Null))
                    negative.Outcome = (string)studentConduct["Outcome"];

                if ((studentConduct["Status"] != null) &&
                  (studentConduct["Status"].Type != JTokenType.Null))
                    negative.Status = (string)studentConduct["Status"];

                if ((studentConduct["Subject"] != null) &&
                  (studentConduct["Subject"].Type != JTokenType.Null))
                    negative.SubjectId = (string)studentConduct["Subject"];

                if (staffConductsLookup.ContainsKey((string)studentConduct["Id"]))
                {
                    foreach (var staffConduct in staffConductsLookup[((string)studentConduct["Id"])])
                    {
                        negative.TeacherIds.Add((string)staffConduct["StaffId"]);
                    }
                }

                if ((studentConduct["Time"] != null) &&
                (studentConduct["Time"].Type != JTokenType.Null))
                    negative.Time = (string)studentConduct["Time"];

                negatives.Add(negative);
            }

            return negatives;
        }
    }
}
