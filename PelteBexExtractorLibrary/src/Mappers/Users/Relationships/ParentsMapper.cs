/*
 * Declares a relationship ParentsMapper, separate from Users.ParentsMapper, with no members.
 */
using FrogExtractorLibrary.Data.Users.Relationships;

namespace PelteBexExtractorLibrary.Mappers.Users.Relationships
{
    public class ParentsMapper
    {
    }
}
