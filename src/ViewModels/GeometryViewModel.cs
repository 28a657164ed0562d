/*
 * Holds an id and a display name for a geometry choice; both are set in the constructor, and each
 * setter stores its value and then raises a change notification for that property.
 */
using System;

namespace Map.AddIn.WFS.ViewModels
{
    public class GeometryViewModel : ViewModelBase
    {
        private Guid id;
        private string name;

        public GeometryViewModel(Guid id, string name)
        {
            this.id = id;
            this.name = name;
        }

        public Guid Id
        {
            get { return id; }
            set
            {
                id = value;
                OnPropertyChanged("Id");
            }
        }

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
