// Stand-in for the extractor host's library: the gateways a plug-in derives from. Each public Has…()
// and Extract…() is the host's side and calls the plug-in's override of the same name with "_".
using System;
using System.Collections.Generic;
using FrogExtractorLibrary.Settings;

namespace FrogExtractorLibrary.Gateways
{
    public abstract class Gateway
    {
        protected abstract bool _Has();

        public bool Has() { return _Has(); }
    }

    public abstract class Gateway<T> : Gateway
    {
        protected abstract List<T> _Extract(School school);

        public List<T> Extract(School school) { return _Extract(school); }
    }

    /// <summary>
    /// Records taken over a range of dates, or over the latest days the plug-in chooses.
    /// </summary>
    public abstract class DatedGateway<T>
    {
        protected abstract bool _HasByDates();
        protected abstract bool _HasLatest();
        protected abstract List<T> _ExtractByDates(School school, DateTime from, DateTime to);

        protected virtual List<T> _ExtractLatest(School school)
        {
            throw new NotSupportedException();
        }

        public bool HasByDates() { return _HasByDates(); }
        public bool HasLatest() { return _HasLatest(); }
        public List<T> ExtractByDates(School school, DateTime from, DateTime to) { return _ExtractByDates(school, from, to); }
        public List<T> ExtractLatest(School school) { return _ExtractLatest(school); }
    }

    public abstract class AddressGateway : Gateway
    {
    }

    public abstract class ExamTimetableGateway : Gateway
    {
    }

    public abstract class RoomsGateway : Gateway<Data.Room>
    {
    }

    public abstract class AdminGateway
    {
        public abstract Admin.AcademicYearsGateway AcademicYears();
    }

    public abstract class AssessmentGateway
    {
        public abstract Assessment.AspectsGateway Aspects();
        public abstract Assessment.GroupsGateway Groups();
        public abstract Assessment.ResultsGateway Results();
        public abstract Assessment.ResultsetsGateway Resultsets();
        public abstract Assessment.DocumentsGateway Documents();
    }

    public abstract class AttendanceGateway
    {
        public abstract Attendance.CodesGateway Codes();
        public abstract Attendance.LessonsGateway Lessons();
        public abstract Attendance.RegistrationsGateway Registrations();
    }

    public abstract class BehaviourGateway
    {
        public abstract Behaviour.DetentionsGateway Detentions();
        public abstract Behaviour.NegativeGateway Negative();
        public abstract Behaviour.PositiveGateway Positive();
    }

    public abstract class DocumentsGateway : Gateway
    {
        protected abstract bool _HasByStudents();

        public bool HasByStudents() { return _HasByStudents(); }

        public abstract Documents.CategoriesGateway Categories();
    }

    public abstract class GradesetsGateway : Gateway<Data.Gradeset>
    {
        public abstract Gradesets.GradesGateway Grades();
        public abstract Gradesets.HistoryGateway History();
    }

    public abstract class GroupsGateway
    {
        public abstract Groups.HouseGateway House();
        public abstract Groups.MembersGateway Members();
        public abstract Groups.OtherGateway Other();
        public abstract Groups.RegistrationGateway Registration();
        public abstract Groups.TeachingGateway Teaching();
        public abstract Groups.YearGateway Year();
    }

    public abstract class SubjectsGateway
    {
        protected abstract bool _HasActive();
        protected abstract bool _HasFull();
        protected abstract List<Data.Subject> _ExtractActive(School school);
        protected abstract List<Data.Subject> _ExtractFull(School school);

        public bool HasActive() { return _HasActive(); }
        public bool HasFull() { return _HasFull(); }
        public List<Data.Subject> ExtractActive(School school) { return _ExtractActive(school); }
        public List<Data.Subject> ExtractFull(School school) { return _ExtractFull(school); }
    }

    public abstract class TimetablesGateway
    {
        public abstract Timetables.DaysGateway Days();
        public abstract Timetables.InstanceGateway Instances();
        public abstract Timetables.LessonsGateway Lessons();
        public abstract Timetables.PeriodsGateway Periods();
    }

    public abstract class UsersGateway
    {
        public abstract Users.ParentsGateway Parents();
        public abstract Users.StaffGateway Staff();
        public abstract Users.StudentsGateway Students();

        /// <summary>
        /// "M" or "Male" and "F" or "Female", in any case; anything else is Unknown.
        /// </summary>
        public Data.Users.Gender parseGender(string gender)
        {
            switch ((gender ?? "").Trim().ToUpperInvariant())
            {
                case "M":
                case "MALE":
                    return Data.Users.Gender.Male;
                case "F":
                case "FEMALE":
                    return Data.Users.Gender.Female;
                default:
                    return Data.Users.Gender.Unknown;
            }
        }
    }
}

namespace FrogExtractorLibrary.Gateways.Admin
{
    public abstract class AcademicYearsGateway : Gateway
    {
    }
}

namespace FrogExtractorLibrary.Gateways.Assessment
{
    public abstract class AspectsGateway : Gateway<Data.Assessment.Aspect>
    {
    }

    public abstract class GroupsGateway : Gateway
    {
    }

    public abstract class DocumentsGateway : Gateway
    {
    }

    public abstract class ResultsetsGateway : Gateway<Data.Assessment.Resultset>
    {
    }

    public abstract class ResultsGateway : DatedGateway<Data.Assessment.Result>
    {
    }
}

namespace FrogExtractorLibrary.Gateways.Attendance
{
    public abstract class LessonsGateway : DatedGateway<Data.Attendance.Lesson>
    {
    }

    public abstract class RegistrationsGateway : DatedGateway<Data.Attendance.Registration>
    {
        protected abstract bool _HasSummary();

        public bool HasSummary() { return _HasSummary(); }
    }

    public abstract class CodesGateway
    {
        protected abstract bool _HasRegistration();
        protected abstract bool _HasLesson();
        protected abstract List<Data.Attendance.Code> _ExtractRegistration(School school);
        protected abstract List<Data.Attendance.Code> _ExtractLesson(School school);

        public bool HasRegistration() { return _HasRegistration(); }
        public bool HasLesson() { return _HasLesson(); }
        public List<Data.Attendance.Code> ExtractRegistration(School school) { return _ExtractRegistration(school); }
        public List<Data.Attendance.Code> ExtractLesson(School school) { return _ExtractLesson(school); }

        private static readonly Dictionary<char, string> dfesMeanings = new Dictionary<char, string>
        {
            { '/', "Present (AM)" },
            { '\\', "Present (PM)" },
            { 'B', "Educated off site" },
            { 'C', "Other authorised circumstances" },
            { 'D', "Dual registration" },
            { 'E', "Excluded" },
            { 'G', "Holiday not authorised" },
            { 'H', "Holiday authorised" },
            { 'I', "Illness" },
            { 'J', "Interview" },
            { 'L', "Late before registers closed" },
            { 'M', "Medical or dental appointment" },
            { 'N', "No reason yet provided" },
            { 'O', "Unauthorised absence" },
            { 'P', "Approved sporting activity" },
            { 'R', "Religious observance" },
            { 'S', "Study leave" },
            { 'T', "Traveller absence" },
            { 'U', "Late after registers closed" },
            { 'V', "Educational visit or trip" },
            { 'W', "Work experience" },
            { 'X', "Not required to be in school" },
            { 'Y', "Unable to attend due to exceptional circumstances" },
            { 'Z', "Pupil not on roll" },
            { '#', "Planned whole or partial school closure" },
        };

        /// <summary>
        /// The DfE's description of an attendance mark, or empty for a mark it doesn't define.
        /// </summary>
        protected string DFESMeaning(char mark)
        {
            string meaning;
            return dfesMeanings.TryGetValue(char.ToUpperInvariant(mark), out meaning) ? meaning : string.Empty;
        }

        /// <summary>
        /// Reads a meaning such as "Unauthorised Absence" or "Attendance not required", in any case
        /// and spacing.
        /// </summary>
        protected Data.Attendance.StatisticalMeaning ParseStatisticalMeaning(string meaning)
        {
            string m = (meaning ?? "").Replace(" ", "").ToLowerInvariant();
            if (m.Contains("unauthorised")) return Data.Attendance.StatisticalMeaning.UnauthorisedAbsence;
            if (m.Contains("authorised")) return Data.Attendance.StatisticalMeaning.AuthorisedAbsence;
            if (m.Contains("approved")) return Data.Attendance.StatisticalMeaning.ApprovedEducationalActivity;
            if (m.Contains("notrequired")) return Data.Attendance.StatisticalMeaning.AttendanceNotRequired;
            if (m.Contains("present")) return Data.Attendance.StatisticalMeaning.Present;
            return Data.Attendance.StatisticalMeaning.Unknown;
        }
    }
}

namespace FrogExtractorLibrary.Gateways.Behaviour
{
    public abstract class DetentionsGateway : Gateway
    {
    }

    public abstract class NegativeGateway : DatedGateway<Data.Behaviours.Negative>
    {
    }

    public abstract class PositiveGateway : DatedGateway<Data.Behaviours.Positive>
    {
    }
}

namespace FrogExtractorLibrary.Gateways.Documents
{
    public abstract class CategoriesGateway : Gateway
    {
    }
}

namespace FrogExtractorLibrary.Gateways.Gradesets
{
    public abstract class GradesGateway : Gateway<Data.Gradesets.Grade>
    {
    }

    public abstract class HistoryGateway : Gateway<Data.Gradesets.History>
    {
    }
}

namespace FrogExtractorLibrary.Gateways.Groups
{
    public abstract class HouseGateway : Gateway<Data.Groups.House>
    {
    }

    public abstract class OtherGateway : Gateway
    {
    }

    public abstract class RegistrationGateway : Gateway<Data.Groups.Registration>
    {
    }

    public abstract class TeachingGateway : Gateway<Data.Groups.Teaching>
    {
    }

    public abstract class YearGateway : Gateway<Data.Groups.Year>
    {
        /// <summary>
        /// The first number of one or two digits standing on its own in a group name: "Year 11",
        /// "11B" and "X Test 11 Test C1 Test 2016/2017" give 11; a name without one gives 0.
        /// </summary>
        public int ParseYearFromString(string name)
        {
            var match = System.Text.RegularExpressions.Regex.Match(name ?? "", @"(?<![0-9])([0-9]{1,2})(?![0-9])");
            return match.Success ? int.Parse(match.Groups[1].Value) : 0;
        }
    }

    public abstract class MembersGateway
    {
        public abstract Members.HouseGateway House();
        public abstract Members.OtherGateway Other();
        public abstract Members.RegistrationGateway Registration();
        public abstract Members.TeachingGateway Teaching();
        public abstract Members.YearGateway Year();
    }
}

namespace FrogExtractorLibrary.Gateways.Groups.Members
{
    public abstract class HouseGateway : Gateway<Data.Groups.Members.House>
    {
    }

    public abstract class OtherGateway : Gateway
    {
    }

    public abstract class RegistrationGateway : Gateway<Data.Groups.Members.Registration>
    {
    }

    public abstract class TeachingGateway : Gateway<Data.Groups.Members.Teaching>
    {
    }

    public abstract class YearGateway : Gateway<Data.Groups.Members.Year>
    {
    }
}

namespace FrogExtractorLibrary.Gateways.Timetables
{
    public abstract class DaysGateway : Gateway<Data.Timetables.Day>
    {
    }

    public abstract class InstanceGateway : Gateway<Data.Timetables.Instance>
    {
    }

    public abstract class LessonsGateway : Gateway<Data.Timetables.Lesson>
    {
    }

    public abstract class PeriodsGateway : Gateway<Data.Timetables.Period>
    {
    }
}
