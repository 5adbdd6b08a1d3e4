/*
 * Declares a member-level HouseMapper, separate from Mappers.Groups.HouseMapper, with no members.
 */
using FrogExtractorLibrary.Data.Groups.Members;

namespace PelteBexExtractorLibrary.Mappers.Groups.Members
{
    public class HouseMapper
    {
    }
}
