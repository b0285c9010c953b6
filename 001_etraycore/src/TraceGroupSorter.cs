using System.Collections.Generic;
using System.Linq;
using static etray_core.Util;

namespace etray_core
{
    /// <summary>
    /// Orders trace groups so that the preferred group comes first.
    /// </summary>
    public class TraceGroupSorter
    {
        /// <summary>
        /// Sorts by group size, largest first: the group that most shots agree on is the most
        /// likely fault trace. Groups of equal size keep their input order, so of two equal groups
        /// the one seeded first wins. The input list is not changed.
        /// </summary>
        public List<KeyValuePair<int, List<KeyValuePair<int, TraceData>>>> sort(
            List<KeyValuePair<int, List<KeyValuePair<int, TraceData>>>> groupedTraces)
        {
            return groupedTraces
                .OrderByDescending(group => (group.Value == null) ? 0 : group.Value.Count)
                .ToList();
        }
    }
}
