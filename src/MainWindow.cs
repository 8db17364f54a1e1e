/*
 * Builds an AFS2_Grid at the level chosen on the slider and fills its cells from one of two
 * sources: four typed bounding-box numbers, or the first polygon in a KML file dropped onto the
 * window. It then asks for an output path and writes the selected cells as KML. The loadedKML flag
 * and boundarieKMLpath hold the shared state that picks the source. A drop sets them, while
 * editing a boundary box or starting a new drag clears them. The save dialog is a field, so its
 * file name carries over between runs until the slider clears it.
 */
using ClipperLib;
using Microsoft.Win32;
using SharpKml.Base;
using SharpKml.Dom;
using SharpKml.Engine;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Style = SharpKml.Dom.Style;
using Vector = SharpKml.Base.Vector;

namespace AFS2GridGenerator
{
    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// A single dialog is reused for every save, so the last chosen name and folder are offered
        /// again.
        /// </summary>
        SaveFileDialog saveFileDialog = new SaveFileDialog();

        /// <summary>
        /// Full path of the dropped KML file, read only while loadedKML is true.
        /// </summary>
        public string boundarieKMLpath = "";
        public bool loadedKML = false;
        public string Outkmlpath;

        public MainWindow()
        {
            InitializeComponent();
            saveFileDialog.Filter = "KML file (*.kml)|*.kml";
            saveFileDialog.Title = "Save Grid as .kml file";
            saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Test_routine();
        }


        /// <summary>
        /// Returns the chosen path, or null if the user cancels. A default name is built only when
        /// none is set: level 12 gives "AFS2_Level_12_Grid.kml" in the Personal folder.
        /// </summary>
        private string GetKMLpath(int Level)
        {

            if (saveFileDialog.FileName.Length < 1)
            {
                saveFileDialog.FileName = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\AFS2_Level_" + Level + "_Grid.kml";
            }


            if (saveFileDialog.ShowDialog() == true)
            {
                return saveFileDialog.FileName;
            }
            else
                return null;
        }


        /// <summary>
        /// Set by the first DragEnter and cleared on leave or drop, so the reset in
        /// Border_DragEnter runs once per drag.
        /// </summary>
        public bool Dragging = false;

        private void txtB_top_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Tries the current culture, then en-US, then the invariant culture, and keeps the first
        /// success. NumberStyles.Any also accepts thousands separators and currency symbols. If all
        /// three parses fail, defaultValue is returned.
        /// </summary>
        public static double GetDouble(string value, double defaultValue)
        {
            double result;

            //Try parsing in the current culture
            if (!double.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out result) &&
                //Then try in US english
                !double.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.GetCultureInfo("en-US"), out result) &&
                //Then in neutral language
                !double.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out result))
            {
                result = defaultValue;
            }

            return result;
        }
        /// <summary>
        /// Any error in filling the grid returns before the save dialog appears, so nothing is
        /// written.
        /// </summary>
        public void Test_routine()
        {
            int Level = (int)slider_level.Value;

            AFS2_Grid myGrid = new AFS2_Grid(Level);

            if ( !loadedKML)
            {
                try
                {
                    // With the invariant culture the text must use a dot as the decimal separator.
                    // A bad value, or an exception from FillCells_INBBox, reaches the single catch
                    // below.
                    double boundary_xmin = Double.Parse(txtB_left.Text, CultureInfo.InvariantCulture);
                    double boundary_xmax = Double.Parse(txtB_right.Text, CultureInfo.InvariantCulture);
                    double boundary_ymin = Double.Parse(txtB_bottom.Text, CultureInfo.InvariantCulture);
                    double boundary_ymax = Double.Parse(txtB_top.Text, CultureInfo.InvariantCulture);

                    // Left and right become the x range, bottom and top the y range, and cells are
                    // chosen with SelectMode.Cross.
                    myGrid.FillCells_INBBox(boundary_xmin, boundary_xmax, boundary_ymin, boundary_ymax, AFS2_Grid.SelectMode.Cross);
                }
                catch
                {
                    MessageBox.Show("Wrong Boundaries value !", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
            }
            else
            {
                //Load boundaries file
                KmlFile kmlFile;
                // Any failure to open or parse the file stops the run with a message.
                try
                {
                    using (var stream = File.OpenRead(boundarieKMLpath))
                    {
                        kmlFile = KmlFile.Load(stream);
                    }
                }
                catch
                {
                    MessageBox.Show("Wrong KML file !", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                var polygons = new List<Polygon>();

                if (kmlFile != null)
                {
                    // Flatten walks the whole element tree, so polygons nested in folders or
                    // placemarks are found. Only the first one found is used below.
                    foreach (var polygon in kmlFile.Root.Flatten().OfType<Polygon>())
                    {
                        polygons.Add(polygon);
                    }
                }

                if (polygons.Count == 0)
                {
                    MessageBox.Show("No polygon in KML file !", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                myGrid.FillCells_fromKML(polygons[0]);

            }

            // The dialog appears only after the grid is filled, and cancelling skips the save.
            string kmlPath = GetKMLpath(Level);

            if (kmlPath != null)
                myGrid.Save2kml_SelectedCells(kmlPath);
        }

        /// <summary>
        /// Typing in any boundary box switches back to bounding-box mode and removes the "KML
        /// Loaded" label.
        /// </summary>
        private void txtB_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (loadedKML)
            {
                loadedKML = false;
                txtB_center.Text = "";
            }
        }

        /// <summary>
        /// Clearing FileName makes GetKMLpath propose a new default name for the new level.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            lbl_level.Content = slider_level.Value;
            saveFileDialog.FileName = "";
        }

        /// <summary>
        /// A new drag drops any previously loaded KML selection and offers a Copy effect.
        /// </summary>
        private void Border_DragEnter(object sender, DragEventArgs e)
        {
            if (!Dragging)
            {
                e.Handled = true;
                e.Effects = DragDropEffects.Copy;
                Dragging = true;
                loadedKML = false;
                txtB_center.Text = "";
            }
            e.Data.GetDataPresent(DataFormats.FileDrop);
        }

        private void Border_DragLeave(object sender, DragEventArgs e)
        {
            Dragging = false;
        }

        /// <summary>
        /// Only the first dropped item is considered. A folder fails the File.Exists test and is
        /// ignored.
        /// </summary>
        private void Border_Drop(object sender, DragEventArgs e)
        {
            Dragging = false;
            var file_names = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (file_names == null || file_names.Length == 0)
                return;
            string file_path = file_names[0];

            // Check that the file exists (i.e. the user didn't drag a folder instead)
            if (System.IO.File.Exists(file_path))
            {
                FileInfo fileInfo = new FileInfo(file_path);

                // The extension check is a case-insensitive substring test: ".KML" passes, ".kmz"
                // does not.
                if (fileInfo.Extension.IndexOf("kml", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    boundarieKMLpath = fileInfo.FullName;
                    loadedKML = true;
                    txtB_center.Text = "KML Loaded";
                }

            }
        }

        /// <summary>
        /// Loads boundarieKMLpath and collects its polygons in the same way as the KML branch of
        /// Test_routine.
        /// </summary>
        void SetKMLboundaries()
        {
            //Load boundaries file
            KmlFile kmlFile;
            using (var stream = File.OpenRead(boundarieKMLpath))
            {
                kmlFile = KmlFile.Load(stream);
            }
            var polygons = new List<Polygon>();

            if (kmlFile != null)
            {
                foreach (var polygon in kmlFile.Root.Flatten().OfType<Polygon>())
                {
                    polygons.Add(polygon);
                }
            }
        }


        private double[] GetboundarieFromKML(Polygon KMLpolygon)
        {
            return null;
        }



        /// <summary>
        /// ShowDialog opens the Infos window modally and blocks until it is closed.
        /// </summary>
        private void bt_about_Click(object sender, RoutedEventArgs e)
        {
            Infos infobox = new Infos();
            infobox.ShowDialog();
        }
    }

}
