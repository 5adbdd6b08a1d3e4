/*
 * Declares the public class GroupsMapper, which has no members of its own.
 */
using FrogExtractorLibrary.Data.Assessment;

namespace PelteBexExtractorLibrary.Mappers.Assessment
{
    public class GroupsMapper
    {
    }
}
