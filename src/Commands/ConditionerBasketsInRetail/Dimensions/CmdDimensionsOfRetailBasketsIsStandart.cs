/*
 * Checks retail air-conditioner baskets against the standard size by relying only on each basket's
 * IsStandart flag, as the retail collector set it. Exec builds the shared
 * RetailBasketModelCollector collection when it is still null. CheckBaskets then logs, records and
 * counts every basket whose flag is false, and AddLog receives the log before the pass flag is
 * returned.
 */
using TELTAFEN.Helpers.Collector;
using TELTAFEN.Model;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELTAFEN.Commands.ConditionerBasketsInRetail.Dimensions
{
    [Transaction(TransactionMode.Manual)]
    class CmdDimensionsOfRetailBasketsIsStandart: TELTAFENCommand
    {
        public CmdDimensionsOfRetailBasketsIsStandart()
            :this("3. Габариты корзин кондиционеров", "Коммерция", "2. Кондиционеры", "Корзина Ритейла должна иметь следующий габарит: 3200х1150х1010 (ДхШхВ)")
        { }
        public CmdDimensionsOfRetailBasketsIsStandart(string name,string groupName,string tabItemName,string description):base(name,groupName,tabItemName,description){
            
        }
        protected override bool Exec(UIDocument uiDoc, Document doc)
        {
            // The collection is built only while it is null, so later checks reuse the same basket
            // list.
            if (RetailBasketModelCollector.Collection == null)
                RetailBasketModelCollector.CollectBasketModelCollection(doc, false);
            var log = new LogModel("Габариты корзин кондиционеров", "","");
            var baskets = RetailBasketModelCollector.Collection;
            var result = CheckBaskets(baskets, log);
            AddLog(log);
            return result;
        }

        private bool CheckBaskets(IEnumerable<BasketModel> baskets, LogModel log) {
            bool result = true;
            AllCheckableCount = baskets.Count();
            // Having no baskets at all is reported in both logs and treated as a failure.
            if (AllCheckableCount==0) {
                log.AddToLogProject("Отсутствуют корзины кондиционеров коммерческих помещений");
                log.AddToLogReport("Отсутствуют корзины кондиционеров коммерческих помещений");
                result = false;
            }
            foreach (var bask in baskets) {
                // No dimension is measured here, so the flag alone decides whether a basket
                // passes.
                if (bask.IsStandart)
                    continue;
                log.AddToLogProject($"Корзина {bask.Instance.Id.IntegerValue} помещения {bask.FlatModel.Number} имеет нестандартный размер");
                log.AddToLogReport($"В помещении {bask.FlatModel.Number} корзина имеет нестандартный размер");
                AddFailureId(bask.Instance.Id);
                NotValidCheckableCount++;
                result = false;
            }
            return result;
        }
    }
}
