/*
 * Builds negative behaviour records for a school from one "xod.1.ConductForDateRange" call with
 * conductCategory "Beh". The response carries three arrays: Conducts, plus StudentConducts and
 * StaffConducts rows that point back to a conduct through ConductId. Both linking arrays are first
 * grouped into dictionaries keyed by ConductId. Each conduct then becomes one Negative, taking its
 * students, points, outcome and teachers from those groups and its other fields from the conduct
 * itself. Only _HasByDates answers true; _HasLatest answers false and has no matching extraction
 * here.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using FrogExtractorLibrary.Data.Behaviours;
using FrogExtractorLibrary.Settings;
using Newtonsoft.Json.Linq;

namespace PelteBexExtractorLibrary.Gateways.Behaviour
{
    public class NegativeGateway : FrogExtractorLibrary.Gateways.Behaviour.NegativeGateway
    {
        private static NegativeGateway instance;

        private Controller controller;

        private NegativeGateway(Controller controller)
        {
            this.controller = controller;
        }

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

        protected override List<Negative> _ExtractByDates(School school, DateTime from, DateTime to)
        {
            List<Negative> negatives = new List<Negative>();
            Negative negative = new Negative();

            NameValueCollection parameters;

            parameters = new NameValueCollection();
            parameters["conductCategory"] = "Beh";
            parameters["DateFrom"] = from.ToString("yyyy-MM-dd");
            parameters["DateTo"] = to.ToString("yyyy-MM-dd");
            var result = Controller.Instance.ApiCall(school, "xod.1.ConductForDateRange", parameters);
            var conducts = (JArray)result["Conducts"];

            // Grouping by ConductId first lets each conduct find its linked rows with one lookup
            // instead of scanning the whole array again. Rows sharing a ConductId keep their
            // response order within the list.
            var studentConducts = (JArray)result["StudentConducts"];
            var studentConductsLookup = new Dictionary<string, List<JToken>>();
            // A ConductId seen for the first time gets an empty list before its row is appended.
            // For example, rows for conducts A, B, A give A two rows and B one.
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
                negative = new Negative();
                negative.Id = (string)conduct["Id"];

                // A conduct with no linked student rows still becomes a Negative, just with no
                // student ids or points added here.
                if (studentConductsLookup.ContainsKey((string)conduct["Id"]))
                {
                    // Every linked student's id is added, but Points and Outcome are single
                    // fields. With several students, each non-null value overwrites the previous
                    // one and the last student's value wins; for example, rows with 2 and then 3
                    // points leave Points at 3.
                    foreach (var studentsConduct in studentConductsLookup[((string)conduct["Id"])])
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

                if ((conduct["Activity"] != null) &&
                    (conduct["Activity"].Type != JTokenType.Null))
                    negative.Activity = (string)conduct["Activity"];

                // ConductType goes in as one entry, so each Negative gets at most one behaviour
                // type from this step.
                if ((conduct["ConductType"] != null) &&
                   (conduct["ConductType"].Type != JTokenType.Null))
                    negative.BehaviourTypes.Add((string)conduct["ConductType"]);

                if ((conduct["Description"] != null) &&
                   (conduct["Description"].Type != JTokenType.Null))
                    negative.Description = (string)conduct["Description"];

                if ((conduct["Date"] != null) &&
                  (conduct["Date"].Type != JTokenType.Null))
                    negative.Date = (DateTime?)conduct["Date"];

                if ((conduct["Location"] != null) &&
                  (conduct["Location"].Type != JTokenType.Null))
                    negative.Location = (string)conduct["Location"];

                // A non-null Outcome on the conduct itself is applied after the student rows, so
                // it replaces any outcome taken from them.
                if ((conduct["Outcome"] != null) &&
                  (conduct["Outcome"].Type != JTokenType.Null))
                    negative.Outcome = (string)conduct["Outcome"];

                if ((conduct["Status"] != null) &&
                  (conduct["Status"].Type != JTokenType.Null))
                    negative.Status = (string)conduct["Status"];

                if ((conduct["Subject"] != null) &&
                  (conduct["Subject"].Type != JTokenType.Null))
                    negative.SubjectId = (string)conduct["Subject"];

                // Teacher ids come from the StaffConducts rows linked to this conduct, one per
                // row, in response order.
                if (staffConductsLookup.ContainsKey((string)conduct["Id"]))
                {
                    foreach (var staffConduct in staffConductsLookup[((string)conduct["Id"])])
                    {
                        negative.TeacherIds.Add((string)staffConduct["StaffId"]);
                    }
                }

                if ((conduct["Time"] != null) &&
                (conduct["Time"].Type != JTokenType.Null))
                    negative.Time = (string)conduct["Time"];

                // Every conduct is added whatever fields it lacks; only the optional fields depend
                // on being present and non-null.
                negatives.Add(negative);
            }

            return negatives;
        }
    }
}
