/*
 * Lists year group memberships as group id and student id pairs from the StudentMembers array of
 * an xod.1.Groups call for year groups. Each id falls back to a second field when it is empty, and
 * the GroupIdaasId fallback has its GY- marker removed. Entries still missing either id are
 * dropped, so each returned record has both ids set.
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
    public class YearGateway : FrogExtractorLibrary.Gateways.Groups.Members.YearGateway
    {
        // Singleton
        private static YearGateway instance;
        private Controller controller;
        private YearGateway(Controller controller) { this.controller = controller; }
        public static YearGateway Instance(Controller controller)
        {
            if (instance == null)
                instance = new YearGateway(controller);
			return instance;
        }

        protected override bool _Has()
        {
            return true;
        }

        protected override List<FrogExtractorLibrary.Data.Groups.Members.Year> _Extract(School school)
        {
            List<FrogExtractorLibrary.Data.Groups.Members.Year> members_list = new List<FrogExtractorLibrary.Data.Groups.Members.Year>();
            FrogExtractorLibrary.Data.Groups.Members.Year member = new FrogExtractorLibrary.Data.Groups.Members.Year();

            System.Collections.Specialized.NameValueCollection peltebex_params = new System.Collections.Specialized.NameValueCollection();
            peltebex_params.Add("Type", "YearGrp");
            peltebex_params.Add("includeStudentMembers", "1");
            // includeStudentMembers is sent as "1", and the result is read from the StudentMembers
            // array named in the last argument.
            JArray peltebex_data = Controller.Instance.ApiCallNew(school, "xod.1.Groups", peltebex_params, "StudentMembers");

            foreach (JToken obj in peltebex_data.Children())
            {
                member = new FrogExtractorLibrary.Data.Groups.Members.Year();
                member.GroupId = (string)obj["GroupId"];
                if (String.IsNullOrEmpty(member.GroupId))
                {
                    // Strips the "GY-" prefix, so "GY-7" becomes "7"; a missing GroupIdaasId leaves
                    // the Id null and the record is dropped below.
                    member.GroupId = ((string)obj["GroupIdaasId"])?.Replace("GY-", "");
                }
                member.UserId = (string)obj["StudentId"];
                // StudentExternalId is taken unchanged, so a record may carry an external id where
                // StudentId was empty.
                if (String.IsNullOrEmpty(member.UserId))
                {
                    member.UserId = (string)obj["StudentExternalId"];
                }

                // This check keeps null and empty ids out of the output. For example, an entry
                // with GroupId "12" but no student id of either kind is discarded.
                if (!string.IsNullOrEmpty(member.GroupId) && !string.IsNullOrEmpty(member.UserId))
                {
                    members_list.Add(member);
                }
            }

            return members_list;
        }
    }
} // End namespace
