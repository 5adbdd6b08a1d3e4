/*
 * Builds year groups from the Group array of an xod.1.Groups call for year groups, giving each its
 * id, name, code and a year parsed from the name by ParseYearFromString. Groups whose Id or Name
 * is JSON null are skipped. Any exception inside the mapping is swallowed, and the partly filled
 * group is still added.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Newtonsoft.Json.Linq;

using FrogExtractorLibrary.Data.Groups;
using FrogExtractorLibrary.Data;
using FrogExtractorLibrary.Settings;

namespace PelteBexExtractorLibrary.Gateways.Groups
{
    public class YearGateway : FrogExtractorLibrary.Gateways.Groups.YearGateway
    {
        // Singleton
        private static YearGateway instance;
        private Controller controller;
        private YearGateway(Controller controller) { this.controller = controller; }
        public static YearGateway Instance(Controller controller)
        {
            if (instance == null) instance = new YearGateway(controller);
            return instance;
        }

        protected override bool _Has()
        {
            return true;
        }

        protected override List<FrogExtractorLibrary.Data.Groups.Year> _Extract(School school)
        {
            List<FrogExtractorLibrary.Data.Groups.Year> years_list = new List<FrogExtractorLibrary.Data.Groups.Year>();
            FrogExtractorLibrary.Data.Groups.Year year = new FrogExtractorLibrary.Data.Groups.Year();

            System.Collections.Specialized.NameValueCollection peltebex_params = new System.Collections.Specialized.NameValueCollection();
            peltebex_params.Add("Type", "YearGrp");
            // No student members are requested here, because memberships come from the year
            // membership gateway.
            JArray peltebex_data = Controller.Instance.ApiCallNew(school, "xod.1.Groups", peltebex_params, "Group");

            foreach (JToken obj in peltebex_data.Children())
            {
                year = new FrogExtractorLibrary.Data.Groups.Year();
                try
                {
                    // Id is assigned before the checks, so a group that fails later still keeps
                    // its id in the output.
                    year.Id = (string)obj["Id"];
                    if (obj["Id"].Type == JTokenType.Null)
                    {
                        continue;
                    }
                    if (obj["Name"].Type == JTokenType.Null)
                    {
                        continue;
                    }

                    year.Name = (string)obj["Name"];

                    year.Code = (string)obj["Code"];
                    // It is common to have the year string like: X Test 11 Test C1 Test 2016/2017, so extract it from there.
                    year.Year = this.ParseYearFromString((string)obj["Name"]);
                }
                catch // If we don't have permissions to view the year group (i.e. only exist as StudentMember of the YG) then handle it
                {
                }
                // This line is also reached after the catch. For example, an object with Id but no
                // Name property throws on Name's .Type and is added with Name, Code and Year
                // unset.
                years_list.Add(year);
            }

            return years_list;
        }
    }
}
