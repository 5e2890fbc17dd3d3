/*
 * Geometry helpers for Revit elements. They read the solids of an element, keep the faces whose
 * normal Z passes a threshold, flatten a face's edges into curves, and chain curves end to start
 * into an ordered loop. They can also extrude such a loop into a lofted prism and place solids in
 * the document as generic-model DirectShapes. The methods share no state. Output from one step can
 * feed the next: solid, faces, curves, ordered loop, extruded solid, DirectShape.
 */
using TELTAFEN.Extensions;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;

namespace TELTAFEN.Helpers.Geometry
{
    public static class GeometryHelper
    {
        /// <summary>
        /// Выбирает грани с нормалью <= maxZValueOfNormal из солида
        /// </summary>
        /// <param name="solid"></param>
        /// <param name="maxZValueOfNormal"></param>
        /// <returns></returns>
        public static List<Face> GetFacesFromSolidByMaxNormal(Solid solid, double maxZValueOfNormal,bool equality = false)
        {
            FaceArray faces = solid.Faces;

            List<Face> faceList = new List<Face>();
            List<Face> filteredFaces = new List<Face>();
            // FaceArray is only non-generically enumerable, so the faces are copied into a
            // List<Face> before LINQ filtering.
            foreach (Face f in faces)
            {
                faceList.Add(f);
            }
            if(equality == false)
            { 
            // The normal is sampled at parameter point (0.5, 0.5), which for a curved face
            // describes only that point. With maxZValueOfNormal = 0 this keeps vertical faces (Z =
            // 0) and downward faces (Z < 0), and drops upward ones.
            filteredFaces = faceList.Where(it => it.ComputeNormal(new UV(0.5, 0.5)).Z <= maxZValueOfNormal).ToList();
            }
            if (equality == true)
            {
                // Exact double comparison: with maxZValueOfNormal = -1 only faces whose sampled
                // normal Z is exactly -1, such as flat bottoms, are kept.
                filteredFaces = faceList.Where(it => it.ComputeNormal(new UV(0.5, 0.5)).Z == maxZValueOfNormal).ToList();
            }
            return filteredFaces;
        }

        /// <summary>
        /// Выбирает грани с нормалью >= minZValueOfNormal из солида
        /// </summary>
        /// <param name="solid"></param>
        /// <param name="minZValueOfNormal"></param>
        /// <returns></returns>
        public static List<Face> GetFacesFromSolidByMinNormal(this Solid solid, double minZValueOfNormal = -1, bool equality = false)
        {
            FaceArray faces = solid.Faces;

            List<Face> faceList = new List<Face>();
            List<Face> filteredFaces = new List<Face>();
            foreach (Face f in faces)
            {
                faceList.Add(f);
            }
            if(equality == false)
            { 
            // For a unit normal Z lies in [-1, 1], so the default -1 keeps every face; 0 keeps
            // vertical and upward faces.
            filteredFaces = faceList.Where(it => it.ComputeNormal(new UV(0.5, 0.5)).Z >= minZValueOfNormal).ToList();
            }
            if (equality == true)
            {
                filteredFaces = faceList.Where(it => it.ComputeNormal(new UV(0.5, 0.5)).Z == minZValueOfNormal).ToList();
            }


            return filteredFaces;
        }

        /// <summary>
        ///  Получение списка кривых из грани
        /// </summary>
        /// <param name="face"></param>
        /// <returns></returns>
        public static List<Curve> GetCurveListFromFace(this Face face)
        {
            List<Curve> curveLines = new List<Curve>();
            EdgeArrayArray curveArray = face.EdgeLoops;
            // Edges of all loops, outer boundary and any holes, go into one flat list with no
            // separator between loops.
            foreach (EdgeArray curveLoop in curveArray)
            {
                foreach (Edge edge in curveLoop)
                {
                    curveLines.Add(edge.AsCurve());
                }
            }

            return curveLines;
        }

        /// <summary>
        /// Последовательное упорядочивание кривых по вектору грани
        /// </summary>
        /// <param name="lineList"></param>
        /// <returns></returns>
        public static List<Curve> OrderForLoop(List<Curve> lineList)
        {

            List<Curve> orderedList = new List<Curve>();
            // The first curve is the fixed starting point of the chain; an empty list throws here.
            Curve curve = lineList[0];
            orderedList.Add(curve);
            // The curves of the list already placed, as they are or reversed.
            List<Curve> placed = new List<Curve> { curve };
            // Each pass adds at most one curve, so the outer loop bounds the work at
            // lineList.Count passes; curves that never connect are left out of the result.
            for (int i = 0; i < lineList.Count ; i++)
            {      

                Curve current = curve;
                for (int j = 0; j < lineList.Count; j++)
                {
                    Curve candidate = lineList[j];
                    // This skips the current curve so it isn't matched to itself, and every curve
                    // already placed, so the source of a reversed copy isn't placed again.
                    if (current.Equals(candidate) || placed.Contains(candidate)) continue;
                    // All curves are placed, so the chain is complete and further scanning is
                    // pointless.
                    if (orderedList.Count == lineList.Count) return orderedList;

                    bool continuesByStart = current.IsContinuedByStart(candidate);
                    bool continuesByEnd = current.IsContinuedByEnd(candidate);
                    if (continuesByStart)
                    {
                        // A curve continuing from the start is taken in its stored direction and
                        // becomes the new chain end for the next pass.
                        curve = candidate;
                        orderedList.Add(curve);
                        placed.Add(candidate);
                        break;
                    }
                    if (continuesByEnd)
                    {
                        // The candidate is rebuilt as a bound Line from its end point to its start
                        // point so the chain keeps running head to tail; the original is recorded
                        // in placed so it is not matched again.
                        curve = Line.CreateBound(candidate.GetEndPoint(1), candidate.GetEndPoint(0));
                        orderedList.Add(curve);
                        placed.Add(candidate);
                        break;
                    }
                }
            }
            return orderedList;
        }

        public static List<Curve> OrderForLoopByStartPoints(IEnumerable<Curve> lineList)
        {
            List<Curve> orderedList = new List<Curve>();

            Curve curve = lineList.First();
            orderedList.Add(curve);
            // Follows curves whose start meets the previous end until the chain closes back on the
            // first curve's start, so the input has to form a closed loop with consistent
            // direction.
            while (orderedList.Last().GetEndPoint(1).IsEqual(curve.GetEndPoint(0),5) == false)
            {
                orderedList.Add(
                    lineList.FirstOrDefault(l => 
                    l.GetEndPoint(0).IsEqual(orderedList.Last().GetEndPoint(1), 5))
                    );
            }
            return orderedList;
        }

        /// <summary>
        /// Создание списка солидов из инстанса
        /// </summary>
        /// <param name="elem"></param>
        /// <returns></returns>
        public static List<Solid> GetSolid(this Element elem)
        {
            //Получаем солид из детали
            Options gOpt = new Options();
            // References are computed so the returned faces and edges can be referenced, and
            // hidden geometry is included.
            gOpt.ComputeReferences = true;
            gOpt.IncludeNonVisibleObjects = true;
            GeometryElement geomElement = elem.get_Geometry(gOpt);
            // Only solids at the top level of the geometry are read; zero-volume solids, which
            // Revit can return as empty shells, are dropped.
            List<Solid> solids = geomElement.Where(g => g is Solid)
                    .Cast<Solid>().Where(s => s.Volume > 0).ToList();

            return solids;
        }

        /// <summary>
        /// Создание форм из солидов, возвратит True если форма была создана корректно
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="solids"></param>
        /// <returns></returns>
        public static bool CreateDsBySolids(Document doc, List<Solid> solids)
        {
            int completed = 0;
            int notCompleted = 0;
            
            // With a null document nothing is created and no dialog is shown; the method returns
            // false.
            if(doc != null)
            {
            using (Transaction t = new Transaction(doc, "Создание выдавливания"))
            {
                    t.Start();

                    foreach (Solid solid in solids)
                    {
                        // Each solid is tried separately, so one rejected shape only increments
                        // notCompleted and the rest are still committed in the same transaction.
                        try
                        {
                            DirectShape ds = DirectShape.CreateElement(doc, new ElementId(BuiltInCategory.OST_GenericModel));
                            ds.SetShape(new GeometryObject[] { solid });
                            completed++;
                        }
                        catch
                        {
                            notCompleted++;
                        }
                    }
                    t.Commit();
               
                }
                // The counts are reported to the user before the result is decided.
                TaskDialog.Show("Выдавливание создано", $"Выдавлено:{completed},не выдавлено:{notCompleted}");
            }
            // Non-short-circuit ORs: any failed solid, a null document or an empty list gives
            // false; for example 3 created and 0 failed gives true.
            if (notCompleted > 0 | doc == null | solids.Count ==0) return false;
            else              return true;
        }

        /// <summary>
        /// Создание выдавленного солида
        /// </summary>
        /// <param name="lineList"></param>
        /// <param name="heightMm"></param>
        /// <returns></returns>
        public static Solid CreateLoftingSolidByCurveList(List<Curve> lineList, double heightMm)
            => CreateLoftingSolidByCurveList(lineList, heightMm, XYZ.BasisZ);

        /// <summary>
        /// Создание выдавленного солида
        /// </summary>
        /// <param name="lineList"></param>
        /// <param name="heightMm"></param>
        /// <param name="vector"></param>
        /// <returns></returns>
        public static Solid CreateLoftingSolidByCurveList(List<Curve> lineList, double heightMm, XYZ vector)
        {
            // Millimetres are converted to Revit's internal feet: 1000 mm gives 3.2808 ft.
            double height = heightMm * 0.0032808;
            XYZ extrusionVector = vector * height;

            //Профили выдавливания
            IList<CurveLoop> profiles = new List<CurveLoop>();
            CurveLoop profile = new CurveLoop();
            CurveLoop movedProfile = new CurveLoop();

            // CurveLoop.Append requires each curve to start where the previous one ended, so
            // lineList has to be ordered head to tail, as OrderForLoop produces.
            foreach (Curve c in lineList)
            {
                profile.Append(c);
                Transform translation = Transform.CreateTranslation(extrusionVector);
                Curve movedCurve = c.CreateTransformed(translation);
                movedProfile.Append(movedCurve);
            }
            // Bottom and translated top profiles have matching curves, so the loft between them is
            // a straight prism along the vector.
            profiles.Add(profile);
            profiles.Add(movedProfile);

            SolidOptions sldOptions = new SolidOptions(ElementId.InvalidElementId, ElementId.InvalidElementId);
            // The loft is built with no material and no graphics style.
            return GeometryCreationUtilities.CreateLoftGeometry(profiles, sldOptions);
        }
        /// <summary>
        /// Получение самого объёмного солида из стены
        /// </summary>
        /// <param name="wall"></param>
        /// <returns></returns>
        public static Solid GetMaxSolidFromWall(Wall wall)
        {
            IEnumerable<Solid> solids = wall.get_Geometry(new Options())
                                            .Where(g => g is Solid)
                                            .Select(g => g as Solid);

            // Picks the first solid whose volume equals the maximum, so ties keep the earliest; a
            // wall with no top-level solids gives null.
            Solid maxSolid = solids.FirstOrDefault(s => s.Volume == solids.Max(sv => sv.Volume));

            return maxSolid;
        }
        /// <summary>
        /// Получение самого объёмного солида из семейства
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public static Solid GetMaxSolidFromInstance(FamilyInstance instance)
        {
            IEnumerable<Solid> solids = instance.get_Geometry(new Options())
                                           .Where(g => g is Solid)
                                           .Select(g => g as Solid);

            // Same selection as for walls: first solid with the largest volume, null when the
            // instance has no top-level solid.
            Solid maxSolid = solids.FirstOrDefault(s => s.Volume == solids.Max(sv => sv.Volume));

            return maxSolid;
        }
    }
}
