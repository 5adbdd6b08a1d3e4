/*
 * Builds registration groups from the Group array of an xod.1.Groups call filtered to registration
 * groups. Each group with a non-null Id and Name becomes a Registration carrying its code and a
 * year parsed from the name through the year gateway. The group's primary staff member is added as
 * a teacher id.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using FrogExtractorLibrary.Data.Groups;
using FrogExtractorLibrary.Settings;

namespace PelteBexExtractorLibrary.Gateways.Groups
{
    public class RegistrationGateway : FrogExtractorLibrary.Gateways.Groups.RegistrationGateway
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

        protected override List<FrogExtractorLibrary.Data.Groups.Registration> _Extract(School school)
        {
            List<FrogExtractorLibrary.Data.Groups.Registration> registrations_list = new List<FrogExtractorLibrary.Data.Groups.Registration>();
            FrogExtractorLibrary.Data.Groups.Registration registration = new FrogExtractorLibrary.Data.Groups.Registration();

            System.Collections.Specialized.NameValueCollection peltebex_params = new System.Collections.Specialized.NameValueCollection();
            peltebex_params.Add("Type", "RegGrp");
            // includeStaffMembers is sent, but only the Group array is taken from the response, so
            // teachers come solely from PrimaryStaffId.
            peltebex_params.Add("options", "includeStaffMembers");
            JArray peltebex_data = Controller.Instance.ApiCallNew(school, "xod.1.Groups", peltebex_params, "Group");

            foreach (JToken obj in peltebex_data.Children())
            {
                registration = new FrogExtractorLibrary.Data.Groups.Registration();
                // Id and Name must be present as properties, because .Type is read directly on
                // them, and a JSON null in either skips the group entirely.
                if (obj["Id"].Type != JTokenType.Null && obj["Name"].Type != JTokenType.Null)
                {
                    registration.Id = (string)obj["Id"];
                    registration.Name = (string)obj["Name"];
                    registration.Code = (string)obj["Code"];
                    // The year is parsed only for a non-empty name, so an empty Name keeps the
                    // group but leaves Year at its default.
                    if (!string.IsNullOrEmpty((string)obj["Name"]))
                        registration.Year = Controller.Instance.Groups().Year().ParseYearFromString((string)obj["Name"]);

                    // PrimaryStaffId must also be present as a property, and a null value adds no
                    // teacher.
                    if (obj["PrimaryStaffId"].Type != JTokenType.Null)
                        registration.TeacherIds.Add((string)obj["PrimaryStaffId"]);

                    registrations_list.Add(registration);
                }
            }

            return registrations_list;
        }
    }
}
