/*
 * Entry point to the user gateways: each accessor returns the shared parents, staff or students
 * gateway, built with the controller this instance holds. This gateway is a lazily created single
 * instance, so the controller from the first Instance call is the one passed on.
 */
using FrogExtractorLibrary.Gateways.Users;

namespace PelteBexExtractorLibrary.Gateways
{
    public class UsersGateway : FrogExtractorLibrary.Gateways.UsersGateway
    {
        private static UsersGateway instance;
        private Controller controller;

        private UsersGateway(Controller controller)
        {
            this.controller = controller;
        }

        public static UsersGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new UsersGateway(controller);
            }

            return instance;
        }

        public override ParentsGateway Parents()
        {
            return PelteBexExtractorLibrary.Gateways.Users.ParentsGateway.Instance(controller);
        }

        public override StaffGateway Staff()
        {
            return PelteBexExtractorLibrary.Gateways.Users.StaffGateway.Instance(controller);
        }

        public override StudentsGateway Students()
        {
            return PelteBexExtractorLibrary.Gateways.Users.StudentsGateway.Instance(controller);
        }
    }
}
