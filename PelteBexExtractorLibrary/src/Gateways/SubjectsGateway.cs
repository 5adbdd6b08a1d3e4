/*
 * Builds the active subject list from the "TTSubjects" array of a school's timetable structure,
 * one Subject per element with its Id, Name and Code. Only the active list is offered: _HasActive
 * reports true and _HasFull reports false.
 */
using FrogExtractorLibrary.Data;
using FrogExtractorLibrary.Settings;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace PelteBexExtractorLibrary.Gateways
{
    public class SubjectsGateway : FrogExtractorLibrary.Gateways.SubjectsGateway
    {
        private static SubjectsGateway instance;
        private Controller controller;

        private SubjectsGateway(Controller controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// The first call fixes the controller; subsequent calls return the cached gateway.
        /// </summary>
        public static SubjectsGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new SubjectsGateway(controller);
            }

            return instance;
        }

        protected override bool _HasActive()
        {
            return true;
        }

        protected override bool _HasFull()
        {
            return false;
        }

        protected override List<Subject> _ExtractActive(School school)
        {
            List<Subject> allSubjects = new List<Subject>();
            Subject sub = new Subject();

            // This is the same timetable structure that RoomsGateway reads. Here only its
            // TTSubjects array is used, so an empty array gives an empty list.
            dynamic ttstructure = Controller.Instance.getTimetableStructure(school);
            JArray subjectsJson = (JArray)ttstructure["TTSubjects"];

            foreach (JToken subjectObj in subjectsJson.Children())
            {
                sub = new Subject();
                sub.Id = (string)subjectObj["Id"];
                sub.Name = (string)subjectObj["Name"];
                sub.Code = (string)subjectObj["Code"];
                allSubjects.Add(sub);
            }

            return allSubjects;
        }

        protected override List<Subject> _ExtractFull(School school)
        {
            throw new NotImplementedException();
        }
    }
}
