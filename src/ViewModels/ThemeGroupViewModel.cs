/*
 * Binds one theme-group row of the second configuration dataset together with the themes that
 * belong to it. The constructor fills a null Type, ValuePath or Mode with a default and writes it
 * back into the row. It then chooses the visible panel, unique values or range, from Type and
 * wraps each child theme row in a ThemeViewModel. The add and remove commands change both the
 * dataset table reached through Style and the matching observable collection, so the stored
 * configuration and the bound view stay in step.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Map.AddIn.WFS.Commands;
using Map.AddIn.WFS.Models;
using System.Windows;


namespace Map.AddIn.WFS.ViewModels
{
    public class ThemeGroupViewModel : ViewModelBase
    {
        private DataSetConfiguration2.ThemeGroupRow row;
        private DelegateCommand removeThemeGroupCommand;
        private DelegateCommand addThemeCommand;
        public StyleViewModel Style {get; private set;}
        private ObservableCollection<ThemeTypeViewModel> themeTypes = new ObservableCollection<ThemeTypeViewModel>();
        private ObservableCollection<ThemeTypeViewModel> themeGroupModes = new ObservableCollection<ThemeTypeViewModel>();
        private Visibility showRange = Visibility.Collapsed;
        private Visibility showUnique = Visibility.Collapsed;

        public ThemeGroupViewModel(DataSetConfiguration2.ThemeGroupRow row, StyleViewModel style)
        {
            this.row = row;
            this.Style = style;
            // Built per instance; the numbers are the values stored in row.Type and row.Mode.
            themeTypes.Add(new ThemeTypeViewModel(0, "Unique Values"));
            themeTypes.Add(new ThemeTypeViewModel(1, "Range"));

            themeGroupModes.Add(new ThemeTypeViewModel(0, "Default"));
            themeGroupModes.Add(new ThemeTypeViewModel(1, "Always"));
            themeGroupModes.Add(new ThemeTypeViewModel(2, "Never"));

            // The defaults go into the row itself, so the row is modified just by constructing
            // this view model.
            if (row.IsTypeNull())
                row.Type = 0;
            if (row.IsValuePathNull())
                row.ValuePath = "/";
            if (row.IsModeNull())
                row.Mode = 0;

            // Only types 0 and 1 set visibility, so any other stored Type leaves both panels
            // collapsed. Setting ThemeGroupType later does not rerun this, so ShowUnique and
            // ShowRange must be set separately.
            switch (row.Type)
            {
                case 0:
                    showRange = Visibility.Collapsed;
                    showUnique = Visibility.Visible;
                    break;
                case 1:
                    showRange = Visibility.Visible;
                    showUnique = Visibility.Collapsed;
                    break;
            }

            // Themes are read from the row's child rows only here, so rows added to the table
            // elsewhere later are not picked up.
            foreach (DataSetConfiguration2.ThemeRow themeRow in row.GetThemeRows())
            {
                themes.Add(new ThemeViewModel(themeRow, this));
            }

        }

        private ObservableCollection<ThemeViewModel> themes = new ObservableCollection<ThemeViewModel>();

        public ObservableCollection<ThemeViewModel> Themes
        {
            get { return themes; }
        }

        public ObservableCollection<ThemeTypeViewModel> ThemeTypes
        {
            get { return themeTypes; }
        }

        public ObservableCollection<ThemeTypeViewModel> ThemeGroupModes
        {
            get { return themeGroupModes; }
        }

        public string Name
        {
            get { return row.Name; }
            set 
            {
                row.Name = value;
                OnPropertyChanged("Name");
            }
        }

        public int ThemeGroupMode
        {
            get { return row.Mode; }
            set
            {
                row.Mode = value;
                OnPropertyChanged("ThemeGroupMode");
            }
        }

        public string ValuePath
        {
            get { return row.ValuePath; }
            set
            {
                // A null from the binding is ignored, and the last non-null path stays.
                if (value != null)
                {
                    row.ValuePath = value;
                    OnPropertyChanged("ValuePath");
                }
            }
        }

        public bool IsChecked
        {
            get { return row.IsChecked; }
            set 
            { 
                row.IsChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public int ThemeGroupType
        {
            get { return row.Type; }
            set 
            { 
                row.Type = value;
                OnPropertyChanged("ThemeGroupType");
            }
        }

        public Visibility ShowUnique
        {
            get
            {
                return showUnique;
            }
            set
            {
                showUnique = value;
                OnPropertyChanged("ShowUnique");
            }
        }

        public Visibility ShowRange
        {
            get
            {
                return showRange;
            }
            set
            {
                showRange = value;
                OnPropertyChanged("ShowRange");
            }
        }
        //Id
        public Guid Id
        {
            // Theme rows point back to this group through their ThemeGroupId.
            get { return row.Id; }
        }
        //RemoveThemeGroup
        public ICommand RemoveThemeGroupCommand
        {
            get
            {
                // Created on first read and reused afterwards, so bindings always get the same
                // command object.
                if (removeThemeGroupCommand == null)
                    removeThemeGroupCommand = new DelegateCommand(RemoveThemeGroup);

                return removeThemeGroupCommand;
            }
        }

        private void RemoveThemeGroup()
        {
            // The table row is removed before this view model leaves Style.ThemeGroups, and the
            // ThemeViewModels in Themes are left as they are.
            Style.LayerFeatureType.Layer.Parent.Source.ThemeGroup.RemoveThemeGroupRow(row);
            Style.ThemeGroups.Remove(this);
        }
        //AddTheme
        public ICommand AddThemeCommand
        {
            get
            {
                if (addThemeCommand == null)
                    addThemeCommand = new DelegateCommand(AddTheme);

                return addThemeCommand;
            }
        }

        private void AddTheme()
        {
            // The new row gets a fresh Id and this group's Id as ThemeGroupId before it is added,
            // which links the theme to this group; its name starts as "New Theme".
            DataSetConfiguration2.ThemeRow themeRow = Style.LayerFeatureType.Layer.Parent.Source.Theme.NewThemeRow();
            themeRow.Id = Guid.NewGuid();
            themeRow.ThemeGroupId = this.row.Id;
            themeRow.Name = "New Theme";
            Style.LayerFeatureType.Layer.Parent.Source.Theme.AddThemeRow(themeRow);
            // Wrapping the row at once also builds the theme's host feature from the row's current
            // values.
            themes.Add(new ThemeViewModel(themeRow, this));
        }

    }

}
