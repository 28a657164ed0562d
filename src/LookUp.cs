/*
 * Holds, as one shared instance, the choice lists that styling view models bind to: cell
 * libraries, text styles, line styles, line weights, fonts and justifications, plus fixed fill and
 * pattern mode tables. The private constructor runs during type initialization of Instance. It
 * asks AddIn.Host for each resource folder and copies every returned item into the matching
 * collection, while the fill and pattern tables come from GetFillModes and GetPatternModes. Every
 * collection except TextStyles has a setter, so replacing one changes what all later readers of
 * Instance see.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Map.AddIn.WFS.ViewModels;

namespace Map.AddIn.WFS.ViewModels
{
    public sealed class LookUp
    {
        #region Data
        /// <summary>
        /// Plain cell library names with no "&lt;None&gt;" entry, unlike cellLibraries below, which
        /// starts with one.
        /// </summary>
        private List<string> _CellLibraries=new List<string>();
        private List<FillMode> _FillModes = new List<FillMode>();
        private List<FillMode> _PatternModes = new List<FillMode>();
        private ObservableCollection<LineStyleViewModel> _LineStyles = new ObservableCollection<LineStyleViewModel>();
        private ObservableCollection<FontViewModel> _Fonts = new ObservableCollection<FontViewModel>();
        private List<string> _TextStyles = new List<string>();
        private ObservableCollection<JustificationViewModel> _Justifications = new ObservableCollection<JustificationViewModel>();
        private ObservableCollection<LineWeightViewModel> _LineWeights = new ObservableCollection<LineWeightViewModel>();
        private ObservableCollection<CellLibraryViewModel> cellLibraries = new ObservableCollection<CellLibraryViewModel>();
        #endregion

        #region Class
        /// <summary>
        /// Immutable id and label pair, shared by the fill mode and pattern mode tables.
        /// </summary>
        public class FillMode
        {
            int id;
            public int Id
            {
                get { return id; }
            }
            string name;
            public string Name
            {
                get { return name; }
            }
            public FillMode(int id, string name){
                this.id = id;
                this.name = name;
            }
        }
        #endregion

        #region Constructor
        private LookUp()
        {
            // "<None>" is added before any resource, so it stays at index 0 of CellLibraries2 and
            // TextStyles.
            cellLibraries.Add(new CellLibraryViewModel("<None>"));
            _TextStyles.Add("<None>");
            // Each item goes into both cell library lists in the same order. For example, a
            // library at index 2 of CellLibraries sits at index 3 of CellLibraries2.
            foreach (IDataItem item in AddIn.Host.GetResourceList(new DataItem("CellLibraries", "", DataItemType.folder)))
            {
                _CellLibraries.Add(item.Content);
                cellLibraries.Add(new CellLibraryViewModel(item.Content));
            }            
            // These calls replace the empty lists set up by the field initializers.
            _FillModes = GetFillModes();
            _PatternModes = GetPatternModes();

            foreach (IDataItem item in AddIn.Host.GetResourceList(new DataItem("TextStyles", "", DataItemType.folder)))
            {
                _TextStyles.Add(item.Content);
            }
            foreach (IDataItem item in AddIn.Host.GetResourceList(new DataItem("LineStyles", "", DataItemType.folder)))
            {
                _LineStyles.Add(new LineStyleViewModel(item.Content));
            }
            foreach (IDataItem item in AddIn.Host.GetResourceList(new DataItem("LineWeights", "", DataItemType.folder)))
            {
                _LineWeights.Add(new LineWeightViewModel(item.Content));
            }
            foreach (IDataItem item in AddIn.Host.GetResourceList(new DataItem("Fonts", "", DataItemType.folder)))
            {
                _Fonts.Add(new FontViewModel(item.Content));
            }
            foreach (IDataItem item in AddIn.Host.GetResourceList(new DataItem("Justifications", "", DataItemType.folder)))
            {
                // The item's Name must parse as an integer. A non-numeric name throws
                // FormatException, which fails the whole type initialization, while a null name
                // yields 0.
                _Justifications.Add(new JustificationViewModel(Convert.ToInt32(item.Name), item.Content));
            }

        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns a new list on each call, with ids 0 to 2 in order, so a mode's index equals its
        /// id.
        /// </summary>
        public List<FillMode> GetFillModes()
        {
            // This local shadows the field of the same name, so the method leaves the field
            // untouched.
            List<FillMode> _FillModes = new List<FillMode>();

            _FillModes.Add(new FillMode(0, "Not Filled"));
            _FillModes.Add(new FillMode(1, "Filled"));
            _FillModes.Add(new FillMode(2, "Outlined"));

            return _FillModes;
        }
        /// <summary>
        /// Ids run 0 to 3 in order, so the index again matches the id.
        /// </summary>
        public List<FillMode> GetPatternModes()
        {
            List<FillMode> _FillModes = new List<FillMode>();

            _FillModes.Add(new FillMode(0, "No Pattern"));
            _FillModes.Add(new FillMode(1, "Cell"));
            _FillModes.Add(new FillMode(2, "Hatch"));
            _FillModes.Add(new FillMode(3, "Crosshatch"));

            return _FillModes;
        }
        #endregion

        #region Properties
        public ObservableCollection<JustificationViewModel> Justifications
        {
            get { return _Justifications; }
            set { _Justifications = value; }
        }
        public List<string> TextStyles
        {
            get { return _TextStyles; }
        }

        public ObservableCollection<FontViewModel> Fonts
        {
            get { return _Fonts; }
            set { _Fonts = value; }
        }
        public ObservableCollection<LineStyleViewModel> LineStyles
        {
            get { return _LineStyles; }
            set { _LineStyles = value; }
        }
        public ObservableCollection<LineWeightViewModel> LineWeights
        {
            get { return _LineWeights; }
            set { _LineWeights = value; }
        }
        #endregion

        #region Singleton
        /// <summary>
        /// Built by the static initializer, so the host resource queries in the constructor happen
        /// before Instance is first read.
        /// </summary>
        public static readonly LookUp Instance = new LookUp();
        #endregion

        #region FillModes
        public List<FillMode> FillModes
        {
            get { return _FillModes; }
            set { _FillModes = value; }
        }
        public List<FillMode> PatternModes
        {
            get { return _PatternModes; }
            set { _PatternModes = value; }
        }

        public List<string> CellLibraries
        {
            get { return _CellLibraries; }
            set { _CellLibraries = value; }
        }
        /// <summary>
        /// View model counterpart of CellLibraries, with a leading "&lt;None&gt;" entry.
        /// </summary>
        public ObservableCollection<CellLibraryViewModel> CellLibraries2
        {
            get { return cellLibraries; }
            set { cellLibraries = value; }
        }

        #endregion
    }
}
