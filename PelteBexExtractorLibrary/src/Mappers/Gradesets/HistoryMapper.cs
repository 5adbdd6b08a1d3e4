using FrogExtractorLibrary.Data.Gradesets;

namespace PelteBexExtractorLibrary.Mappers.Gradesets
{
    /// <summary>
    /// Belongs to the PelteBexExtractorLibrary namespace, whatever folder it sits in.
    /// </summary>
    public class HistoryMapper
    {
    }
}
