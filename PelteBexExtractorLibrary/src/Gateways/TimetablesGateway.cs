/*
 * Routes timetable requests to the day, instance, lesson and period gateways in the Timetables
 * namespace, forwarding the controller held by this shared instance. It holds no timetable data
 * itself.
 */
using FrogExtractorLibrary.Gateways.Timetables;

namespace PelteBexExtractorLibrary.Gateways
{
    public class TimetablesGateway : FrogExtractorLibrary.Gateways.TimetablesGateway
    {
        private static TimetablesGateway instance;
        private Controller controller;

        private TimetablesGateway(Controller controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// Creates the gateway on the first call only; the controller passed then is the one that
        /// every accessor forwards.
        /// </summary>
        public static TimetablesGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new TimetablesGateway(controller);
            }

            return instance;
        }

        public override DaysGateway Days()
        {
            return PelteBexExtractorLibrary.Gateways.Timetables.DaysGateway.Instance(controller);
        }

        public override InstanceGateway Instances()
        {
            return PelteBexExtractorLibrary.Gateways.Timetables.InstanceGateway.Instance(controller);
        }

        public override LessonsGateway Lessons()
        {
            return PelteBexExtractorLibrary.Gateways.Timetables.LessonsGateway.Instance(controller);
        }

        public override PeriodsGateway Periods()
        {
            return PelteBexExtractorLibrary.Gateways.Timetables.PeriodsGateway.Instance(controller);
        }
    }
}
