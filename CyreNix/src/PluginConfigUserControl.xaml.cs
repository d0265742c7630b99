/*
 * A WPF dialog window that holds plugin settings as bindable properties. Each setter backed by a
 * field raises PropertyChanged, so controls bound to it refresh. The settings cover locking sketch
 * elements, the up-vector choice, export type and size limits for point clouds and meshes, and a
 * list of sketch names with one selected entry. Ok and Cancel set DialogResult before closing, so
 * a caller using ShowDialog can tell which was pressed. Two text-input handlers reject keystrokes
 * that would take the point or face limit out of its range.
 */
using System;
using Inventor;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;


namespace CyreNix
{
    /// <summary>
    /// Interaction logic for PluginConfigUserControl.xaml
    /// </summary>
    public partial class PluginConfigUserControl : Window, System.ComponentModel.INotifyPropertyChanged
    {
        bool _lockSketchElements;
        public bool Config_LockSketchElements
        {
            get {return _lockSketchElements ;}
            set {_lockSketchElements=value; OnPropertyChanged("Config_LockSketchElements"); }
        }

        bool _useYAsUpVector;
        public bool Config_UseYAsUpVector
        {
            get {return _useYAsUpVector ;}
            set {_useYAsUpVector=value; OnPropertyChanged("Config_UseYAsUpVector"); }
        }

        private ExportTypeEnum _pointcloudExportType = ExportTypeEnum.TemporaryModel;
        public ExportTypeEnum Config_pointcloudExportType
        {
            get { return _pointcloudExportType; }
            set { _pointcloudExportType = value; OnPropertyChanged("Config_pointcloudExportType"); }
        }
        /// <summary>
        /// The default of 1000 lies inside the 1 to 10000 range that NumberValidationTextBoxPoints
        /// enforces.
        /// </summary>
        private uint _maxNrOfPoints = 1000;
        public uint Config_MaxNrOfPoints
        {
            get { return _maxNrOfPoints; }
            set { _maxNrOfPoints = value; OnPropertyChanged("Config_MaxNrOfPoints"); }
        }

        private ExportTypeEnum _meshExportType = ExportTypeEnum.ObjectModel;
        public ExportTypeEnum Config_meshExportType
        {
            get { return _meshExportType; }
            set { _meshExportType = value; OnPropertyChanged("Config_meshExportType"); }
        }
        /// <summary>
        /// The default of 250 lies inside the 1 to 3000 range that NumberValidationTextBoxFaces
        /// enforces.
        /// </summary>
        private uint _maxNrOfFaces = 250;
        public uint Config_MaxNrOfFaces
        {
            get { return _maxNrOfFaces; }
            set { _maxNrOfFaces = value; OnPropertyChanged("Config_MaxNrOfFaces"); }
        }

        /// <summary>
        /// Starts with five fixed entries. Config_NewSketchName appends to whichever collection
        /// this field holds at that moment.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<string> _sketchName_List = new System.Collections.ObjectModel.ObservableCollection<string> { "One", "Two", "Three", "Four", "Five" };
        public System.Collections.ObjectModel.ObservableCollection<string> Config_SketchNameList
        {
            get { return _sketchName_List; }
            set { _sketchName_List = value; OnPropertyChanged("Config_SketchNameList"); }

        }

        private string _selected_sketchName;
        public string Config_SelectedSketchName
        {
            get { return _selected_sketchName; }
            set { _selected_sketchName = value; OnPropertyChanged("Config_SelectedSketchName"); }
        }

        /// <summary>
        /// Write-only. A name is added only while nothing is selected. For example, with no
        /// selection, setting "Six" appends "Six" and selects it, and later sets are ignored until
        /// the selection is null again. Null or empty values are dropped.
        /// </summary>
        public string Config_NewSketchName
        {
            set
            {
                if (Config_SelectedSketchName != null)
                    return;

                if (!String.IsNullOrEmpty(value))
                {
                    _sketchName_List.Add(value);
                    Config_SelectedSketchName = value;
                }
            }
        }


        public PluginConfigUserControl()
        {
            this.InitializeComponent();
        }


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string info)
        {
            // With no subscribers, nothing is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
        }


        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }

        /// <summary>
        /// Setting e.Handled to true blocks the typed character. The check runs on the current text
        /// with the new character appended. For example, "1000" plus "0" gives 10000, which is
        /// allowed, while "10000" plus "0" gives 100000, which is blocked. A leading "0" parses to
        /// 0, which is below 1 and blocked. If the combined text overflows uint, the failed parse
        /// leaves uiVal at 0, so the range check blocks it as well.
        /// </summary>
        private void NumberValidationTextBoxPoints(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            uint uiVal;
            // First of all, if it's not a number, than not:
            if (!uint.TryParse(e.Text, out uiVal))
                e.Handled = true;
            // Also then check, if it stays in range, if you add this character
            if (!uint.TryParse(tb_maxNrPoints.Text + e.Text, out uiVal))
                e.Handled = true;
            // Check if input is in range from 1 to 10k 
            if (uiVal < 1 || uiVal > 10000)
                e.Handled = true;
        }

        /// <summary>
        /// Same checks as the points handler, with a ceiling of 3000. For example, "300" plus "1"
        /// gives 3001, which is rejected.
        /// </summary>
        private void NumberValidationTextBoxFaces(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            uint uiVal;
            // First of all, if it's not a number, than not:
            if (!uint.TryParse(e.Text, out uiVal))
                e.Handled = true;
            // Also then check, if it stays in range, if you add this character
            if (!uint.TryParse(tb_maxNrFaces.Text + e.Text, out uiVal))
                e.Handled = true;
            // Check if input is in range from 1 to 3000
            if (uiVal < 1 || uiVal > 3000)
                e.Handled = true;
        }
    }
}
