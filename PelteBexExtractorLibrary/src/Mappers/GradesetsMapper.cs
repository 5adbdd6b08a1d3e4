/*
 * Declares the public class GradesetsMapper, which has no members of its own.
 */
using FrogExtractorLibrary.Data;

namespace PelteBexExtractorLibrary.Mappers
{
    public class GradesetsMapper
    {
    }
}
