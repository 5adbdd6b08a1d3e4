/*
 * Declares the public class DaysMapper, which has no members of its own.
 */
using FrogExtractorLibrary.Data.Timetables;

namespace PelteBexExtractorLibrary.Mappers.Timetables
{
    public class DaysMapper
    {
    }
}
