using System;

namespace Map.AddIn.WFS.Models
{
    /// <summary>
    /// The configuration's typed DataSet. Its tables and relations are generated from
    /// DataSetConfiguration2.xsd into DataSetConfiguration2.Designer.cs; this part adds what the
    /// view models need beyond them.
    /// </summary>
    public partial class DataSetConfiguration2
    {
        /// <summary>
        /// Returns the sort order that puts a new layer first: the layers are shown sorted by
        /// SortOrder, ascending, so this is one less than the lowest sort order in use, and 0 while
        /// no layer has a lower one.
        /// </summary>
        public int GetFirstLayerSortOrder()
        {
            int sortOrder = 0;
            foreach (LayerRow layerRow in Layer)
            {
                sortOrder = Math.Min(sortOrder, layerRow.SortOrder - 1);
            }
            return sortOrder;
        }
    }
}
