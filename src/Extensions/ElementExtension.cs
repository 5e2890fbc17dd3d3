/*
 * Extracts solid geometry from elements for volume and centroid work. GetSolids looks first inside
 * the first GeometryInstance and falls back to the element's own top-level solids. GetMaxSolid
 * then picks the largest of those solids.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELTAFEN.Extensions {
    static class ElementExtension {
        public static List<Solid> GetSolids(this Element elem) {
            try {
                var options = new Options();
                var geomElem = elem.get_Geometry(options);
                // Instance geometry is returned already placed in model coordinates.
                var instanceGeom = (geomElem.FirstOrDefault(g => g is GeometryInstance) as GeometryInstance)?.GetInstanceGeometry();
                var solidContainer = new List<Solid>();
                if (instanceGeom != null && instanceGeom.Any(i => i is Solid))
                    solidContainer = instanceGeom.OfType<Solid>().Where(s => s.Volume > 1).ToList();
                else if (geomElem != null && geomElem.Any(g => g is Solid))
                    solidContainer = geomElem.OfType<Solid>().Where(s => s.Volume > 1).ToList();
                else return null;
                return solidContainer;
            } catch (Exception) {
                return null;
            }
        }

        public static Solid GetMaxSolid(this Element elem) {
            try {
                var solids = elem.GetSolids();
                // A null or empty solid list makes Max throw, and the catch turns that into null.
                double maxVolume = solids.Max(s => s.Volume);
                var maxSolid = solids.FirstOrDefault(s => s.Volume == maxVolume);
                return maxSolid;
            } catch (Exception) {
                return null;
            }
        }
    }
}
