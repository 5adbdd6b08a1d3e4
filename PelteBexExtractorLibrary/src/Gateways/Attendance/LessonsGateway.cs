/*
 * Gathers lesson attendance marks for a school one day at a time, calling
 * "xod.1.AttendanceForDate" with attendanceType "L" for each date in the range. Each mark becomes
 * a Lesson holding its Id, student, mark character and timetable instance. A mark missing any of
 * the last three is skipped. _ExtractLatest covers the 14 days before now through today, and both
 * _HasByDates and _HasLatest answer true.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using FrogExtractorLibrary.Data;
using FrogExtractorLibrary.Data.Attendance;
using FrogExtractorLibrary.Settings;
using Newtonsoft.Json.Linq;

namespace PelteBexExtractorLibrary.Gateways.Attendance
{
    public class LessonsGateway : FrogExtractorLibrary.Gateways.Attendance.LessonsGateway
    {
        private static LessonsGateway instance;

        private Controller controller;

        private LessonsGateway(Controller controller)
        {
            this.controller = controller;
        }

        public static LessonsGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new LessonsGateway(controller);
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

        protected override List<Lesson> _ExtractByDates(School school, DateTime from, DateTime to)
        {
            List<Lesson> lessons = new List<Lesson>();
            Lesson lesson = new Lesson();

            NameValueCollection parameters;

            // The same parameter collection is reused for every day; only the date key changes
            // between calls.
            parameters = new NameValueCollection();
            parameters["attendanceType"] = "L";
            parameters["excludeNoMarks"] = "";

            // The loop compares dates only, so the time parts of from and to never cut off the
            // last day. A from late in the evening and a to early the next morning make two calls,
            // one per date. If from's date is after to's date, no call is made and the list is
            // empty.
            for (DateTime d = from; d.Date <= to.Date; d = d.AddDays(1))
            {
                parameters["date"] = d.ToString("yyyy-MM-dd");
                var marksJson = Controller.Instance.ApiCallNew(school, "xod.1.AttendanceForDate", parameters, "AttendMarks");

                foreach (var markObj in marksJson.Children())
                {
                    lesson = new Lesson();

                    lesson.Id = (string)markObj["Id"];

                    // Each of the three checks below moves on to the next mark when its field is
                    // missing or JSON null. A Lesson is therefore added only once StudentId, Mark
                    // and InstanceId are all set.
                    if ((markObj["StudentId"] != null) &&
                       (markObj["StudentId"].Type != JTokenType.Null))
                        lesson.StudentId = (string)markObj["StudentId"];
                    else
                        continue;

                    if ((markObj["Mark"] != null) &&
                       (markObj["Mark"].Type != JTokenType.Null))
                        lesson.Mark = (Char)markObj["Mark"];
                    else
                        continue;

                    if ((markObj["InstanceId"] != null) &&
                       (markObj["InstanceId"].Type != JTokenType.Null))
                        lesson.TimetableInstanceId = (string)markObj["InstanceId"];
                    else
                        continue;

                    lessons.Add(lesson);
                }
            }

            return lessons;
        }

        protected override List<Lesson> _ExtractLatest(School school)
        {
            return _ExtractByDates(school, DateTime.Now.AddDays(-14), DateTime.Now);
        }
    }
}
