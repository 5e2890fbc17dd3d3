/*
 * Checks that each retail air-conditioner basket sits at the standard height of 2500 mm above the
 * finished floor. Exec builds the shared retail basket collection when it is still null and passes
 * it to CheckBaskets. CheckBaskets turns each basket's base level offset into a floor-relative
 * height, logs and records every mismatch, and returns false when any basket failed.
 */
using TELTAFEN.Enums;
using TELTAFEN.Helpers.Collector;
using TELTAFEN.Model;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;

namespace TELTAFEN.Commands.ConditionerBasketsInRetail.Locations
{
    [Transaction(TransactionMode.Manual)]
    class CmdHeightToRetailBasket: TELTAFENCommand
    {
        private int BasketBias = 92;//Отступ верхней грани корзины от уровня чистого пола
        private int FloorThickness = 150;//Толщина пола
        /// <summary>
        /// Target height in millimetres, compared against the rounded computed height.
        /// </summary>
        private int ProperElev = 2500;
        /// <summary>
        /// This room parameter is read only to label the log messages.
        /// </summary>
        private string PremisePartNumberPN = "ADSK_Номер помещения квартиры";
        public CmdHeightToRetailBasket()
            : this("2. Расположение корзин кондиционеров", "Коммерция", "2. Кондиционеры", "Корзина должна быть расположена на отметке 2500мм от уровня чистого пола")
        { }
        public CmdHeightToRetailBasket(string name,string groupName,string tabItemName,string description):base(name,groupName,tabItemName,description){
            
        }
        protected override bool Exec(UIDocument uiDoc, Document doc)
        {
            if (RetailBasketModelCollector.Collection==null)
                RetailBasketModelCollector.CollectBasketModelCollection(doc, false);
            var log = new LogModel(Description, "", "");
            var baskets = RetailBasketModelCollector.Collection;
            var result = CheckBaskets(baskets, log);
            AddLog(log);
            return result;
        }

        private bool CheckBaskets(List<BasketModel> baskets, LogModel log) {
            // Both counters are reset, so each run starts from zero.
            NotValidCheckableCount = 0;
            AllCheckableCount = 0;
            // An empty list fails immediately and leaves both counters at zero.
            if (baskets.Count == 0) {
                string noElementLog = "Отсутсвуют элементы для проверки";
                log.AddToLogProject(noElementLog);
                log.AddToLogReport(noElementLog);
                return false;
            }
            foreach (var bask in baskets) {
                // A missing basket, room or parameter gives an empty label here instead of an
                // exception.
                string premisePartNumber = bask?.Room?.LookupParameter(PremisePartNumberPN)?.AsString()??"";
                var offsetParam = bask.Instance.get_Parameter(BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM);
                // A missing offset parameter is read as 0, which gives 0 + 92 - 150 = -58 mm and
                // so fails.
                double offset = offsetParam?.AsDouble() ?? 0;
                // The offset is stored in internal units and converted to millimetres. For
                // example, an offset of 2558 mm gives 2558 + 92 - 150 = 2500, which passes.
                double curElev = UnitUtils.ConvertFromInternalUnits(offset, UnitTypeId.Millimeters) + BasketBias - FloorThickness;
                // Rounding to whole millimetres means a height of 2499.6 counts as 2500.
                curElev = Math.Round(curElev);
                if (curElev != ProperElev) {
                    string logProject = $"В ритейле {premisePartNumber} id:{bask.Room.Id.IntegerValue} высота расположения корзины радиатора id:{bask.Instance.Id} равна {curElev} мм." +
                    $" Стандартное значение {ProperElev} мм";
                    string logReport = $"В ритейле {premisePartNumber} высота расположения корзины радиатора равна {curElev} мм." +
                    $" Стандартное значение {ProperElev} мм";
                    log.AddToLogProject(logProject);
                    log.AddToLogReport(logReport);
                    // A failure is counted only when AddFailureId returns true.
                    if (AddFailureId(bask.Instance.Id))
                        NotValidCheckableCount++;
                }
                // Every basket counts toward the total, whether it passes or fails.
                AllCheckableCount++;
            }
            if (NotValidCheckableCount>0)
                return false;
            return true;
        }

    }
}
