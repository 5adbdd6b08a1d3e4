/*
 * Declares an attendance LessonsMapper class that has no members of its own.
 */
using FrogExtractorLibrary.Data.Attendance;

namespace PelteBexExtractorLibrary.Mappers.Attendance
{
    public class LessonsMapper
    {
    }
}
