// Stand-in for the extractor host's library: the user gateways a plug-in derives from. Each public
// Has…()/Extract…() is the host's side and calls the plug-in's override.
using System;
using System.Collections.Generic;
using FrogExtractorLibrary.Data.Users;
using FrogExtractorLibrary.Settings;

namespace FrogExtractorLibrary.Gateways.Users
{
    public abstract class StudentsGateway
    {
        // Set by the plug-in when its pupils carry the field, so the host knows which to take.
        public bool include_pupilpremium;
        public bool include_eal;
        public bool include_freeschoolmeals;
        public bool include_isgifted;
        public bool include_servicechildren;
        public bool include_incare;
        public bool include_sen;
        public bool include_ethnicity;
        public bool include_home_language;
        public bool include_first_language;
        public bool include_religion;
        public bool include_nationality;

        public abstract Photos.StudentsGateway Photos();

        protected abstract bool _HasActive();
        protected abstract bool _HasDualReg();
        protected abstract bool _HasGuest();
        protected abstract bool _HasLeavers();
        protected abstract bool _HasPre();
        protected abstract List<Student> _ExtractActive(School school);
        protected abstract List<Student> _ExtractDualReg(School school);
        protected abstract List<Student> _ExtractGuest(School school);
        protected abstract List<Student> _ExtractLeavers(School school);
        protected abstract List<Student> _ExtractPre(School school);

        public bool HasActive() { return _HasActive(); }
        public bool HasDualReg() { return _HasDualReg(); }
        public bool HasGuest() { return _HasGuest(); }
        public bool HasLeavers() { return _HasLeavers(); }
        public bool HasPre() { return _HasPre(); }
        public List<Student> ExtractActive(School school) { return _ExtractActive(school); }
        public List<Student> ExtractDualReg(School school) { return _ExtractDualReg(school); }
        public List<Student> ExtractGuest(School school) { return _ExtractGuest(school); }
        public List<Student> ExtractLeavers(School school) { return _ExtractLeavers(school); }
        public List<Student> ExtractPre(School school) { return _ExtractPre(school); }
    }

    public abstract class StaffGateway
    {
        public abstract Photos.StaffGateway Photos();

        protected abstract bool _HasTeaching();
        protected abstract bool _HasNonTeaching();
        protected abstract bool _HasSupplyTeachers();
        protected abstract bool _HasPreAdminTeaching();
        protected abstract bool _HasPreAdminNonTeaching();
        protected abstract List<Staff> _ExtractTeaching(School school);
        protected abstract List<Staff> _ExtractNonTeaching(School school);
        protected abstract List<Staff> _ExtractSupplyTeachers(School school);
        protected abstract List<Staff> _ExtractPreAdminTeaching(School school);
        protected abstract List<Staff> _ExtractPreAdminNonTeaching(School school);

        public bool HasTeaching() { return _HasTeaching(); }
        public bool HasNonTeaching() { return _HasNonTeaching(); }
        public bool HasSupplyTeachers() { return _HasSupplyTeachers(); }
        public bool HasPreAdminTeaching() { return _HasPreAdminTeaching(); }
        public bool HasPreAdminNonTeaching() { return _HasPreAdminNonTeaching(); }
        public List<Staff> ExtractTeaching(School school) { return _ExtractTeaching(school); }
        public List<Staff> ExtractNonTeaching(School school) { return _ExtractNonTeaching(school); }
        public List<Staff> ExtractSupplyTeachers(School school) { return _ExtractSupplyTeachers(school); }
        public List<Staff> ExtractPreAdminTeaching(School school) { return _ExtractPreAdminTeaching(school); }
        public List<Staff> ExtractPreAdminNonTeaching(School school) { return _ExtractPreAdminNonTeaching(school); }
    }

    public abstract class ParentsGateway : Gateway
    {
        public abstract Relationships.ParentsGateway Relationships();

        protected abstract bool _HasPreAdmin();
        protected abstract bool _HasDualReg();
        protected abstract bool _HasGuest();
        protected abstract List<Parent> _ExtractParents(School school);
        protected abstract List<Parent> _ExtractPreAdminParents(School school);
        protected abstract List<Parent> _ExtractDualRegParents(School school);
        protected abstract List<Parent> _ExtractGuestParents(School school);

        public bool HasPreAdmin() { return _HasPreAdmin(); }
        public bool HasDualReg() { return _HasDualReg(); }
        public bool HasGuest() { return _HasGuest(); }
        public List<Parent> Extract(School school) { return _ExtractParents(school); }
        public List<Parent> ExtractPreAdmin(School school) { return _ExtractPreAdminParents(school); }
        public List<Parent> ExtractDualReg(School school) { return _ExtractDualRegParents(school); }
        public List<Parent> ExtractGuest(School school) { return _ExtractGuestParents(school); }
    }
}

namespace FrogExtractorLibrary.Gateways.Users.Relationships
{
    public abstract class ParentsGateway : Gateway<Data.Users.Relationships.Parents>
    {
        protected abstract bool _HasPreAdmin();
        protected abstract bool _HasDualReg();
        protected abstract bool _HasGuest();
        protected abstract List<Data.Users.Relationships.Parents> _ExtractPreAdmin(School school);
        protected abstract List<Data.Users.Relationships.Parents> _ExtractDualReg(School school);
        protected abstract List<Data.Users.Relationships.Parents> _ExtractGuest(School school);

        public bool HasPreAdmin() { return _HasPreAdmin(); }
        public bool HasDualReg() { return _HasDualReg(); }
        public bool HasGuest() { return _HasGuest(); }
        public List<Data.Users.Relationships.Parents> ExtractPreAdmin(School school) { return _ExtractPreAdmin(school); }
        public List<Data.Users.Relationships.Parents> ExtractDualReg(School school) { return _ExtractDualReg(school); }
        public List<Data.Users.Relationships.Parents> ExtractGuest(School school) { return _ExtractGuest(school); }

        /// <summary>
        /// The relationship's name in any case, such as "Mother"; a name outside the list is OTHER.
        /// </summary>
        protected Data.Users.Relationships.RelationshipType parseRelationshipType(string relationship)
        {
            Data.Users.Relationships.RelationshipType type;
            return Enum.TryParse((relationship ?? "").Trim(), true, out type) ? type : Data.Users.Relationships.RelationshipType.OTHER;
        }
    }
}

namespace FrogExtractorLibrary.Gateways.Users.Photos
{
    /// <summary>
    /// Photos by user Id, from the plug-in of the controller given.
    /// </summary>
    public abstract class PhotosGateway : Gateway
    {
        protected PhotosGateway(Controller controller)
        {
        }

        public abstract Dictionary<string, byte[]> _ExtractPhotosData(School school);
    }

    public abstract class StudentsGateway : PhotosGateway
    {
        protected StudentsGateway(Controller controller) : base(controller) { }
    }

    public abstract class StaffGateway : PhotosGateway
    {
        protected StaffGateway(Controller controller) : base(controller) { }
    }
}
