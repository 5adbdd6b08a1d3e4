/*
 * Shared constants for the client: a JSON media type, names of a hashing and an encryption
 * algorithm, and a localhost URI.
 */
using System;

namespace Peltebex.XporterOnDemand.Client
{
    internal static class Constants
    {
        public const string JsonMediaType = "application/json";

        public const string Idaas = "Idaas";
        public static readonly Uri FiddlerUrl = new Uri("http://localhost:8888");

        public const string DefaultHashAlgName = "HMACSHA256";
        public const string EncryptAlgName = "AesManaged";
    }
}
