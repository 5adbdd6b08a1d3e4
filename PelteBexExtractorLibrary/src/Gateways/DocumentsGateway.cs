/*
 * Serves the documents gateway as a lazily created singleton that holds the controller, hands that
 * controller to the categories gateway, and answers false from both _Has and _HasByStudents.
 */
using FrogExtractorLibrary.Data;
using FrogExtractorLibrary.Gateways;
using FrogExtractorLibrary.Settings;
using PelteBexExtractorLibrary.Mappers;
using PelteBexExtractorLibrary.Gateways.Documents;

namespace PelteBexExtractorLibrary.Gateways
{
    public class DocumentsGateway : FrogExtractorLibrary.Gateways.DocumentsGateway
    {
        private Controller controller;

        private static DocumentsGateway instance;

        private DocumentsGateway(Controller controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// Only the first call's controller is stored; later calls return the same instance.
        /// </summary>
        public static DocumentsGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new DocumentsGateway(controller);
            }

            return instance;
        }

        public override FrogExtractorLibrary.Gateways.Documents.CategoriesGateway Categories()
        {
            return PelteBexExtractorLibrary.Gateways.Documents.CategoriesGateway.Instance(this.controller);
        }

        protected override bool _Has()
        {
            return false;
        }

        protected override bool _HasByStudents()
        {
            return false;
        }
    }
}
