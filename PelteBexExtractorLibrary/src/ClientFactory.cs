/*
 * Returns a new, unconfigured Client from the static Build method on every call.
 */
using FrogExtractorLibrary.Settings;

namespace PelteBexExtractorLibrary
{
    public class ClientFactory
    {
        public static Client Build()
        {
            return new Client();
        }
    }
}
