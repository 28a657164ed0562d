/*
 * Holds an integer id and a display name for a theme type; the constructor sets both without
 * notifying, and each setter stores its value and then raises a change notification for that
 * property.
 */
namespace Map.AddIn.WFS.ViewModels
{
    public class ThemeTypeViewModel : ViewModelBase
    {
        string name;
        int id;

        public ThemeTypeViewModel(int id, string name)
        {
            this.name = name;
            this.id = id;
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }

        public int Id
        {
            get { return id; }
            set
            {
                id = value;
                OnPropertyChanged("Id");
            }
        }
    }
}
