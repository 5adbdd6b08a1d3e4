/*
 * Builds parent records in two passes. First it collects the contact ids that StudentContacts
 * lists at priority 1 and that are marked as parent or carry no parresp flag. Then it fetches
 * every contact and keeps only those whose Id is in that list. Each kept contact token is
 * converted by parseParent, which rewrites " & " in names before copying names, emails and phone
 * numbers. Only the standard parent list is supported; the pre-admin, dual-registration and guest
 * flags report false.
 */
using FrogExtractorLibrary.Data.Users;
using FrogExtractorLibrary.Gateways.Users.Relationships;
using FrogExtractorLibrary.Settings;
using PelteBexExtractorLibrary.Gateways.Users.Relationships;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json.Linq;


namespace PelteBexExtractorLibrary.Gateways.Users
{
    public class ParentsGateway : FrogExtractorLibrary.Gateways.Users.ParentsGateway
    {
        private static ParentsGateway instance;
        private Controller controller;

        private ParentsGateway(Controller controller)
        {
            this.controller = controller;
        }

        public static ParentsGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new ParentsGateway(controller);
            }

            return instance;
        }

        /// <summary>
        /// Returns the parents relationships gateway, built with this instance's controller.
        /// </summary>
        public override FrogExtractorLibrary.Gateways.Users.Relationships.ParentsGateway Relationships()
        {
            return PelteBexExtractorLibrary.Gateways.Users.Relationships.ParentsGateway.Instance(controller);
        }

        protected override bool _Has()
        {
            return true;
        }

        protected override bool _HasPreAdmin()
        {
            return false;
        }

        protected override List<Parent> _ExtractParents(School school)
        {
            // obtain the list of contact ids in priority contact 1
            List<string> contactIDs = contactIds(school);
            List <Parent> parents = new List<Parent>();

            // obtain the list of contacts
            NameValueCollection parameters = new NameValueCollection();

           // The Contacts call passes no filters, so it returns all contacts; filtering happens
           // locally against contactIDs.
           JArray contactsJson = Controller.Instance.ApiCallNew(school, "xod.1.Contacts", parameters, "Contacts");
            
           foreach (JToken t in contactsJson.Children())
               {
                   // only bring across contacts found in the priority 1 list
                   if (contactIDs.Contains((string)t["Id"]))
                   {
                       // Example: StudentContacts rows for contacts A (parresp "1"), B (parresp
                       // "0") and C (no parresp) give [A, C]. Of contacts A, B, C and D, only A
                       // and C become parents. An id listed twice still yields one parent, because
                       // each contact token is visited once.
                       parents.Add(parseParent(t));
                   }
               }

            return parents;
        }

        protected override List<Parent> _ExtractPreAdminParents(School school)
        {
            throw new NotImplementedException();
        }

        private List<string> contactIds(School school)
        {
            // calls into StudentContacts to determine the list of priority one contacts
            List<string> contacts = new List<string>();
            NameValueCollection parameters = new NameValueCollection();
            // return only priority 1 contacts
            parameters["priority"]="1";

            JArray studentContactsJson = Controller.Instance.ApiCallNew(school, "xod.1.StudentContacts", parameters, "StudentContact");

            foreach (JToken t in studentContactsJson.Children())
            {
                // only bring across parents with the Marked as Parent flag
                if (t["parresp"] == null || (string)t["parresp"] == "1")
                {
                    // Ids are added without de-duplication, so a contact linked to several
                    // students appears several times. The later Contains check is unaffected by
                    // that.
                    contacts.Add((string)t["ContactId"]);
                }
            }

            return contacts;
        }


        private Parent parseParent(JToken parent_token)
        {
            // dump each parent into a Parent object for processing by the core system.
            Parent parent = new Parent();
            parent.Id = (string)parent_token["Id"];

            // " & " in a name is written as " and " in the token, from which the names below are set.
            if ((string)parent_token["Forename"] != null)
            {
                string t = (string)parent_token["Forename"];
                if (t.Contains(" & "))
                {
                    // The token itself is rewritten, so the change is visible in the contacts
                    // array, and the assignment below reads the replaced value; for example, "X &
                    // Y" becomes "X and Y".
                    parent_token["Forename"] = t.Replace(" & ", " and ");
                }
            }

            if ((string)parent_token["Surname"] != null)
            {
                string t = (string)parent_token["Surname"];
                if (t.Contains(" & "))
                {
                    parent_token["Surname"] = t.Replace(" & ", " and ");
                }
            }

            // Chosen and legal names both take the single Forename and Surname values; a missing
            // key leaves both null.
            parent.ChosenForename = parent.LegalForename = (string)parent_token["Forename"];
            parent.ChosenSurname = parent.LegalSurname = (string)parent_token["Surname"];
            parent.HomeEmail = (string)parent_token["HomeEmail"];
            // Source keys differ from property names: HomePhone fills HomeTel and MobilePhone
            // fills HomeMobile.
            parent.HomeTel = (string)parent_token["HomePhone"];
            parent.HomeMobile = (string)parent_token["MobilePhone"];
            parent.WorkEmail = (string)parent_token["WorkEmail"];
            parent.WorkTel = (string)parent_token["WorkTel"];

            return parent;
        }

        protected override bool _HasDualReg()
        {
            return false;
        }

        protected override List<Parent> _ExtractDualRegParents(School school)
        {
            throw new NotImplementedException();
        }


        protected override bool _HasGuest()
        {
            return false;
        }

        protected override List<Parent> _ExtractGuestParents(School school)
        {
            throw new NotImplementedException();
        }
    }
}
