/*
 * Fetches registration marks for a school over a date range in one "xod.1.AttendanceForDateRange"
 * call and turns each into a Registration. A mark is kept only when it has a student, a mark
 * character, an AM or PM session and a date; otherwise it is skipped. _ExtractLatest covers the
 * last 14 days up to now. _HasByDates and _HasLatest answer true, while _HasSummary answers false
 * and has no matching extraction here.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using FrogExtractorLibrary.Data.Attendance;
using FrogExtractorLibrary.Settings;
using Newtonsoft.Json.Linq;

namespace PelteBexExtractorLibrary.Gateways.Attendance
{
    public class RegistrationsGateway : FrogExtractorLibrary.Gateways.Attendance.RegistrationsGateway
    {
        private static RegistrationsGateway instance;

        private Controller controller;

        private RegistrationsGateway(Controller controller)
        {
            this.controller = controller;
        }

        public static RegistrationsGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new RegistrationsGateway(controller);
            }
            return instance;
        }

        protected override bool _HasByDates()
        {
            return true;
        }

        protected override bool _HasLatest()
        {
            return true;
        }

        protected override bool _HasSummary()
        {
            return false;
        }

        protected override List<Registration> _ExtractByDates(School school, DateTime from, DateTime to)
        {
            List<Registration> registrations = new List<Registration>();
            Registration registration = new Registration();

            NameValueCollection parameters;

            parameters = new NameValueCollection();
            parameters["excludeNoMarks"] = "";
            // Both ends go out as yyyy-MM-dd strings, so only their dates count in the request.
            parameters["DateFrom"] = from.ToString("yyyy-MM-dd");
            parameters["DateTo"] = to.ToString("yyyy-MM-dd");
            var marksJson = Controller.Instance.ApiCallNew(school, "xod.1.AttendanceForDateRange", parameters, "Attendance");

            foreach (var markObj in marksJson.Children())
            {
                registration = new Registration();

                registration.Id = (string)markObj["Id"];

                // Each check below skips to the next mark when its field is missing or JSON null,
                // leaving the half-filled Registration unused.
                if ((markObj["StudentId"] != null) &&
                   (markObj["StudentId"].Type != JTokenType.Null))
                    registration.StudentId = (string)markObj["StudentId"];
                else
                    continue;

                if ((markObj["Mark"] != null) &&
                   (markObj["Mark"].Type != JTokenType.Null))
                    registration.Mark = (Char)markObj["Mark"];
                else
                    continue;

                if ((markObj["Session"] != null) &&
                   (markObj["Session"].Type != JTokenType.Null))
                    switch (((string)markObj["Session"]).ToUpper())
                    {
                        case "AM":
                            registration.AMPM = FrogExtractorLibrary.Data.Attendance.AMPM.AM;
                            break;
                        case "PM":
                            registration.AMPM = FrogExtractorLibrary.Data.Attendance.AMPM.PM;
                            break;
                        default:
                            continue;
                    }
                else
                    continue;

                // The record is added only in this branch, so a mark whose Date is missing or null
                // is dropped even after every other field was set. The Date is read as a nullable
                // DateTime.
                if ((markObj["Date"] != null) &&
                  (markObj["Date"].Type != JTokenType.Null))
                {
                    registration.Date = (DateTime?)markObj["Date"];
                    registrations.Add(registration);
                }      
                else
                    continue;              
            }

            return registrations;
        }

        /// <summary>
        /// Sends the calendar date 14 days before now as the start and today as the end.
        /// </summary>
        protected override List<Registration> _ExtractLatest(School school)
        {
            return _ExtractByDates(school, DateTime.Now.AddDays(-14), DateTime.Now);
        }
    }
}
