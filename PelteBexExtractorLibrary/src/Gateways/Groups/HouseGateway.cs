/*
 * Extracts house groups for a school by requesting xod.1.Groups with Type set to HouseGrp through
 * the shared Controller, and turns each returned row into a House. The gateway is one shared
 * instance, made on the first Instance call, and _Has reports that houses are available.
 */
using FrogExtractorLibrary.Data.Groups;
using FrogExtractorLibrary.Gateways.Groups;
using FrogExtractorLibrary.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace PelteBexExtractorLibrary.Gateways.Groups
{
    public class HouseGateway : FrogExtractorLibrary.Gateways.Groups.HouseGateway
    {
        private static HouseGateway instance;
        Controller controller;
        HouseGateway(Controller controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// The controller from the first call is kept, and the controller passed on any later call
        /// is ignored, because the instance is never replaced.
        /// </summary>
        public static HouseGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new HouseGateway(controller);
            }
            return instance;
        }

        protected override bool _Has()
        {
            return true;
        }

        protected override List<House> _Extract(School school)
        {
            List<House> houses = new List<House>();
            House house = new House();

            NameValueCollection nvc_house = new NameValueCollection();
            nvc_house.Add("Type", "HouseGrp");
            foreach (JToken token in Controller.Instance.ApiCallNew(school, "xod.1.Groups", nvc_house, "Group").Children())
            {
                house = new House();
                house.Id = (string)token["Id"];



                // Rows whose Id or Name is JSON null are dropped. Code is copied as it is and may
                // be null.
                if (token["Id"].Type != JTokenType.Null && token["Name"].Type != JTokenType.Null)
                {
                    house.Name = (string)token["Name"];
                    house.Code = (string)token["Code"];
                    houses.Add(house);
                }
            }
            return houses;
        }
    }
}
