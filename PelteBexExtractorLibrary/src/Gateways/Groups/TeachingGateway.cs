/*
 * Builds teaching groups with their teachers and subject from one xod.1.Groups call, and can
 * rename them from the timetable. The StaffMembers array is first folded into a map of group id to
 * distinct staff ids. Each valid group is then keyed by its id and given those staff plus its
 * primary staff id. When UseTimetableClassNames is true, lesson class names from xod.1.Timetable
 * overwrite the names before the values are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json.Linq;

using FrogExtractorLibrary.Data.Groups;
using FrogExtractorLibrary.Settings;

namespace PelteBexExtractorLibrary.Gateways.Groups
{
    public class TeachingGateway : FrogExtractorLibrary.Gateways.Groups.TeachingGateway
    {
        // Singleton
        private static TeachingGateway instance;
        private Controller controller;
        private TeachingGateway(Controller controller) { this.controller = controller; }
        public static TeachingGateway Instance(Controller controller)
        {
            if (instance == null)
                instance = new TeachingGateway(controller);
            return instance;
        }

        protected override bool _Has()
        {
            return true;
        }

        protected override List<Teaching> _Extract(School school)
        {
            Dictionary<string, Teaching> teaching_dict = new Dictionary<string, Teaching>();
            Teaching teaching = new Teaching();

            // Get the teaching groups
            System.Collections.Specialized.NameValueCollection peltebex_params = new System.Collections.Specialized.NameValueCollection();
            peltebex_params.Add("Type", "TeachingGrp");
            peltebex_params.Add("options", "includeSubjects");
            // NameValueCollection keeps both values under the single options key rather than
            // replacing the first one.
            peltebex_params.Add("options", "includeStaffMembers");
            JObject peltebex_data = Controller.Instance.ApiCall(school, "xod.1.Groups", peltebex_params);
            JArray groups_json = (JArray)peltebex_data["Group"];
            // Unlike StaffMembers, the Group array is required, because the group loop below reads
            // it without a null check.
            JArray staffmembers_json = (JArray)peltebex_data["StaffMembers"];

            // Create a collection of group members
            Dictionary<string, List<string>> staffmembers = new Dictionary<string, List<string>>();
            string groupId = string.Empty;
            string staffId = string.Empty;
            // StaffMembers may be absent, in which case no teachers come from it. Every entry that
            // is present needs a GroupId, because a null dictionary key throws.
            if (staffmembers_json != null)
            {
                foreach (JToken obj in staffmembers_json.Children())
                {
                    groupId = (string)obj["GroupId"];
                    staffId = (string)obj["StaffId"];
                    if (!staffmembers.ContainsKey(groupId))
                        staffmembers.Add(groupId, new List<string>());
                    // Duplicates are ignored. For example, entries (G1,S1), (G1,S1) and (G1,S2)
                    // give G1 the list S1, S2.
                    if (!staffmembers[groupId].Contains(staffId))
                        staffmembers[groupId].Add(staffId);
                }
            }

            // With the above, iterate over the JSON array and populate list of teaching groups
            foreach (JToken obj in groups_json.Children())
            {
                teaching = new Teaching();
                teaching.Id = (string)obj["Id"];                
                if (obj["Id"].Type != JTokenType.Null && obj["Name"].Type != JTokenType.Null)
                {
                    teaching.Name = (string)obj["Name"];
                    teaching.Code = (string)obj["Code"];
                    teaching.SubjectId = (string)obj["SubjectLocalId"];

                    // Add any teachers from the group members
                    if (staffmembers.ContainsKey(teaching.Id))
                        teaching.TeacherIds.AddRange(staffmembers[teaching.Id]);

                    // The primary staff id is appended only if it is not already listed. With
                    // staff S1 and S2 and primary S2 the list stays S1, S2, while primary S3 gives
                    // S1, S2, S3.
                    if (obj["PrimaryStaffId"].Type != JTokenType.Null && !teaching.TeacherIds.Contains((string)obj["PrimaryStaffId"]))
                        teaching.TeacherIds.Add((string)obj["PrimaryStaffId"]);

                    // Add throws on a repeated group Id, so duplicate groups in the response abort
                    // the whole extraction.
                    teaching_dict.Add(teaching.Id, teaching);
                }
            }

            // Option - use timetable class names rather than group names
            if (bool.Parse(school.CustomSettings["UseTimetableClassNames"]))
            {

                // The timetable is fetched only when the setting parses as true. bool.Parse
                // accepts "true" or "false" in any letter case and throws on any other text.
                System.Collections.Specialized.NameValueCollection time_requestParams = new System.Collections.Specialized.NameValueCollection();
                time_requestParams.Add("options", "includeLessons");
                time_requestParams.Add("includeLessons", "1");
                JObject time_results = Controller.Instance.ApiCall(school, "xod.1.Timetable", time_requestParams);
                JArray timetable_json = (JArray)time_results["Lessons"];

                if (timetable_json != null)
                {

                    foreach (JToken obj in timetable_json.Children())
                    {
                        groupId = (string)obj["ClassId"];
                        // Lessons whose ClassId matches no kept group are ignored, and when
                        // several lessons share a class, the last one's ClassName wins.
                        if (teaching_dict.ContainsKey(groupId))
                        {
                            teaching_dict[groupId].Name = (string)obj["ClassName"];
                        }

                    }
                }

            }


            return teaching_dict.Values.ToList<Teaching>();
        }
    }
}
