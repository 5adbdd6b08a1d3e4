/*
 * Groups the attendance sub-gateways for codes, lessons and registrations behind one shared
 * instance, forwarding the controller stored at first creation to each sub-gateway's own Instance
 * method.
 */
using FrogExtractorLibrary.Gateways;
using FrogExtractorLibrary.Gateways.Assessment;
using FrogExtractorLibrary.Gateways.Attendance;
using FrogExtractorLibrary.Gateways.Behaviour;
using PelteBexExtractorLibrary.Gateways.Attendance;

namespace PelteBexExtractorLibrary.Gateways
{
    public class AttendanceGateway : FrogExtractorLibrary.Gateways.AttendanceGateway
    {
        private static AttendanceGateway instance;

        private Controller controller;

        private AttendanceGateway(Controller controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// Lazily creates the single instance; a controller passed on any later call is ignored.
        /// </summary>
        public static AttendanceGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new AttendanceGateway(controller);
            }

            return instance;
        }

        /// <summary>
        /// Full namespaces pick this library's attendance gateways over the base library's types of
        /// the same names, which are imported too.
        /// </summary>
        public override FrogExtractorLibrary.Gateways.Attendance.CodesGateway Codes()
        {
            return PelteBexExtractorLibrary.Gateways.Attendance.CodesGateway.Instance(this.controller);
        }

        public override FrogExtractorLibrary.Gateways.Attendance.LessonsGateway Lessons()
        {
            return PelteBexExtractorLibrary.Gateways.Attendance.LessonsGateway.Instance(this.controller);
        }

        public override FrogExtractorLibrary.Gateways.Attendance.RegistrationsGateway Registrations()
        {
            return PelteBexExtractorLibrary.Gateways.Attendance.RegistrationsGateway.Instance(this.controller);
        }
    }
}
