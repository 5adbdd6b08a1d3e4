// Stand-in for the extractor host's library: the controller a plug-in derives from.
using System;
using System.Collections.Generic;

namespace FrogExtractorLibrary
{
    public enum ReleaseStatus
    {
        Release
    }

    /// <summary>
    /// What a plug-in offers the host. The host calls ConnectionTest first and reads
    /// ConnectionError when it fails.
    /// </summary>
    public abstract class Controller
    {
        protected Exception connectionError;

        public Exception ConnectionError
        {
            get { return connectionError; }
        }

        public abstract bool ConnectionTest(Settings.School school);
        public abstract string OAuthPublicKey();
        public abstract string OAuthSecretKey();
        public abstract string Name();
        public abstract int VersionMajor();
        public abstract int VersionMinor();
        public abstract int VersionBuild();
        public abstract ReleaseStatus ReleaseStatus();
        public abstract List<Settings.Custom> CustomSettings();
        public abstract Data.School SchoolInfo(Settings.School school);
        public abstract Gateways.AddressGateway Addresses();
        public abstract Gateways.AdminGateway Admin();
        public abstract Gateways.AssessmentGateway Assessment();
        public abstract Gateways.AttendanceGateway Attendance();
        public abstract Gateways.BehaviourGateway Behaviour();
        public abstract Gateways.UsersGateway Users();
        public abstract Gateways.GroupsGateway Groups();
        public abstract Gateways.SubjectsGateway Subjects();
        public abstract Gateways.RoomsGateway Rooms();
        public abstract Gateways.TimetablesGateway Timetables();
        public abstract Gateways.GradesetsGateway Gradesets();
        public abstract Gateways.DocumentsGateway Documents();
        public abstract Gateways.ExamTimetableGateway ExamTimetables();
    }
}
