/*
 * Declares a group-level YearMapper class that has no members of its own.
 */
using FrogExtractorLibrary.Data.Groups;

namespace PelteBexExtractorLibrary.Mappers.Groups
{
    public class YearMapper
    {
    }
}
