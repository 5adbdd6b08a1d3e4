/*
 * Exposes the other-group membership gateway as one shared instance, created on the first Instance
 * call, whose _Has override returns false unconditionally.
 */
using FrogExtractorLibrary.Data.Groups;
using FrogExtractorLibrary.Data.Groups.Members;
using FrogExtractorLibrary.Data;
using FrogExtractorLibrary.Settings;

namespace PelteBexExtractorLibrary.Gateways.Groups.Members
{
    public class OtherGateway : FrogExtractorLibrary.Gateways.Groups.Members.OtherGateway
    {
        // Singleton
        private static OtherGateway instance;
        private Controller controller;
        private OtherGateway(Controller controller) { this.controller = controller; }
        /// <summary>
        /// Repeated calls return the first instance, so a different controller passed later has no
        /// effect.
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
