/*
 * Wraps one operation row for binding. The constructor builds one HTTPViewModel per child HTTP row
 * a single time, so HTTP does not pick up rows added later. Name reads through to the row, and
 * HttpId writes straight to it and raises a change notification on every set.
 */
using System;
using System.Windows;
using System.Collections.ObjectModel;
using Map.AddIn.WFS.Models;

namespace Map.AddIn.WFS.ViewModels
{
    public class OperationViewModel : ViewModelBase
    {
        public DataSetConfiguration2.OperationRow Row
        {
            get;
            set;
        }

        private ObservableCollection<HTTPViewModel> http = new ObservableCollection<HTTPViewModel>();


        public OperationViewModel(DataSetConfiguration2.OperationRow row)
        {
            this.Row = row;

            foreach (DataSetConfiguration2.HTTPRow httpRow in row.GetHTTPRows())
            {
                http.Add(new HTTPViewModel(httpRow));
            }
        }

        public ObservableCollection<HTTPViewModel> HTTP
        {
            get { return http; }
        }

        public string Name
        {
            get { return Row.Name; }
        }

        public Guid HttpId
        {
            get { return Row.HttpId; }
            set 
            { 
                Row.HttpId = value;
                OnPropertyChanged("HttpId");
            }
        }

    }
}
