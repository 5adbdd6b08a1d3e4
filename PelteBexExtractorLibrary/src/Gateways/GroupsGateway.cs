/*
 * Routes each kind of group request to the matching gateway in the Groups namespace, passing on
 * the controller held by this shared instance. It does no extraction itself. Because this gateway
 * is cached, the controller given on the first Instance call is the one every accessor forwards.
 */
using FrogExtractorLibrary.Gateways.Groups;

namespace PelteBexExtractorLibrary.Gateways
{
    public class GroupsGateway : FrogExtractorLibrary.Gateways.GroupsGateway
    {
        private static GroupsGateway instance;
        private Controller controller;

        private GroupsGateway(Controller controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// Only the first call constructs the gateway; its controller stays for every later call,
        /// whatever argument they pass.
        /// </summary>
        public static GroupsGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new GroupsGateway(controller);
            }

            return instance;
        }

        public override HouseGateway House()
        {
            return PelteBexExtractorLibrary.Gateways.Groups.HouseGateway.Instance(controller);
        }

        public override MembersGateway Members()
        {
            return PelteBexExtractorLibrary.Gateways.Groups.MembersGateway.Instance(controller);
        }

        public override OtherGateway Other()
        {
            return PelteBexExtractorLibrary.Gateways.Groups.OtherGateway.Instance(controller);
        }

        public override RegistrationGateway Registration()
        {
            return PelteBexExtractorLibrary.Gateways.Groups.RegistrationGateway.Instance(controller);
        }

        public override TeachingGateway Teaching()
        {
            return PelteBexExtractorLibrary.Gateways.Groups.TeachingGateway.Instance(controller);
        }

        public override YearGateway Year()
        {
            return PelteBexExtractorLibrary.Gateways.Groups.YearGateway.Instance(controller);
        }
    }
}
