using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;

namespace Map.AddIn.WFS.ViewModels
{
    /// <summary>
    /// A cell library by name, with its cells as read from the host's resource list.
    /// </summary>
    public class CellLibraryViewModel : ViewModelBase
    {
        private string name;
        private ObservableCollection<CellViewModel> cells = new ObservableCollection<CellViewModel>();
        private ICollectionView icv;

        public CellLibraryViewModel(string name)
        {
            this.name = name;
            // The host lists a library's cells under the "Cells" folder, with the library's name
            // as the folder's content.
            foreach (IDataItem item in AddIn.Host.GetResourceList(new DataItem("Cells", name, DataItemType.folder)))
            {
                cells.Add(new CellViewModel(item.Content));
            }
            icv = CollectionViewSource.GetDefaultView(cells);
        }

        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// The default view of the cells, whose CurrentItem follows the selection in the UI.
        /// </summary>
        public ICollectionView ICV
        {
            get { return icv; }
        }
    }
}
