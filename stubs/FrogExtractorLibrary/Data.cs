// Stand-in for the extractor host's library: the records a plug-in hands back, with the fields the
// plug-in fills. List fields start empty, since the plug-in adds to them.
using System;
using System.Collections.Generic;

namespace FrogExtractorLibrary.Data
{
    public class School
    {
    }

    public class Room
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
    }

    public class Subject
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
    }

    public class Gradeset
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}

namespace FrogExtractorLibrary.Data.Users
{
    public enum Gender
    {
        Unknown,
        Male,
        Female
    }

    public class Person
    {
        public string Id { get; set; }
        public string ChosenForename { get; set; }
        public string ChosenSurname { get; set; }
        public string LegalForename { get; set; }
        public string LegalSurname { get; set; }
    }

    public class Student : Person
    {
        public string Username { get; set; }
        public string EmailPrimary { get; set; }
        public string MiddleName { get; set; }
        public Gender Gender { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public DateTime? DateOfAdmission { get; set; }
        public string ClassRegistrationId { get; set; }
        public string CurrentYearId { get; set; }
        public int CurrentYearNumber { get; set; }
        public string CurrentYear { get; set; }
        public string AdmissionNumber { get; set; }
        public string UPN { get; set; }
        public string ULN { get; set; }
        public bool PupilPremium { get; set; }
        public bool EAL { get; set; }
        public bool FSM { get; set; }
        public bool GiftedAndTalented { get; set; }
        public bool ServiceChildren { get; set; }
        public bool InCare { get; set; }
        public bool SEN { get; set; }
        public string EthnicityCode { get; set; }
        public string Ethnicity { get; set; }
        public string HomeLanguage { get; set; }
        public string FirstLanguage { get; set; }
        public string Religion { get; set; }
        public string Nationality { get; set; }
    }

    public class Staff : Person
    {
        public string Title { get; set; }
        public string StaffCode { get; set; }
        public string Username { get; set; }
        public string MiddleName { get; set; }
        public Gender Gender { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public string EmailPrimary { get; set; }
    }

    public class Parent : Person
    {
        public string HomeEmail { get; set; }
        public string HomeTel { get; set; }
        public string HomeMobile { get; set; }
        public string WorkEmail { get; set; }
        public string WorkTel { get; set; }
    }
}

namespace FrogExtractorLibrary.Data.Users.Relationships
{
    public enum RelationshipType
    {
        UNKNOWN,
        MOTHER,
        FATHER,
        GUARDIAN,
        CARER,
        OTHER
    }

    public class Parents
    {
        public string Id { get; set; }
        public string ChildId { get; set; }
        public string ParentId { get; set; }
        public bool ParentalResponsibililty { get; set; }
        public RelationshipType RelationshipType { get; set; }
    }
}

namespace FrogExtractorLibrary.Data.Groups
{
    public class Group
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
    }

    public class House : Group
    {
    }

    /// <summary>
    /// A group that belongs to one year number.
    /// </summary>
    public class YearNumberedGroup : Group
    {
        public int Year { get; set; }
    }

    public class Year : YearNumberedGroup
    {
    }

    public class Registration : YearNumberedGroup
    {
        public List<string> TeacherIds { get; set; } = new List<string>();
    }

    public class Teaching : Group
    {
        public string SubjectId { get; set; }
        public List<string> TeacherIds { get; set; } = new List<string>();
    }
}

namespace FrogExtractorLibrary.Data.Groups.Members
{
    public class Member
    {
        public string GroupId { get; set; }
        public string UserId { get; set; }
    }

    public class House : Member
    {
    }

    public class Registration : Member
    {
    }

    public class Teaching : Member
    {
    }

    public class Year : Member
    {
    }
}

namespace FrogExtractorLibrary.Data.Timetables
{
    public class Day
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class Period
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string DayId { get; set; }
    }

    public class Instance
    {
        public string Id { get; set; }
        public string PeriodId { get; set; }
        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }
    }

    public class Lesson
    {
        public string Id { get; set; }
        public string PeriodId { get; set; }
        public string GroupId { get; set; }
        public string RoomId { get; set; }
        public List<string> TeacherIds { get; set; } = new List<string>();
    }
}

namespace FrogExtractorLibrary.Data.Gradesets
{
    public class Grade
    {
        public string Id { get; set; }
        public string GradesetHistoryId { get; set; }
        public string Description { get; set; }
        public double Value { get; set; }
        public string Label { get; set; }
        public int Order { get; set; }
    }

    public class History
    {
        public string Id { get; set; }
        public string GradesetId { get; set; }
    }
}

namespace FrogExtractorLibrary.Data.Assessment
{
    public enum AspecType
    {
        Unknown,
        Age,
        Comment,
        Decimal,
        Grade,
        Integer
    }

    public class Aspect
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string GradesetId { get; set; }
        public AspecType AspectType { get; set; }
    }

    public class Resultset
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class Result
    {
    }
}

namespace FrogExtractorLibrary.Data.Attendance
{
    public enum AMPM
    {
        AM,
        PM
    }

    /// <summary>
    /// The statistical meaning the DfE gives an attendance code.
    /// </summary>
    public enum StatisticalMeaning
    {
        Unknown,
        Present,
        ApprovedEducationalActivity,
        AuthorisedAbsence,
        UnauthorisedAbsence,
        AttendanceNotRequired
    }

    public class Code
    {
        public string Id { get; set; }
        public bool IsLesson { get; set; }
        public string Description { get; set; }
        public char Mark { get; set; }
        public string DFESDescription { get; set; }
        public StatisticalMeaning StatisticalCodeMeaning { get; set; }
    }

    public class AttendanceMark
    {
        public string Id { get; set; }
        public string StudentId { get; set; }
        public char Mark { get; set; }
    }

    public class Lesson : AttendanceMark
    {
        public string TimetableInstanceId { get; set; }
    }

    public class Registration : AttendanceMark
    {
        public AMPM AMPM { get; set; }
        public DateTime? Date { get; set; }
    }
}

namespace FrogExtractorLibrary.Data.Behaviours
{
    public class Incident
    {
        public string Id { get; set; }
        public List<string> StudentIds { get; set; } = new List<string>();
        public List<string> TeacherIds { get; set; } = new List<string>();
        public List<string> BehaviourTypes { get; set; } = new List<string>();
        public int Points { get; set; }
        public string Activity { get; set; }
        public string Description { get; set; }
        public DateTime? Date { get; set; }
        public string SubjectId { get; set; }
    }

    public class Positive : Incident
    {
    }

    public class Negative : Incident
    {
        public string Outcome { get; set; }
        public string Location { get; set; }
        public string Status { get; set; }
        public string Time { get; set; }
    }
}
