/*
 * Holds a cell's name for binding and raises a change notification whenever Name is set.
 */
namespace Map.AddIn.WFS.ViewModels
{
    public class CellViewModel:ViewModelBase
    {
        public CellViewModel(string name)
        {
            this.name = name;
        }
        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }
    }
}
