/*
 * Builds a square grid over the globe from a 65536-unit world grid, where longitude maps linearly
 * and latitude through an arctangent curve, and names cells by their south-west world-grid
 * coordinates in hex. The constructor fills Ref_points once with the edge longitudes and latitudes
 * for the level. Each FillCells method walks those edges row by row and replaces Cells with the
 * cells it keeps: all of them, those against a bounding box, or those overlapping a KML polygon,
 * tested by Clipper on integer coordinates from Tools. Save2kml_SelectedCells writes Cells to KML,
 * so a fill must come first; Save2kml_Total draws every cell straight from Ref_points.
 */
using ClipperLib;
using SharpKml.Base;
using SharpKml.Dom;
using SharpKml.Engine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AFS2GridGenerator
{
    /// <summary>
    /// Holds one level's cell edges and the current cell selection. Level is fixed at construction,
    /// because Ref_points and nb_cellinEarthWidth are computed only there; setting Level afterwards
    /// changes only the KML titles and descriptions.
    /// </summary>
    public class AFS2_Grid
    {
        public int Level { get; set; }
        /// <summary>
        /// Cells per side, 2^Level, so the grid has this number squared cells; Level 3 gives 8 per
        /// side and 64 cells.
        /// </summary>
        private int nb_cellinEarthWidth { get; set; }
        public double Cell_Width { get; set; }
        public double Cell_Height { get; set; }
        public double Grid_Width { get; set; }
        /// <summary>
        /// Holds n+1 edge values. Ref_points[k].X is the longitude of column edge k and
        /// Ref_points[k].Y the latitude of row edge k, both rising with k, so the cell at row i,
        /// column j spans edges j..j+1 in X and i..i+1 in Y.
        /// </summary>
        public PointD[] Ref_points { get; set; }
        /// <summary>
        /// Each FillCells method replaces this list rather than appending to it; it is null until
        /// one of them runs.
        /// </summary>
        public List<Cellule> Cells { get; set; }
        /// <summary>
        /// Used by the forward tan mapping in GetWorldGridNAme_FromLonLat and the inverse atan
        /// mapping in LonLatFromWorldGrid. Cellule keeps its own copy, which must stay equal so
        /// that cell names match polygon Ids.
        /// </summary>
        public double WorldGridConstantA = 2.3311223704144;
        /// <summary>
        /// Dividing by 180 scales longitude ±180 to ±1 before the world-grid mapping, and
        /// multiplying by it scales back.
        /// </summary>
        public int TM_PI = 180;


        public AFS2_Grid(int Level)
        {
            this.Level = Level;
            nb_cellinEarthWidth = (int)Math.Pow(2, Level);
            double EarthWidth = Math.Pow(2, 16);
            // World-grid units per cell; Level 2 gives 65536 / 4 = 16384.
            Grid_Width = EarthWidth / nb_cellinEarthWidth;

            // One more entry than cells per side, since n cells have n+1 edges.
            Ref_points = new PointD[nb_cellinEarthWidth + 1];

            for (int i = 0; i < nb_cellinEarthWidth + 1; i++)
            {
                double offsetGrid_inMeter = (Grid_Width * i);
                // The same offset is passed for both axes because longitude depends only on the
                // first coordinate and latitude only on the second, so one point yields both
                // column edge i and row edge i. For Level 2 and i = 1: 16384 / 65536 = 0.25, then
                // 2·(0.25 − 0.5) = −0.5, which gives longitude −90.
                double[] LonLat = LonLatFromWorldGrid(new double[] { offsetGrid_inMeter, offsetGrid_inMeter });
                Ref_points[i] = new PointD(LonLat[0], LonLat[1]);
            }
        }

        /// <summary>
        /// Exclusive keeps cells whose four edges all lie inside the box; Cross keeps cells with at
        /// least one x edge and one y edge inside the box, that is, a corner in it.
        /// </summary>
        public enum SelectMode
        { Exclusive, Cross }

        //---------------------World Grid Cells functions -------------------

        //Generate all Cells                


        public void Save2kml_Total()
        {
            // The outer loop j is the row and the inner loop i the column, so cells go west to
            // east within each row, starting from the south. This gives n² placemarks, for example
            // 1024 at Level 5.
            List<Polygon> AFS2Polygons = new List<Polygon>();

            for (int j = 0; j < nb_cellinEarthWidth; j++)
            {
                for (int i = 0; i < nb_cellinEarthWidth; i++)
                {
                    // pointL is the cell's south-west corner and pointR its north-east corner;
                    // GetPolygon names the polygon after pointL.
                    PointD pointL = new PointD(Ref_points[i].X, Ref_points[j].Y);
                    PointD pointR = new PointD(Ref_points[i + 1].X, Ref_points[j + 1].Y);

                    AFS2Polygons.Add(GetPolygon(pointL, pointR));
                }
            }

            // Fill opacity comes from the alpha argument 90, not from the fill colour's 30, while
            // the outline keeps its colour's 255. With ids 1 and 1 the style Id is
            // stylePolygon_1_1.
            Style polyStyle = CreateStyle(System.Windows.Media.Color.FromArgb(30, 239, 164, 11), System.Windows.Media.Color.FromArgb(255, 239, 164, 11), 3, 90, 1, 1);



            SharpKml.Dom.Document doc = new SharpKml.Dom.Document();
            doc.Name = "Aerofly SF2 GRID Level " + Level;
            // The style must be in the document, because each placemark refers to it only by #Id.
            doc.AddStyle(polyStyle);

            foreach (var item in AFS2Polygons)
            {
                Placemark placemark = Polygon2placmk(item, item.Id, polyStyle);

                StringBuilder description = new StringBuilder();
                description.AppendLine("Name: " + item.Id);
                // The first ring vertex is pointL, the south-west corner.
                description.AppendLine("Ref Point: " + "Latitude" + item.OuterBoundary.LinearRing.Coordinates.ElementAt(0).Latitude + " Longitude:" + item.OuterBoundary.LinearRing.Coordinates.ElementAt(0).Longitude);
                placemark.Description = new Description() { Text = description.ToString() };

                doc.AddFeature(placemark);
            }

            var kmlFile = KmlFile.Create(doc, true);

            // Writes to a fixed location with the level as suffix, e.g. Level 4 gives
            // kmlgrid_level_4.kml; File.Create replaces any file already there.
            string kmlFilePath = @"C:\Users\Fenvonia\source\repos\Raster_Converter\Raster_Converter\bin\Debug\kmlgrid_level_" + Level + ".kml";
            using (var stream = System.IO.File.Create(kmlFilePath))
            {
                kmlFile.Save(stream);
            }
        }



        /// <summary>
        /// Writes the current Cells, so a FillCells method must run first; before that Cells is
        /// null and the foreach throws. Each placemark is named "Area", taken from Cell2KMLPolygon.
        /// The AFS2 name, level, corner, bounding box and metric sizes go into the placemark's HTML
        /// description.
        /// </summary>
        public void Save2kml_SelectedCells(string kml_filepath)
        {

            Style polyStyle = CreateStyle(System.Windows.Media.Color.FromArgb(30, 239, 164, 11), System.Windows.Media.Color.FromArgb(255, 239, 164, 11), 3, 90, 1, 1);

            SharpKml.Dom.Document doc = new SharpKml.Dom.Document();
            doc.Name = "Aerofly SF2 GRID Level " + Level;
            doc.AddStyle(polyStyle);

            foreach (var item in Cells)
            {
                var KmlPoly = Cell2KMLPolygon(item);
                Placemark placemark = Polygon2placmk(KmlPoly, KmlPoly.Id, polyStyle);

                StringBuilder description = new StringBuilder();

                description.AppendLine("<B><span style =\"color: RGB(0, 100, 255); \">Name: </span></B>" + item.AFS2Name);
                description.AppendLine("<br><br>");
                description.AppendLine("<B><span style =\"color: RGB(0, 100, 255); \">Level: </span></B>" + Level);
                description.AppendLine("<br><br>");
                description.AppendLine("<B><span style =\"color: RGB(0, 100, 255); \">Ref Point:</span></B>");
                description.AppendLine("<br>");
                // Ring vertex 0 is (Xmin, Ymin), the south-west corner.
                description.AppendLine("<B><span style =\"color: RGB(230, 20, 0); \">Latitude: </span></B>" + KmlPoly.OuterBoundary.LinearRing.Coordinates.ElementAt(0).Latitude);
                description.AppendLine("<br>");
                description.AppendLine("<B><span style =\"color: RGB(230, 20, 0); \">Longitude: </span></B>" + KmlPoly.OuterBoundary.LinearRing.Coordinates.ElementAt(0).Longitude);
                description.AppendLine("<br><br>");

                description.AppendLine("<span style =\"color: RGB(0, 100, 255); \"><B>BoundingBox: </B>(minX;maxX;minY;maxY)</span><br>" +
                    item.Xmin + ";" + item.Xmax + ";" + item.Ymin + ";" + item.Ymax);
                description.AppendLine("<br><br>");
                // The metric sizes are filled only by SetInMeter. FillCells_INBBox and
                // FillCells_fromKML call it but FillCells does not, so after FillCells these lines
                // read 0 km. Metres are divided by 1000 and rounded to 3 decimals, e.g. 111111 m
                // gives 111.111 km.
                description.AppendLine("<B><span style =\"color: RGB(230, 20, 0); \">Height: </span></B>" + Math.Round(item.Height_InMeter/1000, 3) + " km");
                description.AppendLine("<br>");
                description.AppendLine("<B><span style =\"color: RGB(230, 20, 0); \">Top width: </span></B>" + Math.Round(item.Width_Up_InMeter / 1000,3) + " km");
                description.AppendLine("<br>");
                description.AppendLine("<B><span style =\"color: RGB(230, 20, 0); \">Bottom width: </span></B>" + Math.Round(item.Width_Down_InMeter / 1000,3) + " km");
                placemark.Description = new Description() { Text = description.ToString() };

                doc.AddFeature(placemark);
            }

            // Every polygon here has the Id "Area", so duplicate Ids are allowed.
            var kmlFile = KmlFile.Create(doc, true);

            using (var stream = System.IO.File.Create(kml_filepath))
            {
                kmlFile.Save(stream);
            }
        }

        public void FillCells_bis()
        {
            Cells = new List<Cellule>();
            for (int i = 0; i < nb_cellinEarthWidth; i++)
            {
                for (int j = 0; j < nb_cellinEarthWidth; j++)
                {
                    double cell2cellOffset_inDegre_X = Ref_points[j + 1].X - Ref_points[j].X;
                    double cell2cellOffset_inDegre_Y = Ref_points[i + 1].Y - Ref_points[i].Y;

                    Cellule mycell = new Cellule(Ref_points[j].X, Ref_points[j].Y, cell2cellOffset_inDegre_X, cell2cellOffset_inDegre_Y,true);
                    Cells.Add(mycell);
                }
            }
        }

        /// <summary>
        /// Keeps every cell, row by row from the south and west to east within a row. Each cell
        /// gets a name but no metric sizes.
        /// </summary>
        public void FillCells()
        {
            Cells = new List<Cellule>();
            for (int i = 0; i < nb_cellinEarthWidth; i++)
            {
                for (int j = 0; j < nb_cellinEarthWidth; j++)
                {
                    double xmin = Ref_points[j].X;
                    double xmax = Ref_points[j + 1].X;

                    double ymin = Ref_points[i].Y;
                    double ymax = Ref_points[i + 1].Y;
                    
                    // This overload takes xmin, xmax, ymin, ymax, unlike the offset overload,
                    // which takes minimum longitude, minimum latitude, width and height.
                    Cellule cell = new Cellule(xmin, xmax, ymin,ymax);
                    cell.SetAFS2Name();
                    Cells.Add(cell);
                }
            }
        }

        /// <summary>
        /// Bounds are in degrees, longitude for x and latitude for y. Every edge test is inclusive,
        /// so a cell edge lying exactly on a box edge counts as inside.
        /// </summary>
        public void FillCells_INBBox(double BBox_xmin,double BBox_xmax, double BBox_ymin, double BBox_ymax, SelectMode Mode)
        {
            Cells = new List<Cellule>();
            for (int i = 0; i < nb_cellinEarthWidth; i++)
            {
                for (int j = 0; j < nb_cellinEarthWidth; j++)
                {
                    double Cell_xmin = Ref_points[j].X;
                    double Cell_xmax = Ref_points[j + 1].X;
                    double Cell_ymin = Ref_points[i].Y;                        
                    double Cell_ymax = Ref_points[i + 1].Y;


                    bool xmax_ok = false;
                    bool xmin_ok = false;
                    bool ymax_ok = false;
                    bool ymin_ok = false;

                    // Each flag records whether one cell edge falls within the box's range on its
                    // axis. At Level 1 with a box spanning longitude −10..10, column 0 (−180..0)
                    // has xmax inside but not xmin, so Cross can keep its cells while Exclusive
                    // rejects them.
                    if (Cell_xmax>=BBox_xmin && Cell_xmax <= BBox_xmax)
                    {
                        xmax_ok = true;
                    }
                    if (Cell_xmin >= BBox_xmin && Cell_xmin <= BBox_xmax)
                    {
                        xmin_ok = true;
                    }

                    if (Cell_ymax >= BBox_ymin && Cell_ymax <= BBox_ymax)
                    {
                        ymax_ok = true;
                    }
                    if (Cell_ymin >= BBox_ymin && Cell_ymin <= BBox_ymax)
                    {
                        ymin_ok = true;
                    }

                    // The two branches differ only in their test. Since a call uses one mode, each
                    // cell is added at most once.
                    if (Mode == SelectMode.Exclusive && xmax_ok == true && xmin_ok == true && ymax_ok == true && ymin_ok == true)
                    {
                        Cellule cell = new Cellule(Cell_xmin, Cell_xmax, Cell_ymin, Cell_ymax);
                        cell.SetAFS2Name();
                        // Needed for the metric sizes that Save2kml_SelectedCells writes.
                        cell.SetInMeter();
                        Cells.Add(cell);
                    }
                    if (Mode == SelectMode.Cross && (xmax_ok == true || xmin_ok == true) && (ymax_ok == true || ymin_ok == true))
                    {
                        Cellule cell = new Cellule(Cell_xmin, Cell_xmax, Cell_ymin, Cell_ymax);
                        cell.SetAFS2Name();
                        cell.SetInMeter();
                        Cells.Add(cell);
                    }
                }
            }
        }

        /// <summary>
        /// Uses only the polygon's outer ring. A cell is kept when a corner lies in the polygon's
        /// bounding box and the Clipper intersection of the cell with the polygon is not empty, so
        /// cells only partly covered are kept too.
        /// </summary>
        public void FillCells_fromKML(Polygon KMLpolygon)
        {
            Cells = new List<Cellule>();

            //Convert KML to ClipperPolygon
            var ClipperPolygon = Tools.KMLpolygon2ClipperPolygon(KMLpolygon);

            Clipper cli = new Clipper();
            cli.AddPolygon(ClipperPolygon, PolyType.ptSubject);
            // The bounds are in scaled integers; top is the smallest Y, the southern latitude, and
            // bottom the largest.
            IntRect PolygonBounds = cli.GetBounds();

            // Dividing by the 10^7 factor returns degrees, e.g. 12500000 gives 1.25.
            double BBox_xmin = (double)PolygonBounds.left/ Tools.Double2IntFactor;
            double BBox_xmax = (double)PolygonBounds.right/ Tools.Double2IntFactor;
            double BBox_ymin = (double)PolygonBounds.top/ Tools.Double2IntFactor;
            double BBox_ymax = (double)PolygonBounds.bottom / Tools.Double2IntFactor;

            for (int i = 0; i < nb_cellinEarthWidth; i++)
            {
                for (int j = 0; j < nb_cellinEarthWidth; j++)
                {
                    double Cell_xmin = Ref_points[j].X;
                    double Cell_xmax = Ref_points[j + 1].X;
                    double Cell_ymin = Ref_points[i].Y;
                    double Cell_ymax = Ref_points[i + 1].Y;

                    // Built before the tests because CelluleIsInPolygon needs it; only the cells
                    // that are kept get a name and metric sizes.
                    Cellule cell = new Cellule(Cell_xmin, Cell_xmax, Cell_ymin, Cell_ymax);
                    bool xmax_ok = false;
                    bool xmin_ok = false;
                    bool ymax_ok = false;
                    bool ymin_ok = false;

                    if (Cell_xmax >= BBox_xmin && Cell_xmax <= BBox_xmax)
                    {
                        xmax_ok = true;
                    }
                    if (Cell_xmin >= BBox_xmin && Cell_xmin <= BBox_xmax)
                    {
                        xmin_ok = true;
                    }

                    if (Cell_ymax >= BBox_ymin && Cell_ymax <= BBox_ymax)
                    {
                        ymax_ok = true;
                    }
                    if (Cell_ymin >= BBox_ymin && Cell_ymin <= BBox_ymax)
                    {
                        ymin_ok = true;
                    }

                    // The bounding-box test comes first, so the && only runs the Clipper
                    // intersection for cells near the polygon. Using | on bools evaluates both
                    // sides but gives the same result as ||.
                    if ((xmax_ok | xmin_ok) && (ymax_ok | ymin_ok) && Tools.CelluleIsInPolygon(cell,ClipperPolygon))
                    {
                        cell.SetAFS2Name();
                        cell.SetInMeter();
                        Cells.Add(cell);
                    }
                }
            }
        }           

        /// <summary>
        /// Builds a closed lon/lat rectangle from two opposite corners. The first point is repeated
        /// at the end because a KML LinearRing must end where it starts. The Id is the world-grid
        /// name of point1.
        /// </summary>
        public Polygon GetPolygon(PointD point1, PointD point2)
        {
            // Vector takes latitude first, then longitude.
            Vector p1 = new Vector(point1.Y, point1.X);
            Vector p2 = new Vector(point1.Y, point2.X);
            Vector p3 = new Vector(point2.Y, point2.X);
            Vector p4 = new Vector(point2.Y, point1.X);

            var vectorCollection = new CoordinateCollection(new List<Vector> { p1, p2, p3, p4, p1 });


            var linearRing = new LinearRing { Coordinates = vectorCollection };
            var outterBoundary = new OuterBoundary { LinearRing = linearRing };
            var polygon = new Polygon { Id = GetWorldGridNAme_FromLonLat(point1), Extrude = true, AltitudeMode = AltitudeMode.ClampToGround, OuterBoundary = outterBoundary };

            return polygon;
        }

        //---------------------SF2 Grid functions -------------------------
        public Polygon Cell2KMLPolygon(Cellule cell)
        {
            // Same ring as Tools.Cell2KMLPolygon: (Xmin,Ymin), (Xmin,Ymax), (Xmax,Ymax),
            // (Xmax,Ymin) and back to the start. Every polygon gets the Id "Area".
            Vector p1 = new Vector(cell.Ymin, cell.Xmin);
            Vector p2 = new Vector(cell.Ymax, cell.Xmin);
            Vector p3 = new Vector(cell.Ymax, cell.Xmax);
            Vector p4 = new Vector(cell.Ymin, cell.Xmax);

            var vectorCollection = new CoordinateCollection(new List<Vector> { p1, p2, p3, p4, p1 });


            var linearRing = new LinearRing { Coordinates = vectorCollection };
            var outterBoundary = new OuterBoundary { LinearRing = linearRing };
            var polygon = new Polygon { Id = "Area", Extrude = true, AltitudeMode = AltitudeMode.ClampToGround, OuterBoundary = outterBoundary };

            return polygon;
        }

        /// <summary>
        /// The placemark refers to the style by fragment, "#" + Id, so the style must be added to
        /// the same document.
        /// </summary>
        private Placemark Polygon2placmk(Polygon polygon, string name, Style stl)
        {
            Placemark placemark = new Placemark();
            placemark.Name = name;
            placemark.Geometry = polygon;
            placemark.StyleUrl = new Uri("#" + stl.Id, UriKind.Relative);
            return placemark;
        }

        /// <summary>
        /// epaisseur becomes the line width, and FileID and IDnb only form the style Id. Color32
        /// takes alpha, blue, green and red, the order KML writes as aabbggrr, so the channels are
        /// reordered from the ARGB of the WPF colours.
        /// </summary>
        private Style CreateStyle(System.Windows.Media.Color Fill_color, System.Windows.Media.Color Line_Color, double epaisseur, byte alpha, int FileID, int IDnb)
        {

            Style myStyle = new Style
            {
                Id = "stylePolygon_" + FileID + "_" + IDnb, // set any string like "circles" and you can reference this style.
                Polygon = new PolygonStyle
                {
                    Color = new Color32(alpha, Fill_color.B, Fill_color.G, Fill_color.R),
                    Fill = true,
                    Outline = true
                },
                Line = new LineStyle
                {
                    Color = new Color32(Line_Color.A, Line_Color.B, Line_Color.G, Line_Color.R),
                    Width = epaisseur,
                }
            };

            return myStyle;
        }

        //----------------------------------------------------------------
        //Degree: Lon ; Lat
        // => WorldGrid X ; WorldGrid Y:
        public string GetWorldGridNAme_FromLonLat(PointD point)
        {
            // Longitude maps linearly onto 0..65536, and latitude through tan(A·lat/180)/A, the
            // inverse of LonLatFromWorldGrid. Both are rounded to the nearest integer (halves to
            // even) and written as uppercase hex without padding. For example, (0, 0) gives 0.5
            // and 0.5, then 32768 and 32768, written 8000_8000; longitude −180 gives X 0, written
            // 0.
            int EarthWidth = (int)Math.Pow(2, 16);
            double World_longi = point.X / TM_PI;
            double World_lati = point.Y / TM_PI;
            World_lati = Math.Tan(WorldGridConstantA * World_lati) / WorldGridConstantA;
            World_longi = (0.5 + 0.5 * World_longi);
            World_lati = (0.5 + 0.5 * World_lati);
            double X = EarthWidth * World_longi;
            double Y = EarthWidth * World_lati;

            return Convert.ToInt32(X).ToString("X") + "_" + Convert.ToInt32(Y).ToString("X");
        }


        //WorldGridName: X ; Y
        //=> Lon ; Lat
        private double[] LonLatFromWorldGrid(double[] world_grid)
        {
            // Inverse of the name mapping: divide by 65536, shift 0..1 to −1..1, undo the tan with
            // atan for latitude, then scale by 180. For example, (32768, 32768) gives (0, 0), and
            // (0, 0) gives longitude −180 and latitude −180·atan(A)/A.
            int EarthWidth = (int)Math.Pow(2, 16);
            double World_longi = world_grid[0] / EarthWidth;
            double World_lati = world_grid[1] / EarthWidth;
            World_longi = 2 * (World_longi -0.5);
            World_lati = 2 * (World_lati -0.5);                

            World_lati = (Math.Atan(WorldGridConstantA * World_lati) / WorldGridConstantA);
            World_longi = (World_longi * TM_PI);
            World_lati = (World_lati * TM_PI);

            double[] lonlat = new double[] { World_longi, World_lati };
            return lonlat;
        }
        private double GetWidthCell_inDegre(int level)
        {
            int nbCellinEarthWidth = (int)Math.Pow(2, level);
            return (360.0 / nbCellinEarthWidth); //volontairement degrés
        }

        private double GetHeightCell_inDegre(int level)
        {
            int nbCellinEarthWidth = (int)Math.Pow(2, level);
            return 175 / nbCellinEarthWidth;
        }
    }

    /// <summary>
    /// One grid cell in degrees, with Xmin/Xmax as longitudes and Ymin/Ymax as latitudes, plus an
    /// approximate metric size set by SetInMeter.
    /// </summary>
    public class Cellule
    {
        public int Level { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Width_Up_InMeter { get; set; }
        public double Width_Down_InMeter { get; set; }
        public double Height_InMeter { get; set; }

        public double WorldGridConstantA = 2.3311223704144;
        public int TM_PI = 180;

        public string AFS2Name { get; set; }
        public double Xmax { get; set; }
        public double Ymax { get; set; }
        public double Xmin { get; set; }
        public double Ymin { get; set; }

        /// <summary>
        /// Circumference in metres used by Longitude_inMeter; divided by 360 it gives about
        /// 111111.1 m per degree at the equator.
        /// </summary>
        public int CirconfTerre = 40000000;
        private double Latitude_InMeter = 111111; //exacte 111 132.9239 - 559.883cos(2φ) + 1.1757cos(4φ) - 0.0023cos(6φ)

        /// <summary>
        /// Metres per degree of longitude at the given latitude, 40000000·cos(lat)/360; at 60° this
        /// is about 55555.6.
        /// </summary>
        private double Longitude_inMeter(double latitude)  //consideration d'une planete sphérique
        {
            double lat_inrad = latitude * (Math.PI / 180);
            return (CirconfTerre * Math.Cos(lat_inrad)) / 360;
        }

        public Cellule() { }
        public Cellule(double longitude_min, double latitude_min, double width, double height, bool longlatmode)
        {
            Xmin = longitude_min;
            Ymin = latitude_min;
            Xmax = longitude_min + width;
            Ymax = latitude_min + height;
        }

        /// <summary>
        /// Width and Height are set only here and in the int overload; SetInMeter reads them.
        /// </summary>
        public Cellule(double xmin, double xmax, double ymin, double ymax)
        {
            Xmin = xmin;
            Ymin = ymin;
            Xmax = xmax;
            Ymax = ymax;
            Height = Ymax - ymin;
            Width = Xmax - Xmin;
        }

        /// <summary>
        /// Needs Width and Height in degrees. Height uses a flat 111111 m per degree; top and
        /// bottom widths use the latitudes of Ymax and Ymin, since a degree of longitude shrinks
        /// toward the poles. For a 1°×1° cell from 59° to 60°: height 111111 m, top width about
        /// 55555.6 m, bottom width about 57226 m.
        /// </summary>
        public void SetInMeter()
        {
            Height_InMeter = Height * Latitude_InMeter;
            Width_Up_InMeter = Width * Longitude_inMeter(Ymax);
            Width_Down_InMeter = Width * Longitude_inMeter(Ymin);
        }

        public Cellule(int right_Col, int left_col, int sup_Line, int inf_Line, double Width, double Height)
        {
            this.Width = Width;
            this.Height = Height;
        }

        /// <summary>
        /// Names the cell after its south-west corner (Xmin, Ymin).
        /// </summary>
        public void SetAFS2Name()
        {
            AFS2Name = GetWorldGridNAme_FromLonLat(new PointD( Xmin,Ymin));
        }

        //Degree: Lon + ; Lat
        // => WorldGrid X ; WorldGrid Y:
        public string GetWorldGridNAme_FromLonLat(PointD point)
        {
            // Same mapping as AFS2_Grid.GetWorldGridNAme_FromLonLat, but with this class's own
            // copies of A and TM_PI; both must match for cell names to equal polygon Ids.
            int EarthWidth = (int)Math.Pow(2, 16);
            double World_longi = point.X / TM_PI;
            double World_lati = point.Y / TM_PI;
            World_lati = Math.Tan(WorldGridConstantA * World_lati) / WorldGridConstantA;
            World_longi = (0.5 + 0.5 * World_longi);
            World_lati = (0.5 + 0.5 * World_lati);
            double X = EarthWidth * World_longi;
            double Y = EarthWidth * World_lati;

            return Convert.ToInt32(X).ToString("X") + "_" + Convert.ToInt32(Y).ToString("X");
        }

        /// <summary>
        /// Corners come in the order (Xmin,Ymin), (Xmax,Ymin), (Xmax,Ymax), (Xmin,Ymax), without
        /// repeating the first. Clipper treats the path as closed, and with non-zero fill a single
        /// ring is filled in either orientation.
        /// </summary>
        public PointD[] GetCornerCoords()
        {
            PointD topleftCorner = new PointD(Xmin, Ymin);
            PointD topRightCorner = new PointD(Xmax, Ymin);
            PointD lowerRightCorner = new PointD(Xmax, Ymax);
            PointD lowerLeftCorner = new PointD(Xmin, Ymax);
            return new PointD[] { topleftCorner, topRightCorner, lowerRightCorner, lowerLeftCorner };
        }
    }

    /// <summary>
    /// X is longitude and Y is latitude, in degrees, wherever a PointD holds a position.
    /// </summary>
    public struct PointD
    {
        public double X;
        public double Y;
        public PointD(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// Bridges cells and KML polygons to Clipper, which works on 64-bit integer points: degrees are
    /// multiplied by Double2IntFactor and rounded up.
    /// </summary>
    public static class Tools
    {
        public static List<IntPoint> Cellule2ClipperPolygon(Cellule cell)
        {
            List<IntPoint> polygonPoints = new List<IntPoint>();

            foreach (var point in cell.GetCornerCoords())
            {
                // Ceiling rounds up, e.g. 1.25° gives 12500000, and 0.00000001° gives 0.1, rounded
                // up to 1.
                IntPoint currentPoint = new IntPoint((Int64)(Math.Ceiling(point.X * Double2IntFactor)), (Int64)(Math.Ceiling(point.Y * Double2IntFactor)));
                polygonPoints.Add(currentPoint);
            }

            return polygonPoints;
        }

        /// <summary>
        /// Reads only the outer ring, longitude to X and latitude to Y, with the same scaling as
        /// Cellule2ClipperPolygon so both share one integer space; inner rings are ignored.
        /// </summary>
        public static List<IntPoint> KMLpolygon2ClipperPolygon(Polygon kmlPoly)
        {
            List<IntPoint> polygonPoints = new List<IntPoint>();

            foreach (var point in kmlPoly.OuterBoundary.LinearRing.Coordinates)
            {
                IntPoint currentPoint = new IntPoint((Int64)(Math.Ceiling(point.Longitude * Double2IntFactor)), (Int64)(Math.Ceiling(point.Latitude * Double2IntFactor)));
                polygonPoints.Add(currentPoint);
            }

            return polygonPoints;
        }

        /// <summary>
        /// Returns true when the intersection of the two polygons is not empty, so a partial
        /// overlap counts, not only containment.
        /// </summary>
        public static bool PolygonIsInOther (List<IntPoint> polygon2test, List<IntPoint> bigpolygon)
        {
            Clipper cli = new Clipper();
            List<List<IntPoint>> ClippingSolution = new List<List<IntPoint>>();

            cli.AddPolygon(polygon2test, PolyType.ptSubject);
            cli.AddPolygon(bigpolygon, PolyType.ptClip);
            cli.Execute(ClipType.ctIntersection, ClippingSolution, PolyFillType.pftNonZero, PolyFillType.pftNonZero);

            return ClippingSolution.Count == 0 ? false : true;
            
        }

        /// <summary>
        /// Same overlap test as PolygonIsInOther after converting the cell, so a cell that overlaps
        /// only part of the polygon returns true.
        /// </summary>
        public static bool CelluleIsInPolygon(Cellule cell2test, List<IntPoint> bigpolygon)
        {
            var cellpolygon = Cellule2ClipperPolygon(cell2test);

            Clipper cli = new Clipper();
            List<List<IntPoint>> ClippingSolution = new List<List<IntPoint>>();

            cli.AddPolygon(cellpolygon, PolyType.ptSubject);
            cli.AddPolygon(bigpolygon, PolyType.ptClip);
            cli.Execute(ClipType.ctIntersection, ClippingSolution, PolyFillType.pftNonZero, PolyFillType.pftNonZero);

            return ClippingSolution.Count == 0 ? false : true;
        }

        /// <summary>
        /// Same ring and the same Id "Area" as AFS2_Grid.Cell2KMLPolygon.
        /// </summary>
        public static Polygon Cell2KMLPolygon(Cellule cell)
        {
            Vector p1 = new Vector(cell.Ymin, cell.Xmin);
            Vector p2 = new Vector(cell.Ymax, cell.Xmin);
            Vector p3 = new Vector(cell.Ymax, cell.Xmax);
            Vector p4 = new Vector(cell.Ymin, cell.Xmax);

            var vectorCollection = new CoordinateCollection(new List<Vector> { p1, p2, p3, p4, p1 });


            var linearRing = new LinearRing { Coordinates = vectorCollection };
            var outterBoundary = new OuterBoundary { LinearRing = linearRing };
            var polygon = new Polygon { Id = "Area", Extrude = true, AltitudeMode = AltitudeMode.ClampToGround, OuterBoundary = outterBoundary };

            return polygon;
        }
        /// <summary>
        /// 10^7 units per degree, so the finest step is 10^-7 degree. The conversions and the
        /// division back to degrees in FillCells_fromKML must all use the same value.
        /// </summary>
        public static int Double2IntFactor = 10000000;

    }
}
