/*
 * Lists teaching group memberships as group id and student id pairs. _Extract requests teaching
 * groups with their student members from xod.1.Groups through Controller.Instance.ApiCallNew. Each
 * element of the StudentMembers array becomes one Teaching member record, in response order.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using FrogExtractorLibrary.Data.Groups;
using FrogExtractorLibrary.Data.Groups.Members;
using FrogExtractorLibrary.Data;
using FrogExtractorLibrary.Settings;

namespace PelteBexExtractorLibrary.Gateways.Groups.Members
{
    public class TeachingGateway : FrogExtractorLibrary.Gateways.Groups.Members.TeachingGateway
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

        protected override List<FrogExtractorLibrary.Data.Groups.Members.Teaching> _Extract(School school)
        {
            List<FrogExtractorLibrary.Data.Groups.Members.Teaching> members_list = new List<FrogExtractorLibrary.Data.Groups.Members.Teaching>();
            FrogExtractorLibrary.Data.Groups.Members.Teaching member = new FrogExtractorLibrary.Data.Groups.Members.Teaching();

            System.Collections.Specialized.NameValueCollection peltebex_params = new System.Collections.Specialized.NameValueCollection();
            // TeachingGrp is the only parameter that differs from the house and year membership
            // requests.
            peltebex_params.Add("Type", "TeachingGrp");
            peltebex_params.Add("includeStudentMembers", "1");
            // An empty StudentMembers array gives an empty list.
            JArray peltebex_data = Controller.Instance.ApiCallNew(school, "xod.1.Groups", peltebex_params, "StudentMembers");

            foreach (JToken obj in peltebex_data.Children())
            {
                // Ids are copied with no fallback or filtering, so missing values stay null, and a
                // pair that appears twice in the response produces two records.
                member = new FrogExtractorLibrary.Data.Groups.Members.Teaching();
                member.GroupId = (string)obj["GroupId"];
                member.UserId = (string)obj["StudentId"];

                members_list.Add(member);
            }

            return members_list;
        }
    } 
}
