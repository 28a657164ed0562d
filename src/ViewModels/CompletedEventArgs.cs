/*
 * Carries the outcome of a ServiceViewModel Completed event to its handler: the raw XML, the
 * resulting service row, any error and the caller's state object. The constructor fixes all four,
 * and they are read-only outside this class.
 */
using System;
using System.Windows;
using Map.AddIn.WFS.Models;

namespace Map.AddIn.WFS.ViewModels
{
    public class CompletedEventArgs : EventArgs
    {
        public string XML
        {
            get;
            private set;
        }
        public Exception Error
        {
            get;
            private set;
        }

        public DataSetConfiguration2.ServiceRow Result
        {
            get;
            private set;
        }
        public Object UserState
        {
            get;
            private set;
        } 

        public CompletedEventArgs(string xml, DataSetConfiguration2.ServiceRow result, Exception error, Object userState)
        {
            this.Result = result;
            this.Error = error;
            this.XML = xml;
            this.UserState = userState;
        }
    }
}
