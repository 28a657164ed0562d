/*
 * Lists the host's cell libraries and lets the user pick one cell. Each resource in the
 * "CellLibraries" folder becomes a CellLibraryViewModel. The default collection view tracks which
 * library is current. SelectCommand copies the current cell of the current library into the
 * selected item.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Map.AddIn.WFS.Commands;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Map.AddIn.WFS.ViewModels
{
    public class CellManagerViewModel:ViewModelBase
    {
        private ICollectionView icv;
        private ObservableCollection<CellLibraryViewModel> cellLibraries = new ObservableCollection<CellLibraryViewModel>();
        public CellManagerViewModel()
        {
            foreach (var item in AddIn.Host.GetResourceList(
                new DataItem("CellLibraries", "", DataItemType.DataItem_Folder)))
            {
                cellLibraries.Add(new CellLibraryViewModel(item.Content));
            }
            // The default view's current item is the one that UI selection moves, and CanSelect
            // and Select read it.
            icv = CollectionViewSource.GetDefaultView(cellLibraries);
        }

        private DelegateCommand selectCommand;
        public ICommand SelectCommand
        {
            get
            {
                if (selectCommand == null)
                {
                    selectCommand = new DelegateCommand(Select, CanSelect);
                }
                return selectCommand;
            }
        }
        /// <summary>
        /// True only when a library is current and that library's own view also has a current cell.
        /// </summary>
        private bool CanSelect()
        {
            if (icv.CurrentItem!=null && 
                (icv.CurrentItem as CellLibraryViewModel).ICV.CurrentItem != null)
            {
                return true;
            }
            return false;
        }
        private void Select()
        {
            var p = icv.CurrentItem as CellLibraryViewModel;
            // Writes the backing field directly, so no SelectedItem change notification is raised
            // by this command.
            selectedItem = p.ICV.CurrentItem as CellViewModel;
        }

        private CellViewModel selectedItem;
        public CellViewModel SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }
    }
}
