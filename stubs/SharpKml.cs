// Replacement for SharpKml, which no registry here serves: only the members that
// AFS2GridGenerator calls. It writes and reads KML 2.2 with System.Xml.Linq.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SharpKml.Base;
using SharpKml.Dom;

namespace SharpKml.Base
{
    public class Vector
    {
        public Vector(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public struct Color32
    {
        private readonly uint abgr;

        public Color32(byte alpha, byte blue, byte green, byte red)
        {
            abgr = (uint)(alpha << 24 | blue << 16 | green << 8 | red);
        }

        /// <summary>The KML form of a colour: aabbggrr in hex.</summary>
        public override string ToString() => abgr.ToString("x8");
    }
}

namespace SharpKml.Dom
{
    public enum AltitudeMode { ClampToGround }

    /// <summary>Every KML element; Children are the elements below it.</summary>
    public class Element
    {
        internal static readonly XNamespace Kml = "http://www.opengis.net/kml/2.2";
        internal readonly List<Element> children = new List<Element>();

        public string Id { get; set; }

        internal virtual IEnumerable<Element> Children => children;

        /// <summary>An element read from a file is not written back: only the built ones are.</summary>
        internal virtual XElement ToXml() => null;

        internal XElement Tag(string name, params object[] content) =>
            new XElement(Kml + name, Id == null ? null : new XAttribute("id", Id), content);

        internal static string Text(double value) => value.ToString(CultureInfo.InvariantCulture);
    }

    public class Document : Element
    {
        public string Name { get; set; }

        public void AddStyle(Style style) => children.Add(style);

        public void AddFeature(Placemark feature) => children.Add(feature);

        internal override XElement ToXml() => Tag("Document", new XElement(Kml + "name", Name), children.Select(child => child.ToXml()));
    }

    public class Placemark : Element
    {
        public string Name { get; set; }
        public Description Description { get; set; }
        public Uri StyleUrl { get; set; }
        public Element Geometry { get; set; }

        internal override IEnumerable<Element> Children => new[] { Geometry };

        /// <summary>
        /// This stub throws when Description or StyleUrl is null; SharpKml leaves the missing
        /// element out instead.
        /// </summary>
        internal override XElement ToXml() => Tag("Placemark", new XElement(Kml + "name", Name),
            new XElement(Kml + "description", Description.Text), new XElement(Kml + "styleUrl", StyleUrl.OriginalString), Geometry.ToXml());
    }

    public class Description
    {
        public string Text { get; set; }
    }

    public class Polygon : Element
    {
        public bool Extrude { get; set; }
        public AltitudeMode AltitudeMode { get; set; }
        public OuterBoundary OuterBoundary { get; set; }

        internal override IEnumerable<Element> Children => new[] { OuterBoundary };

        internal override XElement ToXml() => Tag("Polygon", new XElement(Kml + "extrude", Extrude ? 1 : 0),
            new XElement(Kml + "altitudeMode", "clampToGround"), OuterBoundary.ToXml());
    }

    public class OuterBoundary : Element
    {
        public LinearRing LinearRing { get; set; }

        internal override IEnumerable<Element> Children => new[] { LinearRing };

        internal override XElement ToXml() => Tag("outerBoundaryIs", LinearRing.ToXml());
    }

    public class LinearRing : Element
    {
        public CoordinateCollection Coordinates { get; set; }

        internal override XElement ToXml() => Tag("LinearRing", new XElement(Kml + "coordinates",
            string.Join(" ", Coordinates.Select(point => Text(point.Longitude) + "," + Text(point.Latitude)))));
    }

    /// <summary>The points of a ring, in order.</summary>
    public class CoordinateCollection : List<Vector>
    {
        public CoordinateCollection(IEnumerable<Vector> points) : base(points) { }
    }

    public class Style : Element
    {
        public PolygonStyle Polygon { get; set; }
        public LineStyle Line { get; set; }

        internal override IEnumerable<Element> Children => new Element[] { Line, Polygon };

        internal override XElement ToXml() => Tag("Style", Line.ToXml(), Polygon.ToXml());
    }

    public class LineStyle : Element
    {
        public Color32 Color { get; set; }
        public double Width { get; set; }

        internal override XElement ToXml() => Tag("LineStyle", new XElement(Kml + "color", Color), new XElement(Kml + "width", Text(Width)));
    }

    public class PolygonStyle : Element
    {
        public Color32 Color { get; set; }
        public bool Fill { get; set; }
        public bool Outline { get; set; }

        internal override XElement ToXml() => Tag("PolyStyle", new XElement(Kml + "color", Color),
            new XElement(Kml + "fill", Fill ? 1 : 0), new XElement(Kml + "outline", Outline ? 1 : 0));
    }
}

namespace SharpKml.Engine
{
    public class KmlFile
    {
        public Element Root { get; private set; }

        /// <summary>
        /// This stub ignores the duplicates argument and writes repeated Ids as they are; in
        /// SharpKml, passing false makes Create throw when two elements share an Id.
        /// </summary>
        public static KmlFile Create(Element root, bool duplicates) => new KmlFile { Root = root };

        public void Save(Stream stream) => new XDocument(new XElement(Element.Kml + "kml", Root.ToXml())).Save(stream);

        /// <summary>Reads a KML file: each Polygon, wherever it stands, comes back with its outer ring.</summary>
        public static KmlFile Load(Stream stream) => new KmlFile { Root = Read(XElement.Load(stream)) };

        /// <summary>
        /// This stub keeps only each Polygon's id and outer ring; other elements become bare
        /// Elements, and extrude, altitudeMode and inner rings are dropped. SharpKml parses the
        /// full document into typed objects.
        /// </summary>
        private static Element Read(XElement xml)
        {
            if (xml.Name.LocalName == "Polygon")
            {
                XElement coordinates = xml.Elements().First(child => child.Name.LocalName == "outerBoundaryIs")
                    .Descendants().First(child => child.Name.LocalName == "coordinates");
                var points = coordinates.Value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                    .Select(tuple => tuple.Split(',').Select(number => double.Parse(number, CultureInfo.InvariantCulture)).ToArray())
                    .Select(lonLat => new Vector(lonLat[1], lonLat[0]));
                var ring = new LinearRing { Coordinates = new CoordinateCollection(points) };
                return new Polygon { Id = (string)xml.Attribute("id"), OuterBoundary = new OuterBoundary { LinearRing = ring } };
            }
            var element = new Element();
            element.children.AddRange(xml.Elements().Select(Read));
            return element;
        }
    }

    public static class ElementExtensions
    {
        /// <summary>The element and every element below it.</summary>
        public static IEnumerable<Element> Flatten(this Element element) =>
            new[] { element }.Concat(element.Children.SelectMany(Flatten));
    }
}
