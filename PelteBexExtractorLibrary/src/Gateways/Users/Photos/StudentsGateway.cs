/*
 * Student photo gateway whose _Has returns false, so student photos are reported as not offered.
 * The users StudentsGateway returns this class from Photos(). It is one shared instance, made on
 * the first call, and the controller is passed to the base constructor.
 */
using System;
using System.Collections.Generic;
using FrogExtractorLibrary.Gateways.Users.Photos;
using FrogExtractorLibrary.Data;
using FrogExtractorLibrary.Settings;
using FrogExtractorLibrary;

namespace PelteBexExtractorLibrary.Gateways.Users.Photos
{
    public class StudentsGateway : FrogExtractorLibrary.Gateways.Users.Photos.StudentsGateway
    {
        private static StudentsGateway instance;

        StudentsGateway(Controller controller) : base (controller)
        {
            
        }

        public static StudentsGateway Instance(Controller controller)
        {
            if(instance == null)
            {
                instance = new StudentsGateway(controller);
            }
            return instance;
        }

        protected override bool _Has()
        {
            return false;
        }

        public override Dictionary<string, byte[]> _ExtractPhotosData(School school)
        {
            throw new NotImplementedException();
        }
    }
}
