/*
 * Extracts parent-to-student links for a school from xod.1.StudentContacts, requested with
 * priority set to 1. It keeps only contacts marked with parental responsibility or carrying no
 * such mark. parseRel converts each kept row into a Parents link, and rows that fail conversion
 * are left out. Only this plain extraction is offered: the pre-admission, dual-registration and
 * guest checks all return false.
 */
using FrogExtractorLibrary.Data.Users.Relationships;
using FrogExtractorLibrary.Settings;
using PelteBexExtractorLibrary.Gateways.Users;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PelteBexExtractorLibrary.Gateways.Users.Relationships
{
    public class ParentsGateway : FrogExtractorLibrary.Gateways.Users.Relationships.ParentsGateway
    {
        Controller controller;
        private static ParentsGateway instance;
        ParentsGateway(Controller controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// The controller from the first call is kept for good, and later arguments are ignored.
        /// </summary>
        public static ParentsGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new ParentsGateway(controller);
            }
            return instance;
        }
        protected override bool _Has()
        {
            return true;
        }

        protected override bool _HasPreAdmin()
        {
            return false;
        }

        protected override List<Parents> _Extract(School school)
        {
            List<Parents> parents_array = new List<Parents>();
            JArray assocs = new JArray();
            NameValueCollection nvc_params = new NameValueCollection();
            nvc_params["priority"] = "1";
            // ApiCallNew returns a JArray of StudentContact rows, and each child is one contact
            // link.
            assocs = Controller.Instance.ApiCallNew(school, "xod.1.StudentContacts", nvc_params, "StudentContact");

            foreach (JToken token in assocs.Children())
            {
                // A row passes if the parresp key is missing or its value is the string "1". A
                // parresp present as JSON null casts to null and is skipped, as is any other value
                // such as "0".
                if(token["parresp"] == null || (string)token["parresp"] == "1") 
                {
                    Parents link = parseRel(token);
                    if (link != null)
                    {
                        parents_array.Add(link);
                    }
                }
            }

            return parents_array;
        }

        protected override List<Parents> _ExtractPreAdmin(School school)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// If reading a row fails, null is returned and the row is dropped, rather than a partly
        /// filled link being sent on.
        /// </summary>
        Parents parseRel(JToken rel_token)
        {
            Parents link = new Parents();
            try
            {
                link.Id = (string)rel_token["Id"];
                link.ChildId = (string)rel_token["StudentId"];
                link.ParentId = (string)rel_token["ContactId"];
                // This is always true, since _Extract only passes rows whose parresp is absent or
                // "1".
                link.ParentalResponsibililty = true;

                // A null or empty Relationship becomes UNKNOWN without calling
                // parseRelationshipType. Any other text goes to that inherited parser, and an
                // exception from it drops the row.
                if(string.IsNullOrEmpty((string)rel_token["Relationship"]))
                {
                    link.RelationshipType = RelationshipType.UNKNOWN;
                }
                else
                {
                    link.RelationshipType = parseRelationshipType((string)rel_token["Relationship"]);
                }
            }
            catch(Exception)
            {
                link = null;
            }
            return link;
        }

        protected override bool _HasDualReg()
        {
            return false;
        }

        protected override List<Parents> _ExtractDualReg(School school)
        {
            throw new NotImplementedException();
        }

        protected override bool _HasGuest()
        {
            return false;
        }

        protected override List<Parents> _ExtractGuest(School school)
        {
            throw new NotImplementedException();
        }
    }
}
