/*
 * Exposes the seating plans in an endpoint result's DataSet as typed objects, and lets each plan's
 * seats and items, which are stored as JSON strings, be read and written as lists. SeatingPlans
 * converts a table on its first successful access and caches the result. Seating and Items convert
 * between their JSON strings and lists of SeatingPlanSeat and SeatingPlanItem on every access.
 */
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json;

namespace Peltebex.XporterOnDemand.Client.Models
{
    public class SeatingPlanResponse : EndpointResponse
    {
        /// <summary>
        /// Cache for SeatingPlans. Once it is set, later changes to DataSet are not seen.
        /// </summary>
        private List<SeatingPlan> _SeatingPlans;

        public List<SeatingPlan> SeatingPlans
        {
            get
            {
                if (_SeatingPlans != null)
                {
                    return _SeatingPlans;
                }

                // The Tables indexer returns null for a missing name, so "SeatingPlan" is tried
                // first and then "Result". If neither table exists, the getter returns null and
                // tries again on the next read.
                if (DataSet != null && DataSet.Tables != null) {
                    var dt = DataSet.Tables["SeatingPlan"];
                    if (dt != null)
                    {
                        _SeatingPlans = Utils.DataTableToList<SeatingPlan>(dt);
                    }
                    else
                    {
                        dt = DataSet.Tables["Result"];
                        if (dt != null)
                        {
                            _SeatingPlans = Utils.DataTableToList<SeatingPlan>(dt);
                        }
                    }
                }

                return _SeatingPlans;
            }
        }

        public class SeatingPlan: SeatingPlanPlan
        {
            public string SeatingJson { get; set; }

            /// <summary>
            /// Kept out of Newtonsoft serialization, so SeatingJson alone carries the seats.
            /// </summary>
            [JsonIgnore]
            public List<SeatingPlanSeat> Seating
            {
                get
                {
                    // Each read deserializes afresh, so changing the returned list leaves
                    // SeatingJson unchanged; assign the whole list back to store changes. Empty or
                    // null JSON reads as an empty list.
                    if (!string.IsNullOrEmpty(SeatingJson))
                    {
                        return JsonConvert.DeserializeObject<List<SeatingPlanSeat>>(SeatingJson);
                    }
                    return new List<SeatingPlanSeat>();
                }
                set {
                    // Null clears SeatingJson, after which the getter returns an empty list.
                    if (value == null)
                    {
                        SeatingJson = null;
                    }
                    else
                    {
                        SeatingJson = JsonConvert.SerializeObject(value);
                    }
                }
            }

            public string ItemsJson { get; set; }

            public List<SeatingPlanItem> Items
            {
                get
                {
                    // Works the same way as Seating: each read builds a new list, and the list is
                    // empty when ItemsJson is empty or null.
                    if (!string.IsNullOrEmpty(ItemsJson))
                    {
                        return JsonConvert.DeserializeObject<List<SeatingPlanItem>>(ItemsJson);
                    }
                    return new List<SeatingPlanItem>();
                }
                set {
                    if (value == null)
                    {
                        ItemsJson = null;
                    }
                    else
                    {
                        ItemsJson = JsonConvert.SerializeObject(value);
                    }
                }
            }
        }
    }
}
