/*
 * Declares a timetable LessonsMapper class that has no members of its own.
 */
using FrogExtractorLibrary.Data.Timetables;

namespace PelteBexExtractorLibrary.Mappers.Timetables
{
    public class LessonsMapper
    {
    }
}
