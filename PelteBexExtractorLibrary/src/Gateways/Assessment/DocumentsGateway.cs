/*
 * Provides one shared instance of this gateway, created on the first Instance call, whose only
 * override answers false to _Has; it has no extraction override.
 */
using FrogExtractorLibrary.Settings;

namespace PelteBexExtractorLibrary.Gateways.Assessment
{
    public class DocumentsGateway : FrogExtractorLibrary.Gateways.Assessment.DocumentsGateway
    {
        private static DocumentsGateway instance;

        private Controller controller;

        private DocumentsGateway(Controller controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// The first call fixes the stored controller; later calls return that same object.
        /// </summary>
        public static DocumentsGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new DocumentsGateway(controller);
            }
            return instance;
        }

        protected override bool _Has()
        {
            return false;
        }
    }
}
