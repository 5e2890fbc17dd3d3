/*
 * Checks that no air-conditioner basket overlaps the space in front of a window or a curtain wall,
 * by building zone solids and intersecting them with the basket's geometry. Exec makes sure
 * StartCollector's document transforms and BasketModelCollector's baskets are collected.
 * CheckBaskets then reports baskets that lack a flat or window sizes and passes the rest to
 * CheckBasket. CheckBasket builds a zone for each window with CreateSolidFromWindow and for each
 * curtain wall with CreateSolidFromCurtain, all in the basket's own document coordinates, and
 * fails on any positive intersection volume. StartCollector.Transforms needs an entry for every
 * document title involved, since each lookup dereferences its match.
 */
using TELTAFEN.Enums;
using TELTAFEN.Model;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;
using TELTAFEN.Helpers.Collector;
using TELTAFEN.Helpers.Geometry;
using System;
using TELTAFEN.Extensions;

namespace TELTAFEN.Commands.ConditionerBaskets.Locations
{
    [Transaction(TransactionMode.ReadOnly)]
    class CmdBasketProjectionOnWindow : TELTAFENCommand
    {
        public CmdBasketProjectionOnWindow()
        : this(
              "3. Расположение корзин кондиционеров в проекции окна",
              "Жилая часть", "2. Кондиционеры",
              "Проекция корзины не попадает на окно или на балконную дверь" +
              " и Корзины для кондиционеров расположены у наружней стены")
        { }

        public CmdBasketProjectionOnWindow(
            string name, string groupName,
            string tabItemName, string description)
            : base(
                name, groupName, tabItemName,
                description)
        { }

        protected override bool Exec(UIDocument uiDoc, Document doc)
        {

            // The solid builders need the transforms. Like the basket list, they are cached
            // statically and collected only while still null.
            if (StartCollector.Transforms == null)
                StartCollector.CollectAll(doc);

            if (BasketModelCollector.Collection == null)
                BasketModelCollector.CollectBasketModelCollection(doc);

            LogModel log = new LogModel("Расположение корзин кондиционеров в проекции окна", "", "");
            IEnumerable<BasketModel> baskets = BasketModelCollector.Collection;

            bool flag = CheckBaskets(baskets, log);

            AddLog(log);

            return flag;
        }

        private bool CheckBaskets(IEnumerable<BasketModel> baskets, LogModel log)
        {
            bool flag = true;

            // Every basket counts as checkable, including those later reported for a missing flat
            // or missing window sizes.
            AllCheckableCount = baskets.Count();

            if (AllCheckableCount == 0)
            {
                log.AddToLogProject("Отсутствуют элементы для проверки");
                log.AddToLogReport("Отсутствуют элементы для проверки");

                flag = false;
            }

            foreach (BasketModel basket in baskets)
            {
                if (basket.FlatModel == null)
                {
                    log.AddToLogProject("В проекте присутствуют помещения, в которых не заполнены параметры принадлежности к квартире");
                    log.AddToLogReport("В проекте присутствуют помещения, в которых не заполнены параметры принадлежности к квартире");

                    NotValidCheckableCount++;

                    AddFailureId(basket.Instance.Id);

                    flag = false;

                    continue;
                }

                // A zero width or height would give a zero-size window profile, so such baskets
                // are reported and skip the geometric test.
                if (basket.WindowWidth == 0 || basket.WindowHeight == 0)
                {
                    log.AddToLogProject($"Окно возле корзины {basket.Instance.Id.IntegerValue} помещения {basket.FlatModel.Number} имеет незаполненные параметры габаритов");
                    log.AddToLogReport($"Окно в помещении " + basket.FlatModel.Number + " имеет незаполненные параметры габаритов");

                    NotValidCheckableCount++;

                    AddFailureId(basket.Instance.Id);

                    flag = false;

                    continue;
                }

                bool valid = CheckBasket(basket);

                if (!valid)
                {
                    log.AddToLogProject($"Корзина {basket.Instance.Id.IntegerValue} помещения {basket.FlatModel.Number} находится в проекции окна");
                    log.AddToLogReport($"В помещении " + basket.FlatModel.Number + " корзина находится в проекции окна");

                    AddFailureId(basket.Instance.Id);

                    NotValidCheckableCount++;

                    flag = false;
                }
            }

            return flag;
        }

        private bool CheckBasket(BasketModel basket)
        {
            // The transform of the basket's document is matched by title. Its inverse maps host
            // coordinates back into that document, so the zones are built where the basket's own
            // solids are.
            Transform trans = StartCollector.Transforms.FirstOrDefault(t => t.Document.Title == basket.Instance.Document.Title)?.Transform;

            // The largest solid stands for the basket: with solids of volume 0.5 and 2.0, the 2.0
            // one is used. The instance needs at least one solid, since Max throws on an empty
            // sequence.
            double maxSolidVolume = basket.Instance.GetSolids().Max(s => s.Volume);
            Solid basketSolid = basket.Instance.GetSolids().FirstOrDefault(s => s.Volume == maxSolidVolume);

            bool valid = true;

            foreach (FamilyInstance window in basket.Windows)
            {
                Solid windowSolid = CreateSolidFromWindow(window, trans.Inverse, basket.WindowWidth, basket.WindowHeight);
                // Any overlap, however small, makes the basket invalid; the loops still go through
                // all windows and curtain walls.
                double intersectedVolume = BooleanOperationsUtils.ExecuteBooleanOperation(basketSolid, windowSolid, BooleanOperationsType.Intersect).Volume;

                if (intersectedVolume > 0)
                    valid = false;
            }

            foreach (Wall curtain in basket.Curtains)
            {
                // Zones for curtain walls are as tall as the unbounded height of the basket's
                // room.
                Solid windowSolid = CreateSolidFromCurtain(curtain, trans.Inverse, basket.Room.UnboundedHeight);
                double intersectedVolume = BooleanOperationsUtils.ExecuteBooleanOperation(basketSolid, windowSolid, BooleanOperationsType.Intersect).Volume;

                if (intersectedVolume > 0)
                    valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Builds the zone in front of a window: a vertical rectangle with the window's width and
        /// height in millimetres, centred on the window's location point with its base at that
        /// point, swept along the facing direction. The transform parameter maps host coordinates
        /// into the basket's document.
        /// </summary>
        private Solid CreateSolidFromWindow(FamilyInstance window, Transform transform, int windowWidth, int windowHeight)
        {
            Transform trans = StartCollector.Transforms.FirstOrDefault(tr => tr.Document.Title == window.Document.Title).Transform;
            // The location point goes from the window's document into host coordinates through
            // trans, and then into the basket's document through transform.
            XYZ p0 = transform.OfPoint(trans.OfPoint((window.Location as LocationPoint).Point));
            double width = UnitUtils.ConvertToInternalUnits(windowWidth, UnitTypeId.Millimeters);
            double half_width = width / 2;
            double height = UnitUtils.ConvertToInternalUnits(windowHeight, UnitTypeId.Millimeters);

            // Turning the facing direction 90 degrees about the vertical gives the horizontal
            // direction along the wall; scaled by half the width it reaches each side. A 1200 mm
            // window gives 600 mm each way.
            Transform rotation = Transform.CreateRotationAtPoint(XYZ.BasisZ, Math.PI / 2, new XYZ());
            XYZ vec = rotation.OfPoint(window.FacingOrientation) * half_width;

            // The lines run from p0 to the right edge, up, across the top, down the left edge and
            // back to p0, closing the rectangle through its bottom centre.
            List<Curve> curves = new List<Curve>()
            {
                Line.CreateBound(p0, p0 + vec),
                Line.CreateBound(p0 + vec, p0 + vec + XYZ.BasisZ * height),
                Line.CreateBound(p0 + vec + XYZ.BasisZ * height, p0 - vec + XYZ.BasisZ * height),
                Line.CreateBound(p0 - vec + XYZ.BasisZ * height, p0 - vec),
                Line.CreateBound(p0 - vec, p0),
            };

            //Создаем солид
            List<Curve> loop = GeometryHelper.OrderForLoopByStartPoints(curves);
            // The sweep distance of 3000 is in the same millimetre units that the curtain case
            // passes to this helper.
            Solid solid = GeometryHelper.CreateLoftingSolidByCurveList(loop, 3000, window.FacingOrientation);

            return solid;
        }

        /// <summary>
        /// Builds the zone around a curtain wall: a plan rectangle that reaches 3000 mm to each
        /// side of the wall's location line and is extruded upward by the given height.
        /// </summary>
        private Solid CreateSolidFromCurtain(Wall curtain, Transform transform, double height)
        {
            Transform trans = StartCollector.Transforms.FirstOrDefault(tr => tr.Document.Title == curtain.Document.Title).Transform;

            //Define end points of curtain
            Curve curve = (curtain.Location as LocationCurve).Curve.CreateTransformed(trans).CreateTransformed(transform);
            XYZ direction = curtain.Orientation;
            double depth = UnitUtils.ConvertToInternalUnits(3000, UnitTypeId.Millimeters);
            
            // The curve has already been moved from the curtain's document into host coordinates
            // and then into the basket's document. Each end point then yields a point in front and
            // a point behind, giving [start+d, start−d, end+d, end−d].
            XYZ[] points = new XYZ[2] { curve.GetEndPoint(0), curve.GetEndPoint(1) };
            points = points.SelectMany(p => new List<XYZ>() { p + direction * depth, p - direction * depth }).ToArray();
            
            //Создаем солид
            List<Curve> curves = new List<Curve>()
            {
                Line.CreateBound(points[0], points[1]),
                Line.CreateBound(points[1], points[3]),
                Line.CreateBound(points[3], points[2]),
                Line.CreateBound(points[2], points[0]),
            };
            // The edges run start+d to start−d, start−d to end−d, end−d to end+d, and end+d back
            // to start+d. For a 4000 mm wall this gives a 4000 by 6000 mm footprint.
            List<Curve> loop = GeometryHelper.OrderForLoopByStartPoints(curves);
            // The height is converted from internal units back to the millimetres the helper
            // takes.
            Solid solid = GeometryHelper.CreateLoftingSolidByCurveList(loop, UnitUtils.ConvertFromInternalUnits(height, UnitTypeId.Millimeters));

            return solid;
        }
    }
}
