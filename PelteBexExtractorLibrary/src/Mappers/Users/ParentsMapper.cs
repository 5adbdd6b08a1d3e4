/*
 * Declares a user-level ParentsMapper class that has no members of its own.
 */
using FrogExtractorLibrary.Data.Users;

namespace PelteBexExtractorLibrary.Mappers.Users
{
    public class ParentsMapper
    {
    }
}
