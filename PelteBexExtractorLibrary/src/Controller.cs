/*
 * Connects the extractor to the school data service through one shared XodClient and hands that
 * connection to the gateway objects. ConnectionTest has to run first: it builds the client, sets
 * the process-wide web proxy, obtains a token and reads the MIS name. ApiCall and ApiCallNew then
 * query through that same client and turn an "Error" message into an exception. The structure
 * getters keep each reply in a field until a later successful ConnectionTest sets their reset
 * flags again. The remaining overrides report name, version, custom settings and per-type gateway
 * singletons.
 */
using FrogExtractorLibrary.Settings;
using Peltebex.XporterOnDemand.Client;
using PelteBexExtractorLibrary.Gateways;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Security.Cryptography;

namespace PelteBexExtractorLibrary
{
    public class Controller : FrogExtractorLibrary.Controller
    {
        /// <summary>
        /// Lower-cased MIS name taken from the SchoolInfo meta by ConnectionTest; empty until a
        /// test gets that far, and left unchanged when a later test fails before reaching it.
        /// </summary>
        public string MIS = string.Empty;

        /// <summary>
        /// The one client behind every query, whatever school is passed; null until ConnectionTest
        /// first runs, then replaced by a new one on each test.
        /// </summary>
        private XodClient client;

        private JObject assessment_structure;
        private JObject gradeset_structure;
        private JObject timetable_structure;

        /// <summary>
        /// True means the matching cached structure is fetched again on its next request; all three
        /// start true, so the first request always queries the service.
        /// </summary>
        private bool reset_assessment = true;
        private bool reset_gradeset = true;
        private bool reset_timetable = true;

        /// <summary>
        /// Created on the first read of Instance and returned from then on.
        /// </summary>
        private static Controller instance;

        /// <summary>
        /// Private, so Instance is the only way to obtain a controller.
        /// </summary>
        private Controller()
        { }
        
        public static Controller Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Controller();
                }

                return instance;
            }
        }

        public override bool ConnectionTest(School school)
        {
            this.getClientBySchool(school);
            // A fresh client is made on each test, and every later ApiCall and ApiCallNew goes
            // through it.
            this.client = new XodClient();

            try
            {
                // WebRequest.DefaultWebProxy is process-wide, so this choice affects every
                // request; null means requests go out without a proxy. A null ProxyHost is not
                // equal to string.Empty and takes the proxy branch.
                if (school.ProxyHost != string.Empty)
                {
                    WebRequest.DefaultWebProxy = school.GetProxy();
                }
                else
                {
                    WebRequest.DefaultWebProxy = null;
                }

                // Both credentials come from the EstabId and EstabSecret entries declared in
                // CustomSettings, so a school's settings must carry those keys.
                client.GetToken(school.CustomSettings["EstabId"], "gcextractor.example", school.CustomSettings["EstabSecret"]);

                Peltebex.XporterOnDemand.Client.Models.TokenDetailsResponse resp = client.TokenDetails();

                // An error reported in the token details fails the test without an exception; the
                // message is wrapped and kept in connectionError.
                if (!string.IsNullOrEmpty(resp.ExceptionMessage))
                {
                    this.connectionError = new Exception(resp.ExceptionMessage);

                    return false;
                }

                NameValueCollection nvc = new NameValueCollection();

                // Instance is this same controller, so the query uses the client just built; the
                // SchoolInfo meta is an array whose first entry carries MIS.
                JToken schoolInfoMeta = (JArray)Controller.Instance.ApiCall(school, "xod.1.SchoolInfo", nvc)["meta"];

                this.MIS = schoolInfoMeta[0]["MIS"].ToString().ToLower();
            }
            catch(Exception e)
            {
                // Any exception above, such as a missing meta array or MIS entry, is kept in
                // connectionError, and the reset flags stay as they were.
                this.connectionError = e;

                return false;
            }

            // Only a successful test clears the caches, so each structure getter refetches through
            // the new connection.
            this.reset_assessment = true;
            this.reset_gradeset = true;
            this.reset_timetable = true;

            return true;
        }

        public override string OAuthPublicKey()
        {
            return "YOUR_OAUTH_PUBLIC_KEY";
        }

        public override string OAuthSecretKey()
        {
            return "YOUR_OAUTH_SECRET_KEY";
        }

        /// <summary>
        /// Runs a single query and returns the whole parsed reply without following pages. A
        /// Message of exactly "Error" throws with the reply's ExceptionMessage; a missing or
        /// different Message passes through unchanged.
        /// </summary>
        public JObject ApiCall(School school, string api, NameValueCollection nvc = null)
        {
            XodClient local_client = this.getClientBySchool(school);

            if(nvc == null)
            {
                nvc = new NameValueCollection();
            }

            JObject resp = JObject.Parse(local_client.Query(api,nvc).JsonString);

            if("Error" == (string)resp["Message"])
            {
                throw new Exception((string)resp["ExceptionMessage"]);
            }

            return resp;
        }

        /// <summary>
        /// Follows __pagination__ by asking for the next page until PageNumber reaches PageCount,
        /// and returns the array under key, with the pages' items in page order.
        /// </summary>
        public JArray ApiCallNew(School school, string api, NameValueCollection nvc = null, string key = "")
        {
            JArray json_combined = null;

            XodClient local_client = this.getClientBySchool(school);

            if(nvc == null)
            {
                nvc = new NameValueCollection();
            }

            // The same error check as ApiCall runs on every page, so an error on any later page
            // aborts the whole call.
            JObject resp = JObject.Parse(local_client.Query(api, nvc).JsonString);

            if ("Error" == (string)resp["Message"])
            {
                throw new Exception((string)resp["ExceptionMessage"]);
            }

            JArray pagination = (JArray)resp["__pagination__"];

            if(pagination != null)
            {
                // Only the first pagination entry is read. Example: PageNumber 1 of PageCount 3
                // asks for page 2, that call asks for page 3, page 3 returns its own array, and
                // the merges give the items of pages 1, 2 and 3 in that order.
                int pageNumber = (int)pagination[0]["PageNumber"];
                int pageCount = (int)pagination[0]["PageCount"];

                if(pageNumber < pageCount)
                {
                    // The next page is asked for on a copy, so a caller that reuses its nvc for
                    // another call starts again at the first page.
                    nvc = new NameValueCollection(nvc);
                    nvc["page"] = (pageNumber + 1).ToString();

                    // One recursive call per remaining page, so a very high page count deepens the
                    // stack.
                    // Merge appends the later pages after this one.
                    json_combined = (JArray)resp[key];
                    json_combined.Merge(this.ApiCallNew(school, api, nvc, key));
                }else{
                    // On the last page the array under key is returned as it stands.
                    json_combined = (JArray)resp[key];
                }
            }else{
                // No __pagination__ means a single page; if key is not in the reply the cast
                // yields null and so does the method.
                json_combined = (JArray)resp[key];
            }

            return json_combined;
        }

        /// <summary>
        /// Ignores school and returns the client set by the last ConnectionTest, so every school
        /// shares one connection.
        /// </summary>
        public XodClient getClientBySchool(School school)
        {
            return this.client;
        }

        /// <summary>
        /// Reads token[key] as a bool by its JSON type: integers are true when non-zero, booleans
        /// as they are, null as false, strings by the table below, and any other type throws. key
        /// must be present, since a missing entry has no Type to switch on. Example: the integer -1
        /// gives true, while the string "-1" gives false.
        /// </summary>
        public bool parseBool(JToken token, string key)
        {
            bool b = false;

            switch (token[key].Type)
            {
                case JTokenType.Integer:
                    b = Convert.ToBoolean(token.Value<int>(key));
                    break;

                case JTokenType.Boolean:
                    b = token.Value<bool>(key);
                    break;

                case JTokenType.String:
                    // ToLower makes the match case-insensitive, but spaces are not trimmed, so
                    // "YES" is true and " yes" throws.
                    switch (token.Value<string>(key).ToLower())
                    {
                        case "n":
                        case "no":
                        case "false":
                        case "f":
                        case "0":
                        case "-1":
                            b = false;
                            break;

                        case "y":
                        case "yes":
                        case "true":
                        case "t":
                        case "1":
                            b = true;
                            break;

                        default:
                            throw new Exception("Cannot parse string as bool: " + token.Value<string>(key));
                    }
                    break;

                case JTokenType.Null:
                    b = false;
                    break;

                default:
                    throw new Exception("Cannot parse bool: " + token.Type);
            }

            return b;
        }

        /// <summary>
        /// Fetches TimetableStructure once and serves the stored reply until ConnectionTest sets
        /// reset_timetable again.
        /// </summary>
        public JObject getTimetableStructure(School school)
        {
            if (this.reset_timetable)
            {
                this.timetable_structure = this.ApiCall(school, "xod.1.TimetableStructure");

                this.reset_timetable = false;
            }

            return this.timetable_structure;
        }

        /// <summary>
        /// Asks AssessmentTables for gradesets and their history, naming both in the options list
        /// and as separate flags, and caches the reply apart from the plain assessment structure.
        /// </summary>
        public JObject getGradesetStructure(School school)
        {
            if (this.reset_gradeset)
            {
                NameValueCollection nvc = new NameValueCollection();

                nvc.Add("options", "includeGradesets,includeGradesetHistory");
                nvc.Add("includeGradesets", "1");
                nvc.Add("includeGradesetHistory", "1");

                this.gradeset_structure = Controller.Instance.ApiCall(school, "xod.1.AssessmentTables", nvc);

                this.reset_gradeset = false;
            }

            return this.gradeset_structure;
        }

        /// <summary>
        /// The same AssessmentTables query without options, cached in its own field, so the two
        /// getters never hand back each other's reply.
        /// </summary>
        public JObject getAssessmentStructure(School school)
        {
            if (this.reset_assessment)
            {
                NameValueCollection nvc = new NameValueCollection();

                this.assessment_structure = Controller.Instance.ApiCall(school, "xod.1.AssessmentTables", nvc);

                this.reset_assessment = false;
            }

            return this.assessment_structure;
        }
        public override string Name()
        {
            return "PelteBex";
        }

        /// <summary>
        /// Together with VersionMinor and VersionBuild this reports version 1.4.13.
        /// </summary>
        public override int VersionMajor()
        {
            return 1;
        }

        public override int VersionMinor()
        {
            return 4;
        }

        public override int VersionBuild()
        {
            return 13;
        }

        public override FrogExtractorLibrary.ReleaseStatus ReleaseStatus()
        {
            return FrogExtractorLibrary.ReleaseStatus.Release;
        }

        /// <summary>
        /// Declares three settings; the keys passed to Custom are the ones ConnectionTest reads
        /// from the school's CustomSettings. The secret is marked for encrypted storage and the
        /// timetable class name flag is typed as a bool.
        /// </summary>
        public override List<FrogExtractorLibrary.Settings.Custom> CustomSettings()
        {
            List<FrogExtractorLibrary.Settings.Custom> custom_settings = new List<FrogExtractorLibrary.Settings.Custom>();

            FrogExtractorLibrary.Settings.Custom custom_setting_estab_id = new FrogExtractorLibrary.Settings.Custom("EstabId");

            custom_setting_estab_id.Description = "PelteBex Establishment ID";
            custom_setting_estab_id.Name = "Estab ID";

            custom_settings.Add(custom_setting_estab_id);

            FrogExtractorLibrary.Settings.Custom custom_setting_estab_secret = new FrogExtractorLibrary.Settings.Custom("EstabSecret");

            custom_setting_estab_secret.Description = "PelteBex Establishment Secret";
            custom_setting_estab_secret.Name = "Estab Secret";
            custom_setting_estab_secret.StoreEncrypted = true;

            custom_settings.Add(custom_setting_estab_secret);

            FrogExtractorLibrary.Settings.Custom custom_setting_timetable_class_name = new FrogExtractorLibrary.Settings.Custom("UseTimetableClassNames");

            custom_setting_timetable_class_name.Description = "Use Timetable Class Names";
            custom_setting_timetable_class_name.Name = "Use Timetable Class Names";
            custom_setting_timetable_class_name.DataType = typeof(System.Boolean);

            custom_settings.Add(custom_setting_timetable_class_name);

            return custom_settings;
        }

        /// <summary>
        /// Returns a School with no properties set; the settings argument is not read.
        /// </summary>
        public override FrogExtractorLibrary.Data.School SchoolInfo(FrogExtractorLibrary.Settings.School school)
        {
            return new FrogExtractorLibrary.Data.School
            {
            };
        }

        /// <summary>
        /// Each accessor returns that gateway type's singleton; the controller is handed over only
        /// when the singleton is first created.
        /// </summary>
        public override FrogExtractorLibrary.Gateways.AddressGateway Addresses()
        {
            return AddressGateway.Instance(this);
        }

        public override FrogExtractorLibrary.Gateways.AdminGateway Admin()
        {
            return AdminGateway.Instance(this);
        }

        public override FrogExtractorLibrary.Gateways.AssessmentGateway Assessment()
        {
            return AssessmentGateway.Instance(this);
        }

        public override FrogExtractorLibrary.Gateways.AttendanceGateway Attendance()
        {
            return AttendanceGateway.Instance(this);
        }

        public override FrogExtractorLibrary.Gateways.BehaviourGateway Behaviour()
        {
            return BehaviourGateway.Instance(this);
        }

        public override FrogExtractorLibrary.Gateways.UsersGateway Users()
        {
            return UsersGateway.Instance(this);
        }

        public override FrogExtractorLibrary.Gateways.GroupsGateway Groups()
        {
            return GroupsGateway.Instance(this);
        }

        public override FrogExtractorLibrary.Gateways.SubjectsGateway Subjects()
        {
            return SubjectsGateway.Instance(this);
        }

        public override FrogExtractorLibrary.Gateways.RoomsGateway Rooms()
        {
            return RoomsGateway.Instance(this);
        }

        public override FrogExtractorLibrary.Gateways.TimetablesGateway Timetables()
        {
            return TimetablesGateway.Instance(this);
        }

        public override FrogExtractorLibrary.Gateways.GradesetsGateway Gradesets()
        {
            return GradesetsGateway.Instance(this);
        }

        public override FrogExtractorLibrary.Gateways.DocumentsGateway Documents()
        {
            return DocumentsGateway.Instance(this);
        }

        public override FrogExtractorLibrary.Gateways.ExamTimetableGateway ExamTimetables()
        {
            return ExamTimetableGateway.Instance(this);
        }

    }
}
