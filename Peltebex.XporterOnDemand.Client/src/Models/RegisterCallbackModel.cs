/*
 * Carries registration details for a school: its id, email, name and secret, the scope strings,
 * third party and partner ids, and an authParams string.
 */
namespace Peltebex.XporterOnDemand.Client.Models
{
    public class RegisterCallbackModel
    {
        public string schoolId { get; set; }
        public string schoolEmail { get; set; }
        public string schoolName { get; set; }
        public string schoolSecret { get; set; }
        public string templateScopes { get; set; }
        public string scopes { get; set; }
        public string thirdParty { get; set; }
        public string partnerId { get; set; }
        public string authParams { get; set; }       
    }
}
