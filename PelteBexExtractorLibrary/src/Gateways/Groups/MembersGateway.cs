/*
 * Collects the five membership gateways behind one shared object. Each accessor returns the single
 * instance for its kind and hands on the controller this gateway was created with. Each member
 * gateway keeps the controller from its own first Instance call, so one already created elsewhere
 * keeps its earlier controller.
 */
using FrogExtractorLibrary.Data;
using FrogExtractorLibrary.Data.Groups;

using FrogExtractorLibrary.Gateways.Groups.Members;
using FrogExtractorLibrary.Settings;

namespace PelteBexExtractorLibrary.Gateways.Groups
{
    public class MembersGateway : FrogExtractorLibrary.Gateways.Groups.MembersGateway
    {
        // Singleton
        private static MembersGateway instance;
        private Controller controller;
        private MembersGateway(Controller controller) { this.controller = controller; }
        public static MembersGateway Instance(Controller controller)
        {
            if (instance == null)
                instance = new MembersGateway(controller);
            return instance;
        }

        /// <summary>
        /// The return types are the base-library gateways, so callers get these overrides without
        /// naming this library's classes.
        /// </summary>
        public override FrogExtractorLibrary.Gateways.Groups.Members.HouseGateway House() { return Members.HouseGateway.Instance(controller); }
        public override FrogExtractorLibrary.Gateways.Groups.Members.OtherGateway Other() { return Members.OtherGateway.Instance(controller); }
        public override FrogExtractorLibrary.Gateways.Groups.Members.RegistrationGateway Registration() { return Members.RegistrationGateway.Instance(controller); }
        public override FrogExtractorLibrary.Gateways.Groups.Members.TeachingGateway Teaching() { return Members.TeachingGateway.Instance(controller); }
        public override FrogExtractorLibrary.Gateways.Groups.Members.YearGateway Year() { return Members.YearGateway.Instance(controller); }
    }
}
