/*
 * Lists house group memberships as pairs of group id and student id. _Extract asks the
 * xod.1.Groups call, through Controller.Instance.ApiCallNew, for house groups with their student
 * members. It then maps each element of the returned StudentMembers array to one House record.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using FrogExtractorLibrary.Data.Groups.Members;
using FrogExtractorLibrary.Settings;
using FrogExtractorLibrary.Data.Groups;

namespace PelteBexExtractorLibrary.Gateways.Groups.Members
{
    public class HouseGateway : FrogExtractorLibrary.Gateways.Groups.Members.HouseGateway
    {
        // Singleton
        private static HouseGateway instance;
        private Controller controller;
        private HouseGateway(Controller controller) { this.controller = controller; }
        public static HouseGateway Instance(Controller controller)
        {
            if (instance == null)
                instance = new HouseGateway(controller);
            return instance;
        }

        protected override bool _Has()
        {
            return true;
        }

        protected override List<FrogExtractorLibrary.Data.Groups.Members.House> _Extract(School school)
        {
            List<FrogExtractorLibrary.Data.Groups.Members.House> members_list = new List<FrogExtractorLibrary.Data.Groups.Members.House>();
            FrogExtractorLibrary.Data.Groups.Members.House member = new FrogExtractorLibrary.Data.Groups.Members.House();

            System.Collections.Specialized.NameValueCollection peltebex_params = new System.Collections.Specialized.NameValueCollection();
            // Type selects house groups, and includeStudentMembers set to 1 asks for memberships,
            // which ApiCallNew is told to read from the StudentMembers array.
            peltebex_params.Add("Type", "HouseGrp");
            peltebex_params.Add("includeStudentMembers", "1");
            JArray peltebex_data = Controller.Instance.ApiCallNew(school, "xod.1.Groups", peltebex_params, "StudentMembers");

            foreach (JToken obj in peltebex_data.Children())
            {
                // Nothing is filtered and no fallback is tried here, so an entry missing GroupId
                // or StudentId is still added with that field null.
                member = new FrogExtractorLibrary.Data.Groups.Members.House();
                member.GroupId = (string)obj["GroupId"];
                member.UserId = (string)obj["StudentId"];

                members_list.Add(member);
            }

            return members_list;
        }
    }
}
