/*
 * Holds seating plan data for writing back, with plan headers, seats and items in separate lists.
 * The element types are the ones SeatingPlanResponse uses as well. There, SeatingPlan extends
 * SeatingPlanPlan and keeps its seats and items as JSON strings instead of as lists.
 */
using System.Collections.Generic;

namespace Peltebex.XporterOnDemand.Client.Models
{
    public class SeatingPlanWritebackRequest
    {
        public List<SeatingPlanPlan> SeatingPlan { get; set; }
        public List<SeatingPlanSeat> Seating { get; set; }
        public List<SeatingPlanItem> Items { get; set; }
    }

    public class SeatingPlanPlan
    {
        public string PlanId { get; set; }
        public string GroupId { get; set; }
        public string Name { get; set; }
        public string SavedBy { get; set; }
        public string Room { get; set; }
        public int Zoom { get; set; }
        public int Rows { get; set; }
        public int Columns { get; set; }
        public string Options { get; set; }
    }

    public class SeatingPlanSeat
    {
        public string Id { get; set; }
        public int x { get; set; }
        public int y { get; set; }
    }

    public class SeatingPlanItem
    {
        public string Label { get; set; }
        public string BackgroundColor { get; set; }
        public string TextColor { get; set; }
        public string ImageUrl { get; set; }
        public int x { get; set; }
        public int y { get; set; }

    }
}
