/*
 * Wraps one HTTP configuration row for data binding: Mode and Id are read straight from the row,
 * and OnlineResource is written back to it.
 */
using System;
using System.Diagnostics.Contracts;
using Map.AddIn.WFS.Commands;
using System.AddIn.Pipeline;
using Map.AddIn.WFS.Models;
using Map.AddInView;

namespace Map.AddIn.WFS.ViewModels
{    
    public class HTTPViewModel : ViewModelBase
    {
        #region Fields
        public DataSetConfiguration2.HTTPRow Row { get; set; }
        #endregion
        #region constructor
        public HTTPViewModel(DataSetConfiguration2.HTTPRow row)
        {
            Row = row;
        }
        #endregion
        #region Properties

        public string Mode
        {
            get
            {
                return Row.Mode;
            }
        }
        public string OnlineResource
        {
            get
            {
                return Row.OnlineResource;
            }
            set
            {
                Row.OnlineResource = value;
                // The row is updated before the notification, so listeners that read
                // OnlineResource on the event see the new value; there is no equality check, so
                // setting the same value still notifies.
                OnPropertyChanged("OnlineResource");
            }
        }
        public Guid Id
        {
            get
            {
                return Row.Id;
            }
        }
        #endregion
    }
}
