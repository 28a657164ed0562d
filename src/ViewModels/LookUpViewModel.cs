/*
 * Small bindable lookup items for style lists. The justification item pairs an integer id with a
 * name, and each of the others wraps a single name string. Every setter stores its value and
 * raises a change notification named after its own property. The constructors assign the fields
 * directly, so they raise no notifications.
 */
namespace Map.AddIn.WFS.ViewModels
{
    /// <summary>
    /// Id holds the numeric justification value and Name holds the text shown for it.
    /// </summary>
    public class JustificationViewModel : ViewModelBase
    {
        int id;
        string name;

        public JustificationViewModel(int id, string name)
        {
            this.id = id;
            this.name = name;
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
    }

    /// <summary>
    /// The font, text style, line style and line weight items share this same one-name shape and
    /// differ only in type.
    /// </summary>
    public class FontViewModel : ViewModelBase
    {
        string name;
        public FontViewModel(string name)
        {
            this.name = name;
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

    public class TextStyleViewModel : ViewModelBase
    {
        string name;
        public TextStyleViewModel(string name)
        {
            this.name = name;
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

    public class LineStyleViewModel : ViewModelBase
    {
        string name;
        public LineStyleViewModel(string name)
        {
            this.name = name;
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

    public class LineWeightViewModel : ViewModelBase
    {
        string name;
        public LineWeightViewModel(string name)
        {
            this.name = name;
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
