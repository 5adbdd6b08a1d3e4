/*
 * Groups the behaviour sub-gateways for detentions, negative and positive entries behind one
 * shared instance, passing the controller stored at first creation to each one's Instance method.
 */
using FrogExtractorLibrary.Gateways;
using FrogExtractorLibrary.Gateways.Behaviour;
using PelteBexExtractorLibrary.Gateways.Behaviour;

namespace PelteBexExtractorLibrary.Gateways
{
    public class BehaviourGateway : FrogExtractorLibrary.Gateways.BehaviourGateway
    {
        private static BehaviourGateway instance;

        private Controller controller;

        private BehaviourGateway(Controller controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// Lazily creates the single instance; later calls ignore their controller argument.
        /// </summary>
        public static BehaviourGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new BehaviourGateway(controller);
            }

            return instance;
        }

        /// <summary>
        /// Full namespaces separate this library's behaviour gateways from the imported base types
        /// with the same names.
        /// </summary>
        public override FrogExtractorLibrary.Gateways.Behaviour.DetentionsGateway Detentions()
        {
            return PelteBexExtractorLibrary.Gateways.Behaviour.DetentionsGateway.Instance(this.controller);
        }

        public override FrogExtractorLibrary.Gateways.Behaviour.NegativeGateway Negative()
        {
            return PelteBexExtractorLibrary.Gateways.Behaviour.NegativeGateway.Instance(this.controller);
        }

        public override FrogExtractorLibrary.Gateways.Behaviour.PositiveGateway Positive()
        {
            return PelteBexExtractorLibrary.Gateways.Behaviour.PositiveGateway.Instance(this.controller);
        }
    }
}
