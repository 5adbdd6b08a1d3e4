/*
 * Supplies the address gateway as a lazily created singleton that holds the controller and answers
 * false from _Has.
 */
using FrogExtractorLibrary.Data;
using FrogExtractorLibrary.Gateways;
using FrogExtractorLibrary.Settings;
using PelteBexExtractorLibrary.Mappers.Users;

namespace PelteBexExtractorLibrary.Gateways
{
    class AddressGateway : FrogExtractorLibrary.Gateways.AddressGateway
    {
        private static AddressGateway instance;

        private Controller controller;

        private AddressGateway(Controller controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// The controller from the first call is stored; later calls return the same object and
        /// ignore their argument.
        /// </summary>
        public static AddressGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new AddressGateway(controller);
            }

            return instance;
        }

        protected override bool _Has()
        {
            return false;
        }
    }
}
