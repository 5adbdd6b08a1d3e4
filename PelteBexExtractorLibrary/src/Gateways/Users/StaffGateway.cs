using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using FrogExtractorLibrary.Data.Users;
using FrogExtractorLibrary.Settings;
using Newtonsoft.Json.Linq;

namespace PelteBexExtractorLibrary.Gateways.Users
{
    /// <summary>
    /// Maps current staff into teaching and non-teaching lists; usernames come from the "Staff
    /// UserName" custom field joined on the staff Id.
    /// </summary>
    public class StaffGateway : FrogExtractorLibrary.Gateways.Users.StaffGateway
    {
        private static StaffGateway instance;
        private Controller controller;

        private StaffGateway(Controller controller)
        {
            this.controller = controller;
        }

        public static StaffGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new StaffGateway(controller);
            }

            return instance;
        }

        public override FrogExtractorLibrary.Gateways.Users.Photos.StaffGateway Photos()
        {
            return PelteBexExtractorLibrary.Gateways.Users.Photos.StaffGateway.Instance(controller);
        }

        protected override bool _HasNonTeaching()
        {
            return true;
        }

        protected override bool _HasSupplyTeachers()
        {
            return false;
        }

        protected override bool _HasTeaching()
        {
            return true;
        }

        protected override bool _HasPreAdminTeaching()
        {
            return false;
        }

        protected override bool _HasPreAdminNonTeaching()
        {
            return false;
        }

        protected override List<Staff> _ExtractNonTeaching(School school)
        {
            // obtain the list of names and usernames
            Dictionary<string, string> usernames = parseUsernames(school);

            // staff attributes we do not get from Usernames
            string username=string.Empty;

            // get a list of ALL the staff!
            List<Staff> all_staff = new List<Staff>();
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("staffStatus","Current");

            JArray staffJson = Controller.Instance.ApiCallNew(school, "xod.1.Staff", parameters, "Staff");
            string staffId=string.Empty;
            foreach (JToken t in staffJson.Children())
            {
                // Non-teaching staff are every current staff record whose IsTeacher flag parses
                // false.
                if (!controller.parseBool(t,"IsTeacher"))
                {
                    staffId = (string)t["Id"];
                    // username values are in a different place in the XML structure
                    if (usernames.ContainsKey(staffId))
                    {
                        username = usernames[staffId];
                    }
                    else
                    {
                        // Resetting this is required because username is reused across iterations;
                        // without it a staff member with no custom field would take the previous
                        // person's username.
                        username = string.Empty;
                    }

                    all_staff.Add(parseStaff(t, username));
                }
            }

            return all_staff;
        }

        protected override List<Staff> _ExtractSupplyTeachers(School school)
        {
            throw new NotImplementedException();
        }

        protected override List<Staff> _ExtractTeaching(School school)
        {
            // obtain the list of names and usernames
            Dictionary<string, string> usernames = parseUsernames(school);

            // staff attributes we do not get from Usernames
            string username = string.Empty;

            // get a list of ALL the staff!
            List<Staff> all_staff = new List<Staff>();
            NameValueCollection parameters = new NameValueCollection();
            // The server is asked for teachers only, and IsTeacher is checked again, so a record
            // the server returns without the flag is still dropped.
            parameters.Add("options","teachersOnly");
            parameters.Add("staffStatus", "Current");

            JArray staffJson = Controller.Instance.ApiCallNew(school, "xod.1.Staff", parameters, "Staff");
            string staffId=string.Empty;
            foreach (JToken t in staffJson.Children())
            {
                // we know all the staff are teachers
                if (controller.parseBool(t,"IsTeacher"))
                {
                    staffId = (string)t["Id"];
                    // username values are in a different place in the XML structure
                    if (usernames.ContainsKey(staffId))
                    {
                        username = usernames[staffId];
                    }
                    else
                    {
                        // Reset so a teacher without a username does not inherit the one from the
                        // previous loop pass.
                        username = string.Empty;
                    }

                    all_staff.Add(parseStaff(t, username));
                }
            }

            return all_staff;
        }


        protected override List<Staff> _ExtractPreAdminTeaching(School school)
        {
            throw new NotImplementedException();
        }

        protected override List<Staff> _ExtractPreAdminNonTeaching(School school)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Chosen and legal names fill each other in when one side is empty, e.g. Forename "Sam"
        /// with no LegalForename gives LegalForename "Sam"; when both are empty both stay empty.
        /// </summary>
        private Staff parseStaff(JToken staff_token, string username)
        {
            Staff staff = new Staff();
            staff.Id = (string)staff_token["Id"];
            staff.Title = (string)staff_token["Title"];
            staff.StaffCode = (string)staff_token["StaffCode"];
            staff.Username = username;
            staff.ChosenForename = (string)staff_token["Forename"];
            staff.ChosenSurname = (string)staff_token["Surname"];
            staff.LegalForename = (string)staff_token["LegalForename"];
            staff.LegalSurname = (string)staff_token["LegalSurname"];
            if (string.IsNullOrEmpty(staff.LegalForename))
            {
                // copy across the "technical" name from the "know as"
                staff.LegalForename = staff.ChosenForename;
            }
            else if (string.IsNullOrEmpty(staff.ChosenForename))
            {
                // copy across the "know as" name from the "technical"
                staff.ChosenForename = staff.LegalForename;
            }
            if (string.IsNullOrEmpty(staff.LegalSurname))
            {
                // copy across the "technical" name from the "know as"
                staff.LegalSurname = staff.ChosenSurname;
            }
            else if (string.IsNullOrEmpty(staff.ChosenSurname))
            {
                // copy across the "know as" name from the "technical"
                staff.ChosenSurname = staff.LegalSurname;
            }
            staff.MiddleName = (string)staff_token["MiddleName"];

            // Both the absent key and an explicit JSON null are skipped, so the cast and the parse
            // see only real values.
            if (staff_token["Gender"] != null
                    && staff_token["Gender"].Type != JTokenType.Null)
            {
                staff.Gender = Controller.Instance.Users().parseGender((string)staff_token["Gender"]);
            }

            if (staff_token["DateOfBirth"] != null
                && staff_token["DateOfBirth"].Type != JTokenType.Null)
            {
                staff.DateOfBirth = (DateTime)staff_token["DateOfBirth"];
            }

            // Email is in a different location
            staff.EmailPrimary = (string)staff_token["WorkEmail"];
            return staff;
        }

        /// <summary>
        /// Custom-field values are keyed by the record's StudentId, which holds the staff Id for
        /// staff entries; the first row for a staff Id is kept. If the call fails, the map comes
        /// back empty and staff are extracted with blank usernames.
        /// </summary>
        protected Dictionary<string, string> parseUsernames(School school)
        {
            // retrieve all the staff members from Usernames.
            // on the Peltebex side, staff and students are all in the same table, so have to parse this UDF for staff only.

            // get a list of ALL the staff!
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("UDFName", "Staff UserName");

            // create a dictionary for interaction later, and just return that
            Dictionary<string, string> usernames = new Dictionary<string, string>();

            try
            {
                JArray udfsJson = Controller.Instance.ApiCallNew(school, "xod.1.StudentUDFs", parameters, "StudentUDFs");
                foreach (JToken t in udfsJson.Children())
                {
                    // make the UDFName lower case, so we can string compare, no matter the case
                    string UDFName = ((string)t["UDFName"])?.ToLower();

                    // filter the xml, as we might find the same UDF against a Student (which would be a duplicate number).
                    if (UDFName == "staff username" && !usernames.ContainsKey((string)t["StudentId"]))
                    {
                        usernames.Add((string)t["StudentId"], (string)t["UDFValue"]);
                    }
                }
            }
            catch (Exception)
            {
                // do nothing.
            }

            return usernames;
        }
    }
}
