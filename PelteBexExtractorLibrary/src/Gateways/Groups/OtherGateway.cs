/*
 * Provides the other-groups gateway as a lazily created shared instance whose only override, _Has,
 * returns false whatever the school.
 */
using FrogExtractorLibrary.Data;
using FrogExtractorLibrary.Data.Groups;
using FrogExtractorLibrary.Settings;

namespace PelteBexExtractorLibrary.Gateways.Groups
{
    public class OtherGateway : FrogExtractorLibrary.Gateways.Groups.OtherGateway
    {
        // Singleton
        private static OtherGateway instance;
        private Controller controller;
        private OtherGateway(Controller controller) { this.controller = controller; }
        /// <summary>
        /// The first call fixes the instance and its controller, and arguments on later calls are
        /// not used.
        /// </summary>
        public static OtherGateway Instance(Controller controller)
        {
            if (instance == null)
                instance = new OtherGateway(controller);
			return instance;
        }

        protected override bool _Has()
        {
            return false;
        }
    }
} // End namespace
