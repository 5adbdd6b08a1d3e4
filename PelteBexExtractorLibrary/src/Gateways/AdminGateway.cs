/*
 * Serves the admin gateway as one shared instance and passes its stored controller on to the
 * academic-years gateway each time it is asked.
 */
using FrogExtractorLibrary.Gateways;
using FrogExtractorLibrary.Gateways.Admin;
using PelteBexExtractorLibrary.Gateways.Admin;

namespace PelteBexExtractorLibrary.Gateways
{
    public class AdminGateway : FrogExtractorLibrary.Gateways.AdminGateway
    {
        private static AdminGateway instance;

        private Controller controller;

        private AdminGateway(Controller controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// Only the first call's controller is kept; every later call gets that same instance back.
        /// </summary>
        public static AdminGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new AdminGateway(controller);
            }

            return instance;
        }

        public override FrogExtractorLibrary.Gateways.Admin.AcademicYearsGateway AcademicYears()
        {
            return PelteBexExtractorLibrary.Gateways.Admin.AcademicYearsGateway.Instance(this.controller);
        }
    }
}
