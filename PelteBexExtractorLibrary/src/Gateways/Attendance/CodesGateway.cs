/*
 * Turns the school's attendance codes from "xod.1.AttendanceCodes" into Code objects for both
 * registration and lesson extraction. Both paths call parseCodes with the same request and differ
 * only in the IsLesson flag. Each extraction therefore makes its own call and returns the same
 * codes tagged differently. DFESMeaning and ParseStatisticalMeaning are not defined in this class
 * and come from the base gateway.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using FrogExtractorLibrary.Data.Attendance;
using FrogExtractorLibrary.Settings;
using Newtonsoft.Json.Linq;

namespace PelteBexExtractorLibrary.Gateways.Attendance
{
    public class CodesGateway : FrogExtractorLibrary.Gateways.Attendance.CodesGateway
    {
        private static CodesGateway instance;

        private Controller controller;

        private CodesGateway(Controller controller)
        {
            this.controller = controller;
        }

        public static CodesGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new CodesGateway(controller);
            }
            return instance;
        }

        protected override bool _HasRegistration()
        {
            return true;
        }

        protected override List<Code> _ExtractRegistration(School school)
        {
            return parseCodes(school, false);
        }

        protected override bool _HasLesson()
        {
            return true;
        }

        protected override List<Code> _ExtractLesson(School school)
        {
            return parseCodes(school, true);
        }

        /// <summary>
        /// Fetches every code afresh on each call, setting IsLesson from the flag on every Code it
        /// builds.
        /// </summary>
        private List<Code> parseCodes(School school, bool is_lesson)
        {
            List<Code> codes = new List<Code>();
            Code code = new Code();

            NameValueCollection parameters;

            parameters = new NameValueCollection();
            var codesJson = Controller.Instance.ApiCallNew(school, "xod.1.AttendanceCodes", parameters, "AttendCodes");

            foreach (var codeObj in codesJson.Children())
            {
                code = new Code();
                // The Mark value serves twice: here as the Id string, and below as the single Char
                // stored in Mark and passed to DFESMeaning.
                code.Id = (string)codeObj["Mark"];
                code.IsLesson = is_lesson;

                code.Description = (string)codeObj["Description"];
                code.Mark = (Char)codeObj["Mark"];

                code.DFESDescription = DFESMeaning((Char)codeObj["Mark"]);
                // The MeaningDescription text is handed to the inherited parser to give
                // StatisticalCodeMeaning, while Description is copied as given.
                code.StatisticalCodeMeaning = ParseStatisticalMeaning((string)codeObj["MeaningDescription"]);

                codes.Add(code);
            }


            return codes;
        }
    }
}
