/*
 * Extracts timetabled lessons for a school with one xod.1.Timetable call that asks for lessons
 * together with their staff and room links. The staff and room link arrays are first folded into
 * maps keyed by lesson id. Each lesson row is then built into a Lesson, and its room and teacher
 * are looked up in those maps by the lesson's Id. When the response has no LessonRooms array at
 * all, the room comes from the lesson's own RoomCodes instead.
 */
using FrogExtractorLibrary.Data.Timetables;
using FrogExtractorLibrary.Settings;
using PelteBexExtractorLibrary.Gateways.Users;
using System.Collections.Generic;
using System.Collections.Specialized;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PelteBexExtractorLibrary.Gateways.Timetables
{
    public class LessonsGateway : FrogExtractorLibrary.Gateways.Timetables.LessonsGateway
    {
        Controller controller;
        private static LessonsGateway instance;
        LessonsGateway(Controller controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// The first call fixes the controller, and later arguments are ignored.
        /// </summary>
        public static LessonsGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new LessonsGateway(controller);
            }
            return instance;
        }
        protected override bool _Has()
        {
            return true;
        }

        protected override List<Lesson> _Extract(School school)
        {
            List<Lesson> lessons = new List<Lesson>();
            Lesson lesson = new Lesson();
            NameValueCollection nvc_params = new NameValueCollection();
            // The options are sent both as one comma-separated list and as separate flags, each
            // set to 1.
            nvc_params.Add("options", "includeLessons,includeLessonStaff,includeLessonRooms");
            nvc_params.Add("includeLessons","1");
            nvc_params.Add("includeLessonStaff","1");
            nvc_params.Add("includeLessonRooms","1");
            JObject result = Controller.Instance.ApiCall(school, "xod.1.Timetable", nvc_params);
            JArray lesson_array = (JArray)result["Lessons"];
            JArray staff_links = (JArray)result["LessonStaff"];
            JArray room_links = (JArray)result["LessonRooms"];

            Dictionary<string, string> lesson_rooms = new Dictionary<string, string>();
            if (room_links != null)
            {
                foreach (JToken token in room_links.Children())
                {
                    // Room links are keyed by their LessonId, as the staff links are. RoomId is
                    // used when present, and Code otherwise.
                    if (!lesson_rooms.ContainsKey((string)token["LessonId"]))
                    {
                        // Only a missing RoomId key makes the link use Code. For example, links
                        // {LessonId L1, RoomId R5} then {LessonId L1, RoomId R6} give L1 the room
                        // R5, because the second link is skipped.
                        if (token["RoomId"] == null)
                        {
                            lesson_rooms.Add((string)token["LessonId"], (string)token["Code"]);
                        }
                        else
                        {
                            lesson_rooms.Add((string)token["LessonId"], (string)token["RoomId"]);
                        }
                    }
                }
            }

            Dictionary<string, string> lesson_staff = new Dictionary<string, string>();
            if (staff_links != null)
            {
                foreach (JToken token in staff_links.Children())
                {
                    // Only the first StaffId for each lesson is kept, so each Lesson gets at most
                    // one teacher id even when a lesson has several staff links.
                    if (!lesson_staff.ContainsKey((string)token["LessonId"]))
                    {
                        lesson_staff.Add((string)token["LessonId"], (string)token["StaffId"]);
                    }
                }
            }

            // If there is no Lessons array, an empty list is returned, whatever links were read.
            if (lesson_array != null)
            {
                foreach (JToken token in lesson_array.Children())
                {
                    lesson = new Lesson();

                    lesson.Id = (string)token["Id"];
                    lesson.PeriodId = (string)token["PeriodId"];
                    lesson.GroupId = (string)token["ClassId"];

                    // RoomCodes is used only when the whole LessonRooms array is absent. If the
                    // array exists but has no link for this lesson, RoomId stays unset and
                    // RoomCodes is not consulted.
                    if (room_links == null && token["RoomCodes"] != null)
                    {
                        lesson.RoomId = (string)token["RoomCodes"];
                    }
                    else if (lesson_rooms.ContainsKey((string)token["Id"]))
                    {
                        lesson.RoomId = lesson_rooms[(string)token["Id"]];
                    }
                    if (lesson_staff.ContainsKey((string)token["Id"]))
                    {
                        lesson.TeacherIds.Add(lesson_staff[(string)token["Id"]]);
                    }

                    lessons.Add(lesson);
                }
            }
            return lessons;
        }
    }
}
