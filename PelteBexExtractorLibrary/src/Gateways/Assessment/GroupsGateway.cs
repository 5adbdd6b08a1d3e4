/*
 * Provides one shared instance of this gateway, created on the first Instance call, whose single
 * override answers false to _Has; no extraction is overridden here.
 */
using FrogExtractorLibrary.Data.Assessment;
using FrogExtractorLibrary.Settings;

namespace PelteBexExtractorLibrary.Gateways.Assessment
{
    public class GroupsGateway : FrogExtractorLibrary.Gateways.Assessment.GroupsGateway
    {
        private static GroupsGateway instance;

        private Controller controller;

        private GroupsGateway(Controller controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// Only the first call's controller is kept; every later call returns the same instance.
        /// </summary>
        public static GroupsGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new GroupsGateway(controller);
            }
            return instance;
        }

        protected override bool _Has()
        {
            return false;
        }
    }
}
