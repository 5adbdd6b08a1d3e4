/*
 * Groups the assessment sub-gateways behind one shared instance. Each accessor forwards the
 * controller stored at first creation to the matching gateway in the PelteBexExtractorLibrary
 * Assessment namespace, and that gateway's own Instance method decides what comes back.
 */
using FrogExtractorLibrary.Gateways;
using FrogExtractorLibrary.Gateways.Assessment;
using FrogExtractorLibrary.Gateways.Behaviour;
using PelteBexExtractorLibrary.Gateways.Assessment;

namespace PelteBexExtractorLibrary.Gateways
{
    public class AssessmentGateway : FrogExtractorLibrary.Gateways.AssessmentGateway
    {
        private static AssessmentGateway instance;

        private Controller controller;

        private AssessmentGateway(Controller controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// Lazily creates the single instance; a controller passed on any later call is ignored, so
        /// all sub-gateways see the first controller.
        /// </summary>
        public static AssessmentGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new AssessmentGateway(controller);
            }

            return instance;
        }

        /// <summary>
        /// Each return type and target is written with its full namespace, since both libraries'
        /// Assessment namespaces are imported and share these class names.
        /// </summary>
        public override FrogExtractorLibrary.Gateways.Assessment.AspectsGateway Aspects()
        {
            return PelteBexExtractorLibrary.Gateways.Assessment.AspectsGateway.Instance(this.controller);
        }

        public override FrogExtractorLibrary.Gateways.Assessment.GroupsGateway Groups()
        {
            return PelteBexExtractorLibrary.Gateways.Assessment.GroupsGateway.Instance(this.controller);
        }

        public override FrogExtractorLibrary.Gateways.Assessment.ResultsGateway Results()
        {
            return PelteBexExtractorLibrary.Gateways.Assessment.ResultsGateway.Instance(this.controller);
        }

        public override FrogExtractorLibrary.Gateways.Assessment.ResultsetsGateway Resultsets()
        {
            return PelteBexExtractorLibrary.Gateways.Assessment.ResultsetsGateway.Instance(this.controller);
        }

        public override FrogExtractorLibrary.Gateways.Assessment.DocumentsGateway Documents()
        {
            return PelteBexExtractorLibrary.Gateways.Assessment.DocumentsGateway.Instance(this.controller);
        }
    }
}
