/*
 * Declares a public Client class whose only member is an empty parameterless constructor.
 */
using System.Web;
using FrogExtractorLibrary.Settings;

namespace PelteBexExtractorLibrary
{
    public class Client
    {
        public Client()
        { }
    }
}
