/*
 * Builds positive behaviour records from one "xod.1.ConductForDateRange" call with conductCategory
 * "Ach". The student and staff rows in the response are grouped by their ConductId. Each item in
 * Conducts then becomes one Positive that collects its linked student ids and points, its teacher
 * ids, and its own activity, type, description, date and subject. No outcome, location, status or
 * time is read here. Only date-range extraction is offered: _HasByDates answers true and
 * _HasLatest false.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using FrogExtractorLibrary.Data.Behaviours;
using FrogExtractorLibrary.Settings;
using Newtonsoft.Json.Linq;

namespace PelteBexExtractorLibrary.Gateways.Behaviour
{
    public class PositiveGateway : FrogExtractorLibrary.Gateways.Behaviour.PositiveGateway
    {
        private static PositiveGateway instance;

        private Controller controller;

        private PositiveGateway(Controller controller)
        {
            this.controller = controller;
        }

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

        protected override List<Positive> _ExtractByDates(School school, DateTime from, DateTime to)
        {
            List<Positive> positives = new List<Positive>();
            Positive positive = new Positive();

            NameValueCollection parameters;

            parameters = new NameValueCollection();
            parameters["conductCategory"] = "Ach";
            parameters["DateFrom"] = from.ToString("yyyy-MM-dd");
            parameters["DateTo"] = to.ToString("yyyy-MM-dd");
            var result = Controller.Instance.ApiCall(school, "xod.1.ConductForDateRange", parameters);
            var conducts = (JArray)result["Conducts"];

            // Each linking array becomes a dictionary from ConductId to its rows in response
            // order, so building a Positive needs only a lookup. The first row for an id creates
            // that id's list.
            var studentConducts = (JArray)result["StudentConducts"];
            var studentConductsLookup = new Dictionary<string, List<JToken>>();
            foreach (var studentConduct in studentConducts.Children())
            {
                if (!studentConductsLookup.ContainsKey((string)studentConduct["ConductId"]))
                {
                    studentConductsLookup.Add((string)studentConduct["ConductId"], new List<JToken>());
                }
                studentConductsLookup[((string)studentConduct["ConductId"])].Add(studentConduct);
            }

            var staffConducts = (JArray)result["StaffConducts"];
            var staffConductsLookup = new Dictionary<string, List<JToken>>();
            foreach (var staffConduct in staffConducts.Children())
            {
                if (!staffConductsLookup.ContainsKey((string)staffConduct["ConductId"]))
                {
                    staffConductsLookup.Add((string)staffConduct["ConductId"], new List<JToken>());
                }
                staffConductsLookup[((string)staffConduct["ConductId"])].Add(staffConduct);
            }

            foreach (var conduct in conducts.Children())
            {
                positive = new Positive();
                positive.Id = (string)conduct["Id"];

                // With no linked student rows the conduct still becomes a Positive, just with no
                // student ids added here.
                if (studentConductsLookup.ContainsKey((string)conduct["Id"]))
                {
                    // Each student row adds its id, but Points holds a single value, so across
                    // several students the last non-null points wins. For example, rows with 5,
                    // null and then 2 leave Points at 2.
                    foreach (var studentsConduct in studentConductsLookup[((string)conduct["Id"])])
                    {
                        positive.StudentIds.Add((string)studentsConduct["StudentId"]);
                        if ((studentsConduct["Points"] != null) &&
                        (studentsConduct["Points"].Type != JTokenType.Null))
                            positive.Points = (int)studentsConduct["Points"];
                    }
                }

                if ((conduct["Activity"] != null) &&
                    (conduct["Activity"].Type != JTokenType.Null))
                    positive.Activity = (string)conduct["Activity"];

                // Only the conduct's own ConductType is added, so each Positive gets at most one
                // behaviour type.
                if ((conduct["ConductType"] != null) &&
                   (conduct["ConductType"].Type != JTokenType.Null))
                    positive.BehaviourTypes.Add((string)conduct["ConductType"]);

                if ((conduct["Description"] != null) &&
                   (conduct["Description"].Type != JTokenType.Null))
                    positive.Description = (string)conduct["Description"];

                // Date is read as a nullable DateTime and left unset when missing or JSON null.
                if ((conduct["Date"] != null) &&
                  (conduct["Date"].Type != JTokenType.Null))
                    positive.Date = (DateTime?)conduct["Date"];

                if ((conduct["Subject"] != null) &&
                  (conduct["Subject"].Type != JTokenType.Null))
                    positive.SubjectId = (string)conduct["Subject"];

                // One teacher id is added per linked StaffConducts row, in response order.
                if (staffConductsLookup.ContainsKey((string)conduct["Id"]))
                {
                    foreach (var staffConduct in staffConductsLookup[((string)conduct["Id"])])
                    {
                        positive.TeacherIds.Add((string)staffConduct["StaffId"]);
                    }
                }

                // Each conduct is added regardless of which optional fields were present.
                positives.Add(positive);
            }

            return positives;
        }
    }
}
