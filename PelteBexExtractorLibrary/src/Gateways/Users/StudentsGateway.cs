/*
 * Extracts student records for a school through four category methods, _ExtractActive,
 * _ExtractDualReg, _ExtractGuest and _ExtractPre, each calling ExtractStudents with its own
 * request options and allowed enrolment statuses. ExtractStudents builds three maps keyed by
 * student id: usernames from xod.1.StudentUDFs, emails from xod.1.PersonComms and SEN marks from
 * xod.1.SEN. It then fetches xod.1.Students and hands each kept row to parseStudent. parseStudent
 * maps the row onto a Student and raises include_* flags, inherited from the base gateway, to
 * record which optional fields were found. This class clears none of those flags between calls
 * except include_sen, which a failed SEN call sets false.
 */
using FrogExtractorLibrary;
using FrogExtractorLibrary.Data.Users;
using FrogExtractorLibrary.Settings;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PelteBexExtractorLibrary.Gateways.Users
{
    public class StudentsGateway : FrogExtractorLibrary.Gateways.Users.StudentsGateway
    {
        private static StudentsGateway instance;
        Controller controller;
        JArray students_array;
        StudentsGateway(Controller controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// The controller passed first is kept, and Photos() also hands it to the photo gateway.
        /// Later arguments are ignored.
        /// </summary>
        public static StudentsGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new StudentsGateway(controller);
            }
            return instance;
        }

        /// <summary>
        /// Returns the shared student photo gateway, passing this gateway's stored controller in
        /// case that gateway is not yet made.
        /// </summary>
        public override FrogExtractorLibrary.Gateways.Users.Photos.StudentsGateway Photos()
        {
            return PelteBexExtractorLibrary.Gateways.Users.Photos.StudentsGateway.Instance(controller);
        }

        protected override bool _HasActive()
        {
            return true;
        }

        protected override bool _HasDualReg()
        {
            return true;
        }

        protected override bool _HasGuest()
        {
            return true;
        }

        protected override bool _HasLeavers()
        {
            return false;
        }

        protected override bool _HasPre()
        {
            return true;
        }

        /// <summary>
        /// This runs once per category call, so every category fetches the three lookup maps again
        /// before the student list, making four API calls in all. A student missing from a map gets
        /// an empty username, an empty email and has_sen set to false.
        /// </summary>
        List<Student> ExtractStudents(School school, NameValueCollection nvc_students, List<string> enrollment_status)
        {
            List<Student> students = new List<Student>();

            // Each lookup catches its own failure and returns an empty map, so the student fetch
            // still goes ahead.
            Dictionary<string, string> username_students = parseUsernames(school);
            Dictionary<string, string> email_students = parseEmails(school);
            Dictionary<string, bool> sen_students = parseSEN(school);
            JArray student_array = Controller.Instance.ApiCallNew(school, "xod.1.Students", nvc_students, "Students");

            string studentid = string.Empty;
            string username = string.Empty;
            string email = string.Empty;
            bool has_sen = false;

            foreach (JToken token in student_array.Children())
            {
                // An empty status list admits every row. Otherwise the row's EnrolmentStatus is
                // uppercased before matching, so "c" passes the active list of C and M.
                if (enrollment_status.Count > 0 && !enrollment_status.Contains(((string)token["EnrolmentStatus"]).ToUpper())) continue;

                studentid = (string)token["Id"];
                if (username_students.ContainsKey(studentid))
                {
                    username = username_students[studentid];
                }
                else
                {
                    username = string.Empty;
                }
                if (email_students.ContainsKey(studentid))
                {
                    email = email_students[studentid];
                }
                else
                {
                    email = string.Empty;
                }
                if (sen_students.ContainsKey(studentid))
                {
                    has_sen = sen_students[studentid];
                }
                else
                {
                    has_sen = false;
                }

                // The lookups only supply defaults. parseStudent may still replace an empty email,
                // or a false SEN, from fields on the row itself.
                students.Add(parseStudent(school, token, username, email, has_sen));
            }

            return students;
        }

        /// <summary>
        /// A failed call gives an empty map, so pupils are then extracted with blank usernames. Only
        /// the first username row for each student is kept.
        /// </summary>
        protected Dictionary<string, string> parseUsernames(School school)
        {
            NameValueCollection nvc_params = new NameValueCollection();
            nvc_params.Add("UDFName", "Student UserName");
            Dictionary<string, string> students = new Dictionary<string, string>();

            JArray users_array = new JArray();
            string udf_name = string.Empty;

            try
            {
                users_array = Controller.Instance.ApiCallNew(school, "xod.1.StudentUDFs", nvc_params, "StudentUDFs");

                foreach (JToken token in users_array.Children())
                {
                    // UDFName is lowercased through ?., so a row without it gives null and is
                    // skipped. The name already sent as a request parameter is checked again here,
                    // ignoring case.
                    udf_name = ((string)token["UDFName"])?.ToLower();
                    if (udf_name == "student username" && !students.ContainsKey((string)token["StudentId"]))
                    {
                        students.Add(((string)token["StudentId"]), ((string)token["UDFValue"]));
                    }
                }
            }
            catch (Exception e)
            {
            }

            return students;
        }

        /// <summary>
        /// Maps each PersonId to the Value of the first PersonComms row returned for it, requested
        /// with PersonType Student, IsDefault 1 and CommsType E. If the call fails, the map is
        /// empty and parseStudent falls back to WorkEmail and then HomeEmail.
        /// </summary>
        protected Dictionary<string, string> parseEmails(School school)
        {
            NameValueCollection nvc_params = new NameValueCollection();
            nvc_params.Add("PersonType", "Student");
            nvc_params.Add("IsDefault", "1");
            nvc_params.Add("CommsType", "E");

            Dictionary<string, string> students = new Dictionary<string, string>();

            try
            {
                JArray comm_array = Controller.Instance.ApiCallNew(school, "xod.1.PersonComms", nvc_params, "PersonComms");

                foreach (JToken token in comm_array.Children())
                {
                    // Later rows for the same person are ignored, so the first Value wins.
                    if (!students.ContainsKey((string)token["PersonId"]))
                    {
                        students.Add((string)token["PersonId"], (string)token["Value"]);
                    }
                }
            }
            catch (Exception e)
            {
               
            }

            return students;
        }

        /// <summary>
        /// Every student with at least one row from the SEN call, made with Active set to 1, is
        /// marked true. A student listed several times is added only once.
        /// </summary>
        protected Dictionary<string, bool> parseSEN(School school)
        {
            NameValueCollection nvc_params = new NameValueCollection();
            nvc_params.Add("Active", "1");

            Dictionary<string, bool> students = new Dictionary<string, bool>();

            string student_id = string.Empty;

            try
            {
                JArray sen_array = Controller.Instance.ApiCallNew(school, "xod.1.SEN", nvc_params, "StudentSENTypeHistory");

                foreach (JToken token in sen_array.Children())
                {
                    student_id = (string)token["StudentId"];
                    if (!students.ContainsKey(student_id))
                    {
                        students.Add(student_id, true);
                    }
                }

                // include_sen is raised only when some student was found. A successful call with
                // no rows leaves the flag as it was, so parseStudent can still raise it from
                // SENProvision.
                if(students.Count > 0)
                {
                    include_sen = true;
                }
            }
            catch (Exception e)
            {
                // On any failure the flag is cleared and an empty map is returned, which leaves
                // SEN to the SENProvision check in parseStudent.
                include_sen = false;
            }

            return students;
        }

        protected override List<Student> _ExtractActive(School school)
        {

            // No extra request options are sent, and only rows with EnrolmentStatus C or M are
            // kept.
            return ExtractStudents(school, new NameValueCollection(), new List<string> { "C", "M" });
        }

        protected override List<Student> _ExtractDualReg(School school)
        {
            NameValueCollection nvc_params = new NameValueCollection();
            nvc_params["options"] = "includeSubsidiary";
            // Asks for subsidiary students and keeps only status S.
            return ExtractStudents(school, nvc_params, new List<string> { "S" });
        }

        protected override List<Student> _ExtractGuest(School school)
        {
            NameValueCollection nvc_params = new NameValueCollection();
            nvc_params["options"] = "includeGuests";
            // Asks for guests and keeps only status G.
            return ExtractStudents(school, nvc_params, new List<string> { "G" });
        }

        protected override List<Student> _ExtractLeavers(School school)
        {
            throw new NotImplementedException();
        }

        protected override List<Student> _ExtractPre(School school)
        {
            NameValueCollection nvc_params = new NameValueCollection();
            nvc_params["options"] = "includePreAdmissions";
            nvc_params["studentStatus"] = "PreAdmission";
            // The empty status list turns off filtering in ExtractStudents, so every row returned
            // for this request is kept.
            return ExtractStudents(school, nvc_params, new List<string> {});
        }

        Student parseStudent(School school, JToken student_token, string username, string email, bool has_sen)
        {
            Student s = new Student();

            s.Id = (string)student_token["Id"];

            s.Username = username;
            s.EmailPrimary = email;
            // Email is chosen in this order: the PersonComms value, then WorkEmail, then
            // HomeEmail. A later source is used only when the earlier ones left the email empty
            // and the field is present, not JSON null and not empty.
            if (s.EmailPrimary == string.Empty && student_token["WorkEmail"] != null  && student_token["WorkEmail"].Type != Newtonsoft.Json.Linq.JTokenType.Null && student_token["WorkEmail"].ToString() != string.Empty)
            {
                s.EmailPrimary = (string)student_token["WorkEmail"];
            }
            if (s.EmailPrimary == string.Empty && student_token["HomeEmail"] != null && student_token["HomeEmail"].Type != Newtonsoft.Json.Linq.JTokenType.Null && student_token["HomeEmail"].ToString() != string.Empty)
            {
                s.EmailPrimary = (string)student_token["HomeEmail"];
            }


            s.ChosenForename = (string)student_token["Forename"];
            s.ChosenSurname = (string)student_token["Surname"];
            s.LegalForename = (string)student_token["LegalForename"];
            s.LegalSurname = (string)student_token["LegalSurname"];

            //LegalForename and ChosenForename may be blank, so pick one and fill the other!
            if (string.IsNullOrEmpty(s.LegalForename))
            {
                s.LegalForename = s.ChosenForename;
            }
            else if (string.IsNullOrEmpty(s.ChosenForename))
            {
                s.ChosenForename = s.LegalForename;
            }

            // Surnames follow the same rule. For example, an empty LegalSurname with ChosenSurname
            // "Lee" sets both to "Lee", while two empty surnames stay empty.
            if (string.IsNullOrEmpty(s.LegalSurname))
            {
                s.LegalSurname = s.ChosenSurname;
            }
            else if (string.IsNullOrEmpty(s.ChosenSurname))
            {
                s.ChosenSurname = s.LegalSurname;
            }

            s.MiddleName = (string)student_token["MiddleName"];

            if (student_token["Gender"] != null && student_token["Gender"].Type != Newtonsoft.Json.Linq.JTokenType.Null)
            {
                // The Gender text is parsed by the shared users gateway's parseGender.
                s.Gender = Controller.Instance.Users().parseGender((string)student_token["Gender"]);
            }

            // Dates are cast only when present and not JSON null; otherwise they stay unset.
            if (student_token["DateofBirth"] != null && student_token["DateofBirth"].Type != Newtonsoft.Json.Linq.JTokenType.Null)
            {
                s.DateOfBirth = (DateTime)student_token["DateofBirth"];
            }

            if (student_token["EntryDate"] != null && student_token["EntryDate"].Type != Newtonsoft.Json.Linq.JTokenType.Null)
            {
                s.DateOfAdmission = (DateTime)student_token["EntryDate"];
            }

            s.ClassRegistrationId = (string)student_token["RegGroupId"];
            s.CurrentYearId = (string)student_token["YearGroupId"];

            if (student_token["YearGroup"] != null && student_token["YearGroup"].Type != Newtonsoft.Json.Linq.JTokenType.Null)
            {
                // The year group gateway parses the year number from the YearGroup text. Both the
                // year number and the year text stay unset when YearGroup is missing or null.
                s.CurrentYearNumber = Controller.Instance.Groups().Year().ParseYearFromString((string)student_token["YearGroup"]);
                s.CurrentYear = (string)student_token["YearGroup"];
            }
            // AdmissionNo, UPN and UniqueLearnerNumber are copied as given, and are null when
            // absent.
            s.AdmissionNumber = (string)student_token["AdmissionNo"];
            s.UPN = (string)student_token["UPN"];
            s.ULN = (string)student_token["UniqueLearnerNumber"];

            // For PupilPremium, EAL and FsmEligible, the include flag is raised as soon as the
            // field is present and not null, even when its value parses to false.
            if (student_token["PupilPremium"] != null && student_token["PupilPremium"].Type != Newtonsoft.Json.Linq.JTokenType.Null)
            {
                this.include_pupilpremium = true;
                s.PupilPremium = Controller.Instance.parseBool(student_token, "PupilPremium");
            }
            if (student_token["EAL"] != null && student_token["EAL"].Type != Newtonsoft.Json.Linq.JTokenType.Null)
            {
                this.include_eal = true;
                s.EAL = Controller.Instance.parseBool(student_token, "EAL");
            }
            if (student_token["FsmEligible"] != null && student_token["FsmEligible"].Type != Newtonsoft.Json.Linq.JTokenType.Null)
            {
                this.include_freeschoolmeals = true;
                s.FSM = Controller.Instance.parseBool(student_token, "FsmEligible");
            }
            if (student_token["Gifted"] != null && student_token["Gifted"].Type != Newtonsoft.Json.Linq.JTokenType.Null)
            {
                s.GiftedAndTalented = Controller.Instance.parseBool(student_token, "Gifted");
            }
            // Gifted and ServiceChild raise their flags only when the parsed value is true, so if
            // every row at a school says false, those flags stay unset.
            if (s.GiftedAndTalented) this.include_isgifted = true;
            if (student_token["ServiceChild"] != null && student_token["ServiceChild"].Type != Newtonsoft.Json.Linq.JTokenType.Null)
            {
                s.ServiceChildren = Controller.Instance.parseBool(student_token, "ServiceChild");
            }
            if (s.ServiceChildren) this.include_servicechildren = true;

            // InLeaCare raises include_incare whenever it is present and not null, as PupilPremium
            // does.
            if (student_token["InLeaCare"] != null && student_token["InLeaCare"].Type != Newtonsoft.Json.Linq.JTokenType.Null)
            {
                this.include_incare = true;
                s.InCare = Controller.Instance.parseBool(student_token, "InLeaCare");
            }
            if (s.InCare) this.include_incare = true;

            List<string> sen_provision_values = new List<string>();
            sen_provision_values.Add("e");
            sen_provision_values.Add("k");
            // The row's SENProvision can only turn SEN on. SEN becomes true when has_sen is false,
            // the school's SENProvisions setting is on, and the lowercased value is "e" or "k".
            // For example, has_sen false with SENProvision "K" gives true, and with "N" gives
            // false. When has_sen is true, the check is skipped and SEN stays true.
            if (!has_sen && school.Settings.Basic.Users.Students.SENProvisions && student_token["SENProvision"] != null && student_token["SENProvision"].Type != Newtonsoft.Json.Linq.JTokenType.Null && !string.IsNullOrEmpty((string)student_token["SENProvision"]) && sen_provision_values.Contains(((string)student_token["SENProvision"]).ToLower()))
            {
                this.include_sen = true;
                s.SEN = true;
            }
            else
            {
                s.SEN = has_sen;
            }

            s.EthnicityCode = (string)student_token["EthnicityCode"];
            s.Ethnicity = (string)student_token["Ethnicity"];
            // Ethnicity falls back to EthnicityCode when the name is empty, and the flag is raised
            // when either one gave text. Home language, first language and religion below follow
            // the same name-then-code pattern.
            if (string.IsNullOrEmpty(s.Ethnicity))
            {
                s.Ethnicity = s.EthnicityCode;
            }
            if (!string.IsNullOrEmpty(s.Ethnicity))
            {
                this.include_ethnicity = true;
            }

            s.HomeLanguage = (string)student_token["HomeLanguage"];
            if (string.IsNullOrEmpty(s.HomeLanguage))
            {
                s.HomeLanguage = (string)student_token["HomeLanguageCode"];
            }
            if (!string.IsNullOrEmpty(s.HomeLanguage))
            {
                this.include_home_language = true;
            }

            s.FirstLanguage = (string)student_token["FirstLanguage"];
            if (string.IsNullOrEmpty(s.FirstLanguage))
            {
                s.FirstLanguage = (string)student_token["FirstLanguageCode"];
            }
            if (!string.IsNullOrEmpty(s.FirstLanguage))
            {
                this.include_first_language = true;
            }

            s.Religion = (string)student_token["Religion"];
            if (string.IsNullOrEmpty(s.Religion))
            {
                s.Religion = (string)student_token["ReligionCode"];
            }
            if (!string.IsNullOrEmpty(s.Religion))
            {
                this.include_religion = true;
            }

            // Nationality has no code fallback, so its flag needs a non-empty NationalIdentity.
            s.Nationality = (string)student_token["NationalIdentity"];
            if (!string.IsNullOrEmpty(s.Nationality))
            {
                this.include_nationality = true;
            }

            return s;
        }
    }
}
