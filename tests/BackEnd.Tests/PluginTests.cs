/*
 * Drives the plug-in's Controller through each extractor against a local server holding school
 * data, checking the records each Extract call builds from the service's rows. The constructor
 * runs before every test: it fills the school's custom settings, points client settings at the
 * school server through the shared Servers fixture, and requires a successful connection test,
 * since MIS detection and every extractor rely on it. xUnit makes a new class instance, and so a
 * new School, for each test, while Controller.Instance is shared; a test that switches servers is
 * undone by the next test's constructor.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using FrogExtractorLibrary.Data.Attendance;
using FrogExtractorLibrary.Data.Users;
using FrogExtractorLibrary.Data.Users.Relationships;
using Newtonsoft.Json.Linq;
using PelteBexExtractorLibrary;
using Xunit;
using School = FrogExtractorLibrary.Settings.School;

namespace BackEnd.Tests
{
    /// <summary>
    /// The plug-in's jobs as the host runs them: Controller.Instance after its connection test,
    /// against the stand-in serving the shipped school.
    /// </summary>
    [Collection("xod")]
    public class PluginTests
    {
        /// <summary>
        /// Shared fixture of the xod collection; its Use call decides which server the clients made
        /// afterwards reach.
        /// </summary>
        private readonly Servers servers;
        /// <summary>
        /// A single shared instance, so MIS and ConnectionError reflect whichever ConnectionTest
        /// ran last.
        /// </summary>
        private readonly Controller controller = Controller.Instance;
        /// <summary>
        /// New for each test, so a setting that one test changes does not reach the others.
        /// </summary>
        private readonly School school = new School();
        /// <summary>
        /// Date window passed to every by-date extract below; the expected rows fall inside it.
        /// </summary>
        private static readonly DateTime From = new DateTime(2026, 12, 1), To = new DateTime(2026, 12, 11);

        public PluginTests(Servers servers)
        {
            this.servers = servers;
            // EstabId and EstabSecret are the credentials ConnectionTest signs in with.
            school.CustomSettings["EstabId"] = "3001234";
            school.CustomSettings["EstabSecret"] = "hillside-secret";
            // With this True, teaching groups take timetable class names; setting it False gives
            // the class code instead.
            school.CustomSettings["UseTimetableClassNames"] = "True";
            // Has to come before ConnectionTest so the controller connects to the school server
            // rather than one a previous test selected.
            servers.Use(servers.School);
            // Every test assumes a connected controller, so a failed connection stops the test
            // here, in construction.
            Assert.True(controller.ConnectionTest(school));
        }

        [Fact]
        public void P1_ConnectionTestReadsTheMisAndRefusesAWrongSecret()
        {
            // ConnectionTest records the MIS that the service reports.
            Assert.Equal("sims", controller.MIS);
            school.CustomSettings["EstabSecret"] = "wrong";
            // Both a wrong secret and a missing secret make ConnectionTest return false rather
            // than throw; the HTTP status appears in ConnectionError's message.
            Assert.False(controller.ConnectionTest(school));
            Assert.Contains("401", controller.ConnectionError.Message);
            school.CustomSettings.Remove("EstabSecret");
            Assert.False(controller.ConnectionTest(school));
        }

        [Fact]
        public void P2_DescribesThePlugIn()
        {
            // Name, the three version parts and the release status make up the display string.
            Assert.Equal("PelteBex 1.4.13 Release", $"{controller.Name()} {controller.VersionMajor()}.{controller.VersionMinor()}.{controller.VersionBuild()} {controller.ReleaseStatus()}");
            var settings = controller.CustomSettings();
            // Settings come in a fixed order that the index checks rely on: the secret is stored
            // encrypted and the timetable flag is typed bool.
            Assert.Equal(new[] { "EstabId", "EstabSecret", "UseTimetableClassNames" }, settings.Select(s => s.Key));
            Assert.True(settings[1].StoreEncrypted);
            Assert.Equal(typeof(bool), settings[2].DataType);
            Assert.NotEmpty(controller.OAuthPublicKey() + controller.OAuthSecretKey());
            Assert.NotNull(controller.SchoolInfo(school));
        }

        [Fact]
        public void P3_ExtractsStudents()
        {
            var students = controller.Users().Students();
            // S1's username row comes twice; the usernames after it are still read.
            var active = students.ExtractActive(school);
            // Only active students; the third has no username or email row, so both map to empty
            // strings rather than null.
            Assert.Equal(new[] { "S1", "S2", "S3" }, active.Select(s => s.Id));
            Assert.Equal(new[] { "aadams", "bbrown", "" }, active.Select(s => s.Username));
            Assert.Equal(new[] { "amy.adams@pupils.hillside.example", "ben.brown@pupils.hillside.example", "" }, active.Select(s => s.EmailPrimary));
            Assert.Equal("Adams", active[0].LegalSurname);
            Assert.Equal("Ben", active[1].ChosenForename);
            // With SENProvisions off, only the third student counts as SEN; turning it on below
            // also marks the second, so provisions count only under that setting.
            Assert.Equal(new[] { false, false, true }, active.Select(s => s.SEN));
            Assert.Equal(9, active[0].CurrentYearNumber);
            Assert.Equal(Gender.Female, active[0].Gender);
            Assert.True(active[0].PupilPremium && active[0].FSM && !active[0].EAL && active[2].GiftedAndTalented);
            // The students extractor reports which optional fields it includes.
            Assert.True(students.include_pupilpremium && students.include_sen && students.include_isgifted && students.include_ethnicity);
            // Dual-registered, guest and pre-admission students come from separate extracts, with
            // one of each in this data.
            Assert.Equal("S4", students.ExtractDualReg(school).Single().Id);
            Assert.Equal("S5", students.ExtractGuest(school).Single().Id);
            Assert.Equal("S6", students.ExtractPre(school).Single().Id);

            // SENProvisions lives in the school's basic settings, not in the custom settings, and
            // takes effect on the next Extract.
            school.Settings.Basic.Users.Students.SENProvisions = true;
            Assert.True(students.ExtractActive(school)[1].SEN);
        }

        [Fact]
        public void P4_ExtractsTeachingAndOtherStaff()
        {
            // T1's username row comes twice; the usernames after it are still read.
            var teaching = controller.Users().Staff().ExtractTeaching(school);
            // The second teacher has no username row, so Username is an empty string.
            Assert.Equal(new[] { "T1", "T2" }, teaching.Select(s => s.Id));
            Assert.Equal(new[] { "tgreen", "" }, teaching.Select(s => s.Username));
            Assert.Equal("Marcus", teaching[1].LegalForename);
            // Single fails the test unless there is exactly one non-teaching staff member.
            var other = controller.Users().Staff().ExtractNonTeaching(school).Single();
            Assert.Equal("ljones", other.Username);
            Assert.Equal("office@hillside.example", other.EmailPrimary);
        }

        [Fact]
        public void P5_ExtractsParentsAndTheirRelationships()
        {
            var parents = controller.Users().Parents();
            var extracted = parents.Extract(school);
            Assert.Equal(new[] { "C1", "C2" }, extracted.Select(p => p.Id));
            // For this contact the chosen and legal names come out identical.
            Assert.Equal("Bob and Jo Brown and Bell|Bob and Jo Brown and Bell", $"{extracted[1].ChosenForename} {extracted[1].ChosenSurname}|{extracted[1].LegalForename} {extracted[1].LegalSurname}");
            var links = parents.Relationships().Extract(school);
            // Each link holds child Id, contact Id and an upper-case relationship type, and every
            // link here carries parental responsibility.
            Assert.Equal(new[] { "S1:C1:MOTHER", "S2:C2:FATHER" }, links.Select(l => $"{l.ChildId}:{l.ParentId}:{l.RelationshipType}"));
            Assert.All(links, l => Assert.True(l.ParentalResponsibililty));
        }

        [Fact]
        public void P6_ExtractsGroups()
        {
            var groups = controller.Groups();
            Assert.Equal(new[] { "Red House", "Blue House" }, groups.House().Extract(school).Select(h => h.Name));
            var registration = groups.Registration().Extract(school);
            // Registration groups carry their year number and the Ids of their teachers.
            Assert.Equal(new[] { "9A:9:T1", "10B:10:T2" }, registration.Select(r => $"{r.Name}:{r.Year}:{string.Join(",", r.TeacherIds)}"));
            Assert.Equal(new[] { "Year 9:9", "Year 10:10" }, groups.Year().Extract(school).Select(y => $"{y.Name}:{y.Year}"));

            var teaching = groups.Teaching().Extract(school);
            // With timetable class names on, teaching groups get descriptive names and list every
            // teacher, T3 before T1 for the first group.
            Assert.Equal(new[] { "Maths 9A:SUB1:T3,T1", "English 10B:SUB2:T2" }, teaching.Select(t => $"{t.Name}:{t.SubjectId}:{string.Join(",", t.TeacherIds)}"));
            // Changing the custom setting takes effect on the next Extract without reconnecting,
            // and the name becomes the class code.
            school.CustomSettings["UseTimetableClassNames"] = "False";
            Assert.Equal("9A/Ma1", groups.Teaching().Extract(school)[0].Name);
        }

        [Fact]
        public void P7_ExtractsGroupMembersWithTheIdFallbacks()
        {
            // A member with no group Id of either kind is dropped.
            var members = controller.Groups().Members();
            // Each membership maps to a group Id and a user Id; per the note above, a member with
            // no group Id is left out.
            Assert.Equal(new[] { "G1:S1", "G2:S2" }, members.House().Extract(school).Select(m => m.GroupId + ":" + m.UserId));
            Assert.Equal(new[] { "G10:S1", "G10:S2", "G11:S3" }, members.Registration().Extract(school).Select(m => m.GroupId + ":" + m.UserId));
            Assert.Equal(new[] { "G20:S1", "G20:S2", "G21:S3" }, members.Year().Extract(school).Select(m => m.GroupId + ":" + m.UserId));
            Assert.Equal(new[] { "G30:S1", "G30:S2", "G31:S3" }, members.Teaching().Extract(school).Select(m => m.GroupId + ":" + m.UserId));
        }

        [Fact]
        public void P8_ExtractsSubjectsAndRooms()
        {
            // Only active subjects, each given as Id and short code.
            Assert.Equal(new[] { "SUB1:Ma", "SUB2:En" }, controller.Subjects().ExtractActive(school).Select(s => s.Id + ":" + s.Code));
            Assert.Equal(new[] { "RM1:Maths 1", "RM2:English 1" }, controller.Rooms().Extract(school).Select(r => r.Id + ":" + r.Name));
        }

        [Fact]
        public void P9_ExtractsTheTimetable()
        {
            var timetables = controller.Timetables();
            // Periods point to their day through DayId, and timetable instances point to their
            // period.
            Assert.Equal(new[] { "D1:Monday", "D2:Tuesday" }, timetables.Days().Extract(school).Select(d => d.Id + ":" + d.Name));
            Assert.Equal(new[] { "E1:D1", "E2:D2" }, timetables.Periods().Extract(school).Select(p => p.Id + ":" + p.DayId));
            var instance = timetables.Instances().Extract(school)[0];
            Assert.Equal("TP1:E1", instance.Id + ":" + instance.PeriodId);
            // An instance's Start combines its date with its period's start time, 09:00 here.
            Assert.Equal(new DateTime(2026, 12, 7, 9, 0, 0), instance.Start);
            // Each lesson joins a period, a group, a room and its teachers.
            Assert.Equal(new[] { "L1:E1:G30:RM1:T1", "L2:E2:G31:E1:T2" }, timetables.Lessons().Extract(school).Select(l => $"{l.Id}:{l.PeriodId}:{l.GroupId}:{l.RoomId}:{string.Join(",", l.TeacherIds)}"));
        }

        [Fact]
        public void P10_ExtractsGradesetsGradesAndHistory()
        {
            var gradesets = controller.Gradesets();
            Assert.Equal("GS1:Numeric GCSE grades", gradesets.Extract(school).Select(g => g.Id + ":" + g.Description).Single());
            // Grades report label, numeric value and order, with U valued 0 and ordered last.
            Assert.Equal(new[] { "9:9:1", "U:0:10" }, gradesets.Grades().Extract(school).Select(g => $"{g.Label}:{g.Value}:{g.Order}"));
            Assert.Equal("GH1:GS1", gradesets.History().Extract(school).Select(h => h.Id + ":" + h.GradesetId).Single());
        }

        [Fact]
        public void P11_ExtractsAssessment()
        {
            var assessment = controller.Assessment();
            // Grade aspects carry a gradeset Id; Age and Decimal aspects have none, which prints
            // as empty.
            Assert.Equal(new[] { "Grade:GS1", "Age:", "Decimal:" }, assessment.Aspects().Extract(school).Select(a => $"{a.AspectType}:{a.GradesetId}"));
            Assert.Equal("RS1", assessment.Resultsets().Extract(school).Single().Id);
            // One call a registration group, for its students; the results are asked for over the dates.
            Assert.Equal(1, assessment.Results().ExtractByDates(school, From, To).Count);
            Assert.Empty(assessment.Results().ExtractByDates(school, new DateTime(2026, 10, 1), new DateTime(2026, 10, 31)));
            // ExtractLatest needs no dates.
            Assert.NotNull(assessment.Results().ExtractLatest(school));
        }

        [Fact]
        public void P12_ExtractsAttendance()
        {
            var attendance = controller.Attendance();
            var codes = attendance.Codes().ExtractRegistration(school);
            // Registration codes map each mark to its statistical meaning, and DFESDescription
            // holds the longer description.
            Assert.Equal(new[] { "/:Present", "I:AuthorisedAbsence", "O:UnauthorisedAbsence" }, codes.Select(c => $"{c.Mark}:{c.StatisticalCodeMeaning}"));
            Assert.Equal("Illness", codes[1].DFESDescription);
            // Every lesson code is flagged IsLesson.
            Assert.All(attendance.Codes().ExtractLesson(school), c => Assert.True(c.IsLesson));

            // Each lesson mark ties a student and mark to a timetable instance.
            Assert.Equal(new[] { "AM1:S1:/:TP1", "AM2:S2:O:TP1", "AM3:S3:/:TP2" },
                attendance.Lessons().ExtractByDates(school, From, To).Select(l => $"{l.Id}:{l.StudentId}:{l.Mark}:{l.TimetableInstanceId}"));
            // Session marks other than AM and PM, in any case, are dropped.
            Assert.Equal(new[] { "RM1:AM:2026-12-07", "RM2:PM:2026-12-07", "RM3:AM:2026-12-08" },
                attendance.Registrations().ExtractByDates(school, From, To).Select(r => $"{r.Id}:{r.AMPM}:{r.Date:yyyy-MM-dd}"));
            // As with results, the latest registrations can be read without dates.
            Assert.NotNull(attendance.Registrations().ExtractLatest(school));
        }

        [Fact]
        public void P13_ExtractsBehaviourByDates()
        {
            var negative = controller.Behaviour().Negative().ExtractByDates(school, From, To).Single();
            // A negative incident carries negative points, an outcome, one behaviour type and the
            // time of day as hours and minutes.
            Assert.Equal("B1:S2:T1:-2:Detention:Disruption:09:30", $"{negative.Id}:{string.Join(",", negative.StudentIds)}:{string.Join(",", negative.TeacherIds)}:{negative.Points}:{negative.Outcome}:{negative.BehaviourTypes.Single()}:{negative.Time}");
            var positive = controller.Behaviour().Positive().ExtractByDates(school, From, To).Single();
            // A positive incident can name several students, and it carries a subject Id.
            Assert.Equal("B2:S1,S3:T2:3:SUB2", $"{positive.Id}:{string.Join(",", positive.StudentIds)}:{string.Join(",", positive.TeacherIds)}:{positive.Points}:{positive.SubjectId}");
        }

        [Fact]
        public void P14_ReportsWhatTheSourceDoesNotOffer()
        {
            // Each Has method tells the host whether the source offers that extract; every one
            // listed here must report false.
            var offered = new[]
            {
                controller.Addresses().Has(), controller.Admin().AcademicYears().Has(), controller.Documents().Has(),
                controller.Documents().HasByStudents(), controller.Documents().Categories().Has(), controller.ExamTimetables().Has(),
                controller.Behaviour().Detentions().Has(), controller.Behaviour().Negative().HasLatest(), controller.Assessment().Groups().Has(),
                controller.Assessment().Documents().Has(), controller.Groups().Other().Has(), controller.Groups().Members().Other().Has(),
                controller.Users().Students().Photos().Has(), controller.Users().Staff().Photos().Has(), controller.Users().Students().HasLeavers(),
                controller.Users().Staff().HasSupplyTeachers(), controller.Users().Staff().HasPreAdminTeaching(), controller.Users().Parents().HasPreAdmin(),
                controller.Users().Parents().Relationships().HasGuest(), controller.Subjects().HasFull(), controller.Attendance().Registrations().HasSummary(),
            };
            Assert.All(offered, Assert.False);
        }

        [Fact]
        public void ApiCallNew_FollowsEveryPageAndLeavesTheCallersParameters()
        {
            // Switches the shared settings to the small server, which pages two rows at a time,
            // and reconnects with its own credentials; the next constructor switches back.
            servers.Use(servers.Small);
            school.CustomSettings["EstabId"] = "100";
            school.CustomSettings["EstabSecret"] = "s3cret";
            Assert.True(controller.ConnectionTest(school));
            Assert.Equal("isams", controller.MIS);
            var nvc = new NameValueCollection();
            // ApiCallNew follows every page, so five students across pages of two come back
            // together; their order is not fixed, hence the OrderBy.
            var rows = controller.ApiCallNew(school, "xod.1.Students", nvc, "Students");
            Assert.Equal(new[] { "S1", "S2", "S3", "S4", "S5" }, rows.Select(r => (string)r["Id"]).OrderBy(id => id));
            // The paging parameter is not left behind in the caller's collection.
            Assert.Null(nvc["page"]);
            // An unknown query name surfaces as an exception carrying the service's message.
            Assert.Equal("No such query: nope", Assert.ThrowsAny<Exception>(() => controller.ApiCall(school, "nope")).Message);
        }

        [Fact]
        public void ParseBool_ReadsLooseFlags()
        {
            var token = JObject.Parse("{\"i\":-1,\"z\":0,\"b\":true,\"y\":\"Yes\",\"t\":\"T\",\"n\":\"no\",\"m\":\"-1\",\"null\":null,\"x\":\"maybe\",\"d\":1.5}");
            // -1, true, "Yes" and "T" read as true; 0, "no", the string "-1" and JSON null read as
            // false.
            Assert.Equal(new[] { true, false, true, true, true, false, false, false }, new[] { "i", "z", "b", "y", "t", "n", "m", "null" }.Select(k => controller.parseBool(token, k)));
            // Unrecognised text and a fractional number throw a plain Exception, while a missing
            // key throws NullReferenceException.
            Assert.Throws<Exception>(() => controller.parseBool(token, "x"));
            Assert.Throws<Exception>(() => controller.parseBool(token, "d"));
            Assert.Throws<NullReferenceException>(() => controller.parseBool(token, "missing"));
        }
    }
}
