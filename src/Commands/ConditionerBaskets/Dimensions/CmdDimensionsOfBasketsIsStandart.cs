/*
 * Checks that residential air-conditioner baskets use standard dimensions. Exec builds the shared
 * BasketModelCollector collection when it is still null, and CheckBaskets then goes through each
 * basket. For each failing basket it writes one message to the project log and one to the report
 * log, records the element id and adds to NotValidCheckableCount. Exec passes the log to AddLog
 * and returns the overall pass flag.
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

namespace TELTAFEN.Commands.ConditionerBaskets.Dimensions
{
    [Transaction(TransactionMode.Manual)]
    class CmdDimensionsOfBasketsIsStandart: TELTAFENCommand
    {
        /// <summary>
        /// The default constructor supplies the check's title, group, tab and description text,
        /// which are then passed to the base class.
        /// </summary>
        public CmdDimensionsOfBasketsIsStandart()
            : this("4. Габариты корзин кондиционеров", "Жилая часть", "2. Кондиционеры", "Габариты корзин приняты по стандарту:\nДля расположения корзин под окнами приняты типоразмеры  согласно стандарту \"Корзина кондиционера под окно\". Размер корзины не больше чем оконный проем;\nДля расположения корзин на летних помещениях приняты типоразмеры согласно стандарту \"Корзина кондиционера на ЛП\"")
        { }
        public CmdDimensionsOfBasketsIsStandart(string name,string groupName,string tabItemName,string description):base(name,groupName,tabItemName,description){
            
        }
        protected override bool Exec(UIDocument uiDoc, Document doc)
        {
            // The collection is built only while it is null, so later runs reuse the same baskets.
            // The false argument is passed to the collector unchanged.
            if (BasketModelCollector.Collection==null)
                BasketModelCollector.CollectBasketModelCollection(doc, false);
            var log = new LogModel("Габариты корзин кондиционеров", "","");
            var baskets = BasketModelCollector.Collection;
            var result = CheckBaskets(baskets, log);
            AddLog(log);
            return result;
        }

        private bool CheckBaskets(IEnumerable<BasketModel> baskets, LogModel log) {
            bool result = true;
            // An empty collection fails the check, and the loop below then does nothing.
            AllCheckableCount = baskets.Count();
            if (AllCheckableCount == 0) {
                log.AddToLogProject("Отсутствуют элементы для проверки");
                log.AddToLogReport("Отсутствуют элементы для проверки");
                result = false;
            }
            foreach (BasketModel basket in baskets) {
                // A basket whose IsStandart flag is already true passes without any dimension
                // test.
                if (basket.IsStandart) continue;
                // A basket with no flat link is counted as a failure and skipped, because the
                // messages further down read FlatModel.Number.
                if (basket.FlatModel == null) {
                    log.AddToLogProject("В проекте присутствуют помещения, в которых не заполнены параметры принадлежности к квартире");
                    log.AddToLogReport("В проекте присутствуют помещения, в которых не заполнены параметры принадлежности к квартире");
                    NotValidCheckableCount++;
                    AddFailureId(basket.Instance.Id);
                    result = false;
                    continue;
                }
                bool isStandart = true;
                // An inside basket fails outright when its Windows and Curtains lists hold exactly
                // two entries in total (2+0, 1+1 or 0+2). Otherwise it passes only at length 1100
                // and height 900 with a depth of 500 or 600. For example, 1100 x 900 x 600 passes
                // and 1100 x 900 x 700 fails.
                if (basket.LocationType==Enums.BasketLocationType.Inside) {
                    if ((basket.Windows.Count == 1 && basket.Curtains.Count == 1) || (basket.Windows.Count == 0 && basket.Curtains.Count == 2) || (basket.Windows.Count==2&&basket.Curtains.Count==0)) {
                        isStandart = false;
                    } else
                        isStandart = basket.BasketLength == 1100 && basket.BasketHeight == 900 && (basket.BasketDepth == 500 || basket.BasketDepth == 600);
                } else if (!basket.IsStandart)
                    isStandart = false;
                // Each non-standard basket adds one message to each log, one failure id and one to
                // NotValidCheckableCount.
                if (!isStandart) {
                    log.AddToLogProject($"Корзина {basket.Instance.Id.IntegerValue} помещения {basket.FlatModel.Number} имеет нестандартный размер");
                    log.AddToLogReport($"В помещении {basket.FlatModel.Number} корзина имеет нестандартный размер");
                    AddFailureId(basket.Instance.Id);
                    NotValidCheckableCount++;
                    result = false;
                    continue;
                }
            }
            return result;
        }
    }
}
