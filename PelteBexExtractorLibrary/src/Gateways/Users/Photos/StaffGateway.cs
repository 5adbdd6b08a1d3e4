/*
 * Staff photo gateway whose _Has returns false, so staff photos are reported as not offered. It is
 * held as one shared instance made on the first Instance call. Unlike the other gateways, it hands
 * the controller to the base constructor instead of keeping its own field.
 */
using System;
using System.Collections.Generic;
using FrogExtractorLibrary.Gateways.Users.Photos;
using FrogExtractorLibrary.Data;
using FrogExtractorLibrary.Settings;
using FrogExtractorLibrary;

namespace PelteBexExtractorLibrary.Gateways.Users.Photos
{
    public class StaffGateway : FrogExtractorLibrary.Gateways.Users.Photos.StaffGateway
    {
        private static StaffGateway instance;

        StaffGateway(Controller controller)
            : base(controller)
        {

        }

        public static StaffGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new StaffGateway(controller);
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
