/*
 * Wraps one SRS configuration row for binding: Name reads straight through, and Use writes to the
 * row and then raises a change notification.
 */
using Map.AddIn.WFS.Models;

namespace Map.AddIn.WFS.ViewModels
{
    public class SRSViewModel : ViewModelBase
    {
        public DataSetConfiguration2.SRSRow Row;

        public SRSViewModel(DataSetConfiguration2.SRSRow row)
	    {
            Row = row;	
	    }

        public string Name { get {return Row.Name;}}
        public bool Use
        {
            get
            {
                return Row.Use;
            }
            set
            {
                Row.Use = value;
                OnPropertyChanged("Use");
            }
        }
    }
}
