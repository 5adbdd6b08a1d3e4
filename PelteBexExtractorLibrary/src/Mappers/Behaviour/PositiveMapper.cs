/*
 * Declares the public class PositiveMapper, which has no members of its own.
 */
using FrogExtractorLibrary.Data.Behaviours;

namespace PelteBexExtractorLibrary.Mappers.Behaviour
{
    public class PositiveMapper
    {
    }
}
