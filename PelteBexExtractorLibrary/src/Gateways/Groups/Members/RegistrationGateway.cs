/*
 * Lists registration group memberships as group id and student id pairs, taken from the
 * StudentMembers array of an xod.1.Groups call for registration groups. Unlike the house and
 * teaching membership gateways, each id has a fallback field. Entries still lacking either id are
 * left out, so every returned record has both ids set.
 */
using System;
using System.Collections.Generic;

using FrogExtractorLibrary.Data;
using FrogExtractorLibrary.Data.Groups;
using FrogExtractorLibrary.Data.Groups.Members;
using FrogExtractorLibrary.Settings;

using Newtonsoft.Json.Linq;

namespace PelteBexExtractorLibrary.Gateways.Groups.Members
{
    public class RegistrationGateway : FrogExtractorLibrary.Gateways.Groups.Members.RegistrationGateway
    {
        // Singleton
        private static RegistrationGateway instance;
        private Controller controller;
        private RegistrationGateway(Controller controller) { this.controller = controller; }
        public static RegistrationGateway Instance(Controller controller)
        {
            if (instance == null)
                instance = new RegistrationGateway(controller);
			return instance;
        }

        protected override bool _Has()
        {
            return true;
        }

        protected override List<FrogExtractorLibrary.Data.Groups.Members.Registration> _Extract(School school)
        {
            List<FrogExtractorLibrary.Data.Groups.Members.Registration> members_list = new List<FrogExtractorLibrary.Data.Groups.Members.Registration>();
            FrogExtractorLibrary.Data.Groups.Members.Registration member = new FrogExtractorLibrary.Data.Groups.Members.Registration();

            System.Collections.Specialized.NameValueCollection peltebex_params = new System.Collections.Specialized.NameValueCollection();
            peltebex_params.Add("Type", "RegGrp");
            peltebex_params.Add("includeStudentMembers", "1");
            // The fourth argument names the array taken from the response, and the parameters
            // request registration groups with their student members.
            JArray peltebex_data = Controller.Instance.ApiCallNew(school, "xod.1.Groups", peltebex_params, "StudentMembers");

            foreach (JToken obj in peltebex_data.Children())
            {
                member = new FrogExtractorLibrary.Data.Groups.Members.Registration();
                member.GroupId = (string)obj["GroupId"];
                if (String.IsNullOrEmpty(member.GroupId))
                {
                    // For example "GR-123" becomes "123"; if GroupIdaasId is also absent the Id
                    // stays null and the record is dropped below.
                    member.GroupId = ((string)obj["GroupIdaasId"])?.Replace("GR-", "");
                }
                member.UserId = (string)obj["StudentId"];
                // StudentExternalId is used as it stands, so one list may mix local student ids
                // with external ids.
                if (String.IsNullOrEmpty(member.UserId))
                {
                    member.UserId = (string)obj["StudentExternalId"];
                }

                // Both checks treat "" like null, so an entry whose StudentId and
                // StudentExternalId are both empty is skipped rather than added with a blank user.
                if (!string.IsNullOrEmpty(member.GroupId) && !string.IsNullOrEmpty(member.UserId))
                {
                    members_list.Add(member);
                }
            }


            return members_list;
        }
    }
}
