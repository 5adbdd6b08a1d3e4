/*
 * Carries the inputs for a token request: estab, relying party, username and password, third-party
 * id, encryption key and device id.
 */
namespace Peltebex.XporterOnDemand.Client.Models
{
    public class TokenRequestModel
    {
        public string estab { get; set; }
        public string relyingParty { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string thirdpartyid { get; set; }
        public string encryptionkey { get; set; }
        public string deviceid { get; set; }
    }
}
