using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using FrogExtractorLibrary.Data.Behaviours;
using FrogExtractorLibrary.Settings;
using Newtonsoft.Json.Linq;

namespace PelteBexExtractorLibrary.Gateways.Behaviour
{
    /// <summary>
    /// Gateway for achievements. It uses the same conduct endpoint and joins as the behaviour
    /// gateway, with the achievement category.
    /// </summary>
    public class PositiveGateway : FrogExtractorLibrary.Gateways.Behaviour.PositiveGateway
    {
        private static PositiveGateway instance;

        private Controller controller;

        private PositiveGateway(Controller controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// Only the first call creates the instance. The controller passed on later calls is
        /// ignored.
        /// </summary>
        public static PositiveGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new PositiveGateway(controller);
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
        /// The dates are sent as yyyy-MM-dd, so any time of day is dropped.
        /// </summary>
        protected override List<Positive> _ExtractByDates(School school, DateTime from, DateTime to)
        {
            List<Positive> positives = new List<Positive>();
            Positive positive = new Positive();

            NameValueCollection parameters;

            parameters = new NameValueCollection();
            parameters["conductCategory"] = "Ach";
            parameters["DateFrom"] = from.ToString("yyyy-MM-dd");
            parameters["DateTo"] = to.ToString("yyyy-MM-dd");
            var jsonArray = Controller.Instance.ApiCall(school, "xod.1.ConductForDateRange", parameters);
            var studentConducts = (JArray)jsonArray["Conducts"];

            // The student rows are grouped by ConductId, with a list per key, so that several
            // students can share one achievement.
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

            // Each conduct gives exactly one Positive, even if it has no student or staff rows.
            foreach (var studentConduct in studentConducts.Children())
            {
                positive = new Positive();
                positive.Id = (string)studentConduct["Id"];

                if (studentConductsLookup.ContainsKey((string)studentConduct["Id"]))
                {
                    // Points is read from every student row, so the last row for the conduct wins.
                    foreach (var studentsConduct in studentConductsLookup[((string)studentConduct["Id"])])
                    {
                        positive.StudentIds.Add((string)studentsConduct["StudentId"]);
                        if ((studentsConduct["Points"] != null) &&
                        (studentsConduct["Points"].Type != JTokenType.Null))
                            positive.Points = (int)studentsConduct["Points"];
                    }
                }

                if ((studentConduct["Activity"] != null) &&
                    (studentConduct["Activity"].Type != JTokenType.Null))
                    positive.Activity = (string)studentConduct["Activity"];

                if ((studentConduct["ConductType"] != null) &&
                   (studentConduct["ConductType"].Type != JTokenType.Null))
                    positive.BehaviourTypes.Add((string)studentConduct["ConductType"]);

                if ((studentConduct["Description"] != null) &&
                   (studentConduct["Description"].Type != JTokenType.Null))
                    positive.Description = (string)studentConduct["Description"];

                if ((studentConduct["Date"] != null) &&
                  (studentConduct["Date"].Type != JTokenType.Null))
                    positive.Date = (DateTime?)studentConduct["Date"];

                if ((studentConduct["Subject"] != null) &&
                  (studentConduct["Subject"].Type != JTokenType.Null))
                    positive.SubjectId = (string)studentConduct["Subject"];

                if (staffConductsLookup.ContainsKey((string)studentConduct["Id"]))
                {
                    foreach (var staffConduct in staffConductsLookup[((string)studentConduct["Id"])])
                    {
                        positive.TeacherIds.Add((string)staffConduct["StaffId"]);
                    }
                }

                positives.Add(positive);
            }

            return positives;
        }
    }
}
