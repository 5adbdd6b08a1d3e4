/*
 * Provides an internal exam-timetable gateway as a lazily created singleton holding the
 * controller; its _Has returns false.
 */
using FrogExtractorLibrary.Data;
using FrogExtractorLibrary.Gateways;
using FrogExtractorLibrary.Settings;

namespace PelteBexExtractorLibrary.Gateways
{
    internal class ExamTimetableGateway : FrogExtractorLibrary.Gateways.ExamTimetableGateway
    {
        private static ExamTimetableGateway instance;

        private Controller controller;

        private ExamTimetableGateway(Controller controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// Later calls return the first instance and ignore their controller argument.
        /// </summary>
        public static ExamTimetableGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new ExamTimetableGateway(controller);
            }

            return instance;
        }

        protected override bool _Has()
        {
            return false;
        }
    }
}
