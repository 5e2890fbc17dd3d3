// Stand-in for a Revit model: the stand-in's own plain JSON model file, read with Newtonsoft.Json.
// Lengths in the file are in millimetres (coordinates, sizes, elevations) and are held in feet inside,
// as Revit holds them. A parameter's value is a string, {"mm": n} (a length), {"int": n} (an integer),
// or a plain number (a double as it is). See the README for the layout.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB.Architecture;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    internal static class ModelFile
    {
        private static double Mm(JToken t) => t == null || t.Type == JTokenType.Null ? 0 : UnitUtils.ConvertToInternalUnits((double)t, DisplayUnitType.DUT_MILLIMETERS);
        private static XYZ Point(JToken t) => t == null ? null : new XYZ(Mm(t[0]), Mm(t[1]), t.Count() > 2 ? Mm(t[2]) : 0);
        private static XYZ Vector(JToken t) => t == null ? null : new XYZ((double)t[0], (double)t[1], t.Count() > 2 ? (double)t[2] : 0).Normalize();
        private static ElementId Id(JToken t) => t == null || t.Type == JTokenType.Null ? ElementId.InvalidElementId : new ElementId((int)t);

        private static object Value(JToken t)
        {
            switch (t.Type)
            {
                case JTokenType.String: return (string)t;
                case JTokenType.Integer:
                case JTokenType.Float: return (double)t;
                case JTokenType.Object when t["mm"] != null: return Mm(t["mm"]);
                case JTokenType.Object when t["int"] != null: return (int)t["int"];
                case JTokenType.Object when t["id"] != null: return Id(t["id"]);
                default: return null;
            }
        }

        private static void ReadParameters(Element e, JToken parameters)
        {
            if (parameters == null) return;
            foreach (JProperty p in ((JObject)parameters).Properties()) e.Parameters[p.Name] = Value(p.Value);
        }

        public static Document Load(string path)
        {
            JObject root = JObject.Parse(File.ReadAllText(path));
            var doc = new Document { Title = (string)root["title"] ?? Path.GetFileNameWithoutExtension(path), PathName = Path.GetFullPath(path) };
            foreach (JToken l in root["levels"] ?? new JArray())
                doc.Add(new Level { Id = Id(l["id"]), Name = (string)l["name"], Elevation = Mm(l["elevation"]), CategoryValue = BuiltInCategory.OST_Levels });

            var types = new Dictionary<(string, string, string), ElementType>();
            var typeOf = new List<(Element, ElementType)>();
            foreach (JToken j in root["elements"] ?? new JArray())
            {
                Element e = Create((string)j["class"] ?? "Element");
                e.Id = Id(j["id"]);
                // A family instance without a name of its own is named after its type, as in Revit.
                e.Name = (string)j["name"] ?? (string)j["type"] ?? "";
                if (j["category"] != null) e.CategoryValue = (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), (string)j["category"]);
                e.LevelId = Id(j["level"]);
                e.HostId = Id(j["host"]);
                e.SuperComponentId = Id(j["superComponent"]);
                e.Dependents = (j["dependents"] ?? new JArray()).Select(Id).ToList();
                ReadParameters(e, j["params"]);
                if (j["point"] != null) e.Location = new LocationPoint { Point = Point(j["point"]) };
                // Every location curve is read as a straight bound Line between two points, so an
                // arc wall cannot be given, unlike in Revit. Coincident points throw from
                // CreateBound.
                if (j["curve"] != null) e.Location = new LocationCurve { Curve = Line.CreateBound(Point(j["curve"][0]), Point(j["curve"][1])) };
                if (j["family"] != null || j["type"] != null)
                {
                    // One type element per class, family and type name, shared by its instances.
                    var key = (e.GetType().Name, (string)j["family"] ?? "", (string)j["type"] ?? "");
                    if (!types.TryGetValue(key, out ElementType type))
                    {
                        // Any element with a family or type name that is neither a wall nor a
                        // floor gets a FamilySymbol, rooms and plain elements included, while a
                        // Revit room has no type.
                        type = e is Wall ? new WallType() : e is Floor ? (ElementType)new FloorType() : new FamilySymbol();
                        type.FamilyName = key.Item2;
                        type.Name = key.Item3;
                        type.CategoryValue = e.CategoryValue;
                        types[key] = type;
                    }
                    ReadParameters(type, j["typeParams"]);
                    if (type is WallType wt)
                    {
                        if (j["width"] != null) wt.Width = Mm(j["width"]);
                        if ((string)j["kind"] == "Curtain") wt.Kind = WallKind.Curtain;
                    }
                    typeOf.Add((e, type));
                }
                Fill(e, j, doc);
                doc.Add(e);
            }
            // Types take ids after every id that the file gives.
            foreach (ElementType type in types.Values) doc.Add(type);
            foreach (var (e, type) in typeOf) e.TypeId = type.Id;
            foreach (JToken v in root["views"] ?? new JArray())
            {
                var view = new View { Id = Id(v["id"]), Name = (string)v["name"], LevelId = Id(v["level"]), CategoryValue = BuiltInCategory.OST_Views };
                foreach (JToken shown in v["elements"] ?? new JArray()) view.Shown.Add((int)shown);
                doc.Add(view);
                if ((bool?)v["active"] == true || doc.ActiveView == null) doc.ActiveView = view;
            }
            return doc;
        }

        private static Element Create(string cls)
        {
            switch (cls)
            {
                case "Wall": return new Wall();
                case "Floor": return new Floor();
                case "FamilyInstance": return new FamilyInstance();
                case "Room": return new Room { CategoryValue = BuiltInCategory.OST_Rooms };
                case "RevitLinkInstance": return new RevitLinkInstance { CategoryValue = BuiltInCategory.OST_RvtLinks };
                case "Element": return new Element();
                default: throw new InvalidDataException("Unknown element class: " + cls);
            }
        }

        private static void Fill(Element e, JToken j, Document doc)
        {
            switch (e)
            {
                case FamilyInstance fi:
                    fi.FacingOrientation = Vector(j["facing"]) ?? XYZ.BasisY;
                    fi.HandOrientation = Vector(j["hand"]) ?? fi.FacingOrientation.CrossProduct(XYZ.BasisZ);
                    fi.BoxMin = Point(j["box"]?["min"]);
                    fi.BoxMax = Point(j["box"]?["max"]);
                    break;
                case Wall w:
                    w.Height = Mm(j["height"]);
                    w.BaseOffset = Mm(j["baseOffset"]);
                    w.FlippedValue = (bool?)j["flipped"] == true;
                    break;
                case Floor f:
                    f.Outline = (j["outline"] ?? new JArray()).Select(Point).ToList();
                    f.Thickness = Mm(j["thickness"]);
                    f.Top = j["top"] != null ? Mm(j["top"]) : (doc.GetElement(f.LevelId) as Level)?.Elevation ?? 0;
                    break;
                case Room r:
                    r.UnboundedHeight = Mm(j["height"]);
                    r.BaseOffset = Mm(j["baseOffset"]);
                    r.Loops = (j["boundary"] ?? new JArray()).Select(loop => loop.Select(v =>
                        (Point(v["p"]), Id(v["element"]), Id(v["linkElement"]))).ToList()).ToList();
                    break;
                case RevitLinkInstance link:
                    link.LinkPath = (string)j["path"];
                    double angle = ((double?)j["rotation"] ?? 0) * Math.PI / 180;
                    link.LinkTransform = Transform.CreateTranslation(Point(j["origin"]) ?? XYZ.Zero).Multiply(Transform.CreateRotation(XYZ.BasisZ, angle));
                    break;
            }
        }
    }
}
