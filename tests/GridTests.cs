using System;
using System.IO;
using System.Linq;
using System.Text;
using SharpKml.Dom;
using SharpKml.Engine;
using Xunit;

namespace AFS2GridGenerator.Tests
{
    public class GridTests
    {
        // Level 9 (the slider's start): cells of 0.703125° in longitude; around the equator the
        // grid lines fall at 0, ±0.7031° and 1.4061° of latitude, the names step by 0x80.
        static string[] Names(params string[] indexes) =>
            indexes.SelectMany(y => indexes.Select(x => x + "_" + y)).ToArray();

        [Fact]
        public void Typed_bounds_keep_the_crossed_cells_or_only_those_inside()
        {
            var grid = new AFS2_Grid(9);

            grid.FillCells_INBBox(-0.1, 1.5, -0.1, 1.5, AFS2_Grid.SelectMode.Cross);

            Assert.Equal(Names("7F80", "8000", "8080", "8100"), grid.Cells.Select(cell => cell.AFS2Name));
            var reference = grid.Cells.Single(cell => cell.AFS2Name == "8000_8000");
            Assert.Equal(78.123, Math.Round(reference.Height_InMeter / 1000, 3));
            Assert.Equal(78.119, Math.Round(reference.Width_Up_InMeter / 1000, 3));
            Assert.Equal(78.125, Math.Round(reference.Width_Down_InMeter / 1000, 3));

            grid.FillCells_INBBox(-0.1, 1.5, -0.1, 1.5, AFS2_Grid.SelectMode.Exclusive);

            Assert.Equal(Names("8000", "8080"), grid.Cells.Select(cell => cell.AFS2Name));
        }

        [Fact]
        public void Kml_boundary_keeps_the_cells_it_overlaps()
        {
            // A triangle in a Folder, as Google Earth saves one. Its bounding box reaches the cell
            // 8080_8080, whose south-west corner (0.703°, 0.703°) lies beyond the hypotenuse.
            const string kml = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<kml xmlns=""http://www.opengis.net/kml/2.2""><Document><Folder><Placemark><name>Area</name>
  <Polygon><outerBoundaryIs><LinearRing><coordinates>
    0.1,0.1,0 1.2,0.1,0 0.1,1.2,0 0.1,0.1,0
  </coordinates></LinearRing></outerBoundaryIs></Polygon>
</Placemark></Folder></Document></kml>";
            KmlFile kmlFile = KmlFile.Load(new MemoryStream(Encoding.UTF8.GetBytes(kml)));
            var grid = new AFS2_Grid(9);

            grid.FillCells_fromKML(kmlFile.Root.Flatten().OfType<Polygon>().First());

            Assert.Equal(new[] { "8000_8000", "8080_8000", "8000_8080" }, grid.Cells.Select(cell => cell.AFS2Name));
        }
    }
}
