/*
 * Hands out one shared instance, created on the first Instance call, whose only override answers
 * false to the base class's _Has check; no extraction method is overridden here.
 */
using FrogExtractorLibrary.Settings;

namespace PelteBexExtractorLibrary.Gateways.Admin
{
    public class AcademicYearsGateway : FrogExtractorLibrary.Gateways.Admin.AcademicYearsGateway
    {
        private static AcademicYearsGateway instance;

        private Controller controller;

        private AcademicYearsGateway(Controller controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// The controller from the first call is stored; every later call returns that same object
        /// and ignores its argument.
        /// </summary>
        public static AcademicYearsGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new AcademicYearsGateway(controller);
            }
            return instance;
        }

        protected override bool _Has()
        {
            return false;
        }
    }
}
