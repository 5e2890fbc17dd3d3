/*
 * Checks that each retail premise has air-conditioner baskets over its entrances, where the
 * entrances are the curtain walls stored on each basket. Exec reads the shared retail basket
 * collection together with its Flats list, and CheckBaskets judges each flat in turn. A flat needs
 * at least one basket and at least as many baskets as distinct curtain walls, and each basket must
 * lie over one of its own curtain walls. The placement test flattens the basket's centroid and the
 * curtain-wall lines to Z = 0 after applying per-document transforms from StartCollector, then
 * looks for an overlap.
 */
using TELTAFEN.Helpers.Collector;
using TELTAFEN.Model;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;
using TELTAFEN.Extensions;
using Autodesk.Revit.DB.Structure;

namespace TELTAFEN.Commands.ConditionerBasketsInRetail.Existing
{
    [Transaction(TransactionMode.Manual)]
    class CmdExistingRetailConditionerBaskets: TELTAFENCommand
    {
        public CmdExistingRetailConditionerBaskets()
            :this("1. Наличие корзин кондиционеров", "Коммерция", "2. Кондиционеры", "Корзины кондиционеров должны быть предусмотрены над каждым входом в Ритейл")
        { }
        public CmdExistingRetailConditionerBaskets(string name,string groupName,string tabItemName,string description):base(name,groupName,tabItemName,description){
            
        }
        protected override bool Exec(UIDocument uiDoc, Document doc)
        {
            if (RetailBasketModelCollector.Collection==null)
                RetailBasketModelCollector.CollectBasketModelCollection(doc, false);
            var log = new LogModel("Наличие корзин кондиционеров над кажым входом в ритейл", "","");
            var baskets = RetailBasketModelCollector.Collection;
            // Flats, not baskets, are the unit counted in AllCheckableCount and
            // NotValidCheckableCount.
            var flats = RetailBasketModelCollector.Flats;
            var result = CheckBaskets(baskets, flats, log);
            AddLog(log);
            return result;
        }

        private bool CheckBaskets(IEnumerable<BasketModel> baskets, IEnumerable<FlatBasketModel> flats, LogModel log) {
            bool result = true;
            AllCheckableCount = flats.Count();
            if (AllCheckableCount==0) {
                log.AddToLogProject("Отсутствуют корзины кондиционеров коммерческих помещений");
                log.AddToLogReport("Отсутствуют корзины кондиционеров коммерческих помещений");
                result = false;
            }
            foreach (var flat in flats) {
                bool isValid = true;
                // Baskets belong to a flat when their FlatModel compares equal to it with ==.
                var curBaskets = baskets.Where(b => b.FlatModel == flat);
                // Curtain walls are counted by element id across all of the flat's baskets, so a
                // wall shared by two baskets counts once. For example, 3 distinct walls with only
                // 2 baskets fails the flat.
                var npsCurtain = curBaskets.SelectMany(b => b.Curtains.Select(w => w.Id.IntegerValue)).Distinct();
                if (!curBaskets.Any()) {
                    log.AddToLogProject($"В помещении {flat.Number} отсутствуют кондиционеры");
                    log.AddToLogReport($"В помещении {flat.Number} отсутствуют кондиционеры");
                    isValid = false;
                }else if (curBaskets.Count() < npsCurtain.Count()) {
                    log.AddToLogProject($"В помещении {flat.Number} кондиционеры располагаются не над каждым входом");
                    log.AddToLogReport($"В помещении {flat.Number} кондиционеры располагаются не над каждым входом");
                    isValid = false;
                }
                // The per-basket loop runs even after a count failure. One flat can therefore log
                // several messages, yet it adds only one to NotValidCheckableCount.
                foreach (var bask in curBaskets) {
                    if (bask.Curtains.Count == 0) {
                        log.AddToLogProject($"В помещении {flat.Number} отсутствуют витражи (обычно так моделируется вход)");
                        log.AddToLogReport($"В помещении {flat.Number} отсутствуют витражи (обычно так моделируется вход)");
                        isValid = false;
                        continue;
                    }
                    // A basket over any one of its curtain walls passes; only baskets placed
                    // elsewhere get a failure id.
                    if (IsBasketNearOppositeCurtain(bask.Instance, bask.Curtains)) {
                        continue;
                    }
                    log.AddToLogProject($"Корзина кондиционера {bask.Instance.Id.IntegerValue} в помещении {bask.FlatModel.Number} располагается не над входом");
                    log.AddToLogReport($"В помещении {bask.FlatModel.Number} корзина кондиционера располагается не над входом");
                    AddFailureId(bask.Instance.Id);
                    isValid = false;
                }
                if (!isValid) {
                    NotValidCheckableCount++;
                    result = false;
                }
            }
            return result;
        }
        private bool IsBasketNearOppositeCurtain(FamilyInstance basket, IEnumerable<Wall> curtains) {
            // Transforms are matched to elements by document title.
            Transform offset = StartCollector.Transforms.FirstOrDefault(t => t.Document.Title == basket.Document.Title)?.Transform;
            XYZ firstPoint = DropPointByZ(offset.OfPoint(GetCentroidOfInstance(basket)));
            XYZ firstPointWithOffset = firstPoint + basket.FacingOrientation * 6;
            XYZ secondPointWithOffset = firstPoint - basket.FacingOrientation * 6;
            Line basketLine = Line.CreateBound(firstPointWithOffset, secondPointWithOffset);
            bool isNearOppositeCurtain = false;
            foreach (var curtain in curtains) {
                Transform curtainTransform = StartCollector.Transforms.FirstOrDefault(t => t.Document.Title == curtain.Document.Title)?.Transform;
                Curve transformedCurveCurtain = DropPointsByZ((curtain.Location as LocationCurve).Curve.CreateTransformed(curtainTransform));
                // The first curtain wall whose curve intersects the basket line ends the search
                // with true.
                if (transformedCurveCurtain.Intersect(basketLine)==SetComparisonResult.Overlap) {
                    isNearOppositeCurtain = true;
                    break;
                }
            }
            return isNearOppositeCurtain;
    }
        /// <summary>
        /// Setting Z to 0 makes the placement test ignore height differences between basket and
        /// wall.
        /// </summary>
        private XYZ DropPointByZ(XYZ point) {
            return new XYZ(point.X, point.Y, 0);
        }

        /// <summary>
        /// Only the endpoints are kept, so an arc becomes the straight chord between its ends.
        /// </summary>
        private Curve DropPointsByZ(Curve curve) {
            var startPoint = curve.GetEndPoint(0);
            var endPoint = curve.GetEndPoint(1);
            var newLine = Line.CreateBound(new XYZ(startPoint.X, startPoint.Y, 0), new XYZ(endPoint.X, endPoint.Y, 0));
            return newLine;
        }

        /// <summary>
        /// Uses the solid with the greatest volume; when several solids tie, the first one found
        /// wins.
        /// </summary>
        private XYZ GetCentroidOfInstance(FamilyInstance instance) {
            var solids = instance.GetSolids();
            var maxSolid = solids.FirstOrDefault(s => s.Volume == solids.Max(sv => sv.Volume));
            var centroid = maxSolid.ComputeCentroid();
            return centroid;
        }

    }
}
