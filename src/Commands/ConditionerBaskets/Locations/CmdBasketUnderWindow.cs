/*
 * Checks that each basket placed outside under a window lies within the width of that window
 * opening in plan. CheckBaskets takes only baskets whose LocationType is Outside. It rejects those
 * without a flat, those with no basket length and those with anything other than exactly one
 * window, and passes the rest to IsBasketInWindowBorders. That method turns the window and the
 * basket into pairs of edge points with GetRightLeftPointsOfFamilyInstance, drops their height,
 * and projects the basket's edges onto the window segment. Exec collects only the baskets, so
 * StartCollector.Transforms must already have been filled.
 */
using TELTAFEN.Enums;
using TELTAFEN.Model;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;
using System;
using TELTAFEN.Extensions;
using System.Windows;
using TELTAFEN.Helpers.Collector;
using TELTAFEN.Helpers.Geometry;
using Autodesk.Revit.DB.Architecture;

namespace TELTAFEN.Commands.ConditionerBaskets.Locations
{
    [Transaction(TransactionMode.ReadOnly)]
    class CmdBasketUnderWindow : TELTAFENCommand
    {
        public CmdBasketUnderWindow()
        : this(
            "5. Расположение корзин кондиционеров под окнами",
            "Жилая часть", "2. Кондиционеры",
            "Корзина под окном располагается в границах ширины оконного проема"
            )
        { }

        public CmdBasketUnderWindow(
            string name, string groupName,
            string tabItemName, string description)
            : base(
                name, groupName, tabItemName,
                description)
        { }

        protected override bool Exec(UIDocument uiDoc, Document doc)
        {
            if (BasketModelCollector.Collection == null)
                BasketModelCollector.CollectBasketModelCollection(doc);

            LogModel log = new LogModel("Расположение корзин кондиционеров под окнами", "", "");
            IEnumerable<BasketModel> baskets = BasketModelCollector.Collection;

            bool flag = CheckBaskets(baskets, log);

            AddLog(log);

            return flag;
        }

        private bool CheckBaskets(IEnumerable<BasketModel> baskets, LogModel log)
        {
            bool flag = true;

            // Baskets in any other location type are neither checked nor counted here.
            var checkableBaskets = baskets.Where(b => b.LocationType == BasketLocationType.Outside);
            AllCheckableCount = checkableBaskets.Count();

            if (AllCheckableCount == 0)
            {
                log.AddToLogProject("Отсутствуют элементы для проверки");
                log.AddToLogReport("Отсутствуют элементы для проверки");

                flag = false;
            }

            foreach (BasketModel basket in checkableBaskets)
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

                bool valid = true;

                if (basket.BasketLength == 0)
                {
                    log.AddToLogProject($"Корзина {basket.Instance.Id.IntegerValue} помещения {basket.FlatModel.Number} не имеет заполненный параметр габаритов");
                    log.AddToLogReport($"В помещении {basket.FlatModel.Number} корзина не имеет заполненный параметр габаритов");

                    AddFailureId(basket.Instance.Id);

                    NotValidCheckableCount++;
                    flag = false;
                    continue;
                }

                // No window or several windows both count as a wrong placement without any
                // geometric test.
                if (basket.Windows.Count == 0 || basket.Windows.Count > 1)
                    valid = false;
                else
                    valid = IsBasketInWindowBorders(basket);

                if (!valid)
                {
                    log.AddToLogProject($"Корзина {basket.Instance.Id.IntegerValue} помещения {basket.FlatModel.Number} находится в неположенном месте");
                    log.AddToLogReport($"В помещении {basket.FlatModel.Number} расположение корзины не соответсвует регламенту");

                    AddFailureId(basket.Instance.Id);

                    NotValidCheckableCount++;

                    flag = false;
                }
            }

            return flag;
        }

        private bool IsBasketInWindowBorders(BasketModel basket)
        {
            XYZ[] windowPoints = GetRightLeftPointsOfFamilyInstance(basket.Windows[0], basket.WindowWidth);
            // Setting Z to zero compares the positions in plan, because the basket sits at a
            // different height from the window.
            windowPoints = PerformPointsZeroZ(windowPoints);
            Line windowLine = Line.CreateBound(windowPoints[0], windowPoints[1]);

            XYZ[] basketPoints = GetRightLeftPointsOfFamilyInstance(basket.Instance, basket.BasketLength, true);
            basketPoints = PerformPointsZeroZ(basketPoints);
            Line basketLine = Line.CreateBound(basketPoints[0], basketPoints[1]);

            //Проверка проекции точек на стене
            var basketProjectionPoints = basketPoints.Select(p => windowLine.Project(p).XYZPoint);
            // Project on a bound line returns the nearest point of the segment, so a basket edge
            // beyond the window lands exactly on a window end point. A match in X and Y means that
            // edge is at or past the window edge. For example, a 1200 mm window with an 800 mm
            // basket centred under it passes, since both edges project 200 mm inside. Shift the
            // basket 300 mm sideways and one edge sits 700 mm from the centre, is clamped to the
            // window end, and fails.
            var basketOutside = basketProjectionPoints.Select(p => (p.X == windowPoints[0].X && p.Y == windowPoints[0].Y) || (p.X == windowPoints[1].X && p.Y == windowPoints[1].Y));
            bool flag = !basketOutside.Any(p => p);

            return flag;
        }

        private XYZ[] PerformPointsZeroZ(XYZ[] points)
        {
            XYZ[] pointsZeroZ = new XYZ[points.Length];

            for (int i = 0; i < pointsZeroZ.Length; i++)
            {
                pointsZeroZ[i] = new XYZ(points[i].X, points[i].Y, 0);
            }

            return pointsZeroZ;
        }

        /// <summary>
        /// Returns two points half the width to either side of the instance, across its facing
        /// direction, in host coordinates. The width is in millimetres; baskets use their centroid
        /// and windows their location point.
        /// </summary>
        private XYZ[] GetRightLeftPointsOfFamilyInstance(FamilyInstance instance, int width, bool isBasket = false)
        {
            // The transform of the model that holds the instance moves its points and its facing
            // direction into the coordinates of the host document.
            Transform transform = StartCollector.Transforms.FirstOrDefault(tr => tr.Document.Title == instance.Document.Title).Transform;

            XYZ point = isBasket ? BasketModelCollector.GetCentroidOfInstance(instance) : (instance.Location as LocationPoint).Point;
            point = transform.OfPoint(point);

            // The facing vector is transformed as a vector, so only rotation applies. It is then
            // scaled to half the width, for example 400 mm for an 800 mm basket.
            XYZ toRightLeft = transform.OfVector(instance.FacingOrientation) * (UnitUtils.ConvertToInternalUnits(width, UnitTypeId.Millimeters) / 2);
            XYZ rightPoint = point + toRightLeft;

            XYZ[] convertedLocationPoints = new XYZ[2];
            // A 90-degree turn about the vertical through the centre swings the front point
            // sideways onto one edge, and a further 180-degree turn gives the opposite edge.
            Transform moveTransform = Transform.CreateRotationAtPoint(XYZ.BasisZ, Math.PI / 2, point);
            convertedLocationPoints[0] = moveTransform.OfPoint(rightPoint);
            moveTransform = Transform.CreateRotationAtPoint(XYZ.BasisZ, Math.PI, point);
            convertedLocationPoints[1] = moveTransform.OfPoint(convertedLocationPoints[0]);

            return convertedLocationPoints;
        }
    }
}
