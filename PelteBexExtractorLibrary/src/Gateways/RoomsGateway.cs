/*
 * Reads the "TTRooms" array from a school's timetable structure and maps each element's Id, Name
 * and Code onto a Room, returning them in array order. One shared instance is created on the first
 * request.
 */
using FrogExtractorLibrary.Data;
using System.Collections.Generic;
using FrogExtractorLibrary.Settings;
using Newtonsoft.Json.Linq;

namespace PelteBexExtractorLibrary.Gateways
{
    public class RoomsGateway : FrogExtractorLibrary.Gateways.RoomsGateway
    {
        private static RoomsGateway instance;
        private Controller controller;

        private RoomsGateway(Controller controller)
        {
            this.controller = controller;
        }

        public static RoomsGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new RoomsGateway(controller);
            }

            return instance;
        }

        /// <summary>
        /// Reports that rooms can be extracted from this source.
        /// </summary>
        protected override bool _Has()
        {
            return true;
        }

        protected override List<Room> _Extract(School school)
        {
            List<Room> allRooms = new List<Room>();
            Room room = new Room();

            dynamic ttstructure = Controller.Instance.getTimetableStructure(school);
            JArray roomsJson = (JArray)ttstructure["TTRooms"];

            foreach (JToken r in roomsJson.Children())
            {
                room = new Room();
                // Missing keys cast to null, so a room lacking a Code is still added, with a null
                // Code.
                room.Id = (string)r["Id"];
                room.Name = (string)r["Name"];
                room.Code = (string)r["Code"];
                allRooms.Add(room);
            }

            return allRooms;
        }
    }
}
