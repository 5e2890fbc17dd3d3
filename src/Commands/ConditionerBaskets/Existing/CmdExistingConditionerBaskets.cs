/*
 * Checks that each flat has the expected number of air-conditioner baskets, and records every
 * failure both in a log and as failed element ids. Exec fills the static BasketModelCollector only
 * while its Collection is still null, so the basket and flat lists are shared with the other
 * basket commands and reused on later runs. CheckBaskets first finds flats that no basket points
 * to. It then groups the baskets by flat and tests each group's size against the flat type. The
 * result is false as soon as any flat or group fails, or when there are no flats to check.
 */
using TELTAFEN.Helpers.Collector;
using TELTAFEN.Model;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;

namespace TELTAFEN.Commands.ConditionerBaskets.Existing
{

    [Transaction(TransactionMode.ReadOnly)]
    class CmdExistingConditionerBaskets : TELTAFENCommand
    {
        public CmdExistingConditionerBaskets()
        : this("1. Наличие корзин кондиционеров",
              "Жилая часть", 
              "2. Кондиционеры",
              "В студиях и квартирах с одной спальней предусмотрено кондиционирование только одного помещения - гостиной (наличие одной корзины)\n" +
              "В квартирах с двумя спальнями и более предусмотрено кондиционирование двух помещений: гостиной и мастер-спальни (наличие двух корзин)")
        { }
        
        public CmdExistingConditionerBaskets(string name, string groupName,
          string tabItemName, string description)
          : base(name,
                groupName, tabItemName,
                description)
        { }

        protected override bool Exec(UIDocument uiDoc, Document doc)
        {
            // Collection stays null until some command collects it, and after that every basket
            // command reads the same cached lists instead of collecting again.
            if (BasketModelCollector.Collection == null)
                BasketModelCollector.CollectBasketModelCollection(doc);

            LogModel log = new LogModel("Наличие корзин кондиционеров", "", "");
            IEnumerable<BasketModel> baskets = BasketModelCollector.Collection;
            IEnumerable<FlatBasketModel> flats = BasketModelCollector.Flats;

            bool flag = CheckBaskets(baskets, flats, log);

            AddLog(log);

            return flag;
        }

        private bool CheckBaskets(IEnumerable<BasketModel> baskets, IEnumerable<FlatBasketModel> flats, LogModel log)
        {
            // Flat types listed here expect exactly one basket; every other type, including a null
            // type, expects two.
            string[] CONDITIONER1 = { "0С", "1С" };

            bool flag = true;

            // The checkable count is the number of flats, not baskets. The invalid count starts
            // from the flats that have no basket and then grows by one per failing group.
            AllCheckableCount = flats.Count();

            // With no flats the check fails, but the grouping below still runs, so baskets without
            // a flat are still reported.
            if (AllCheckableCount == 0)
            {
                log.AddToLogProject("Отсутствуют элементы для проверки");
                log.AddToLogReport("Отсутствуют элементы для проверки");

                flag = false;
            }

            // Flats that no basket refers to, using FlatBasketModel's equality. For example, flats
            // A, B and C with baskets only in A and C leave [B].
            List<FlatBasketModel> missingFlats = flats.Except(baskets.Select(b => b.FlatModel).Distinct()).ToList();
            NotValidCheckableCount = missingFlats.Count();

            if (missingFlats.Count != 0)
            {
                // Null entries are counted in the invalid count above but produce no log line.
                foreach (FlatBasketModel f in missingFlats.Where(f => f != null))
                {
                    log.AddToLogProject($"В квартире {f.Number} отсутствуют кондиционеры");
                    log.AddToLogReport($"В квартире {f.Number} отсутствуют кондиционеры");
                    flag = false;
                }
            }

            // All baskets without a flat fall into one null-keyed group, which is logged and
            // counted once while each of its baskets is marked as failed.
            foreach (var group in baskets.GroupBy(b => b.FlatModel))
            {
                if (group.Key == null)
                {
                    log.AddToLogProject($"В проекте присутствуют помещения, в которых не заполнены параметры принадлежности к квартире");
                    log.AddToLogReport($"В проекте присутствуют помещения, в которых не заполнены параметры принадлежности к квартире");

                    NotValidCheckableCount++;

                    foreach (BasketModel basket in group)
                        AddFailureId(basket.Instance.Id);

                    flag = false;

                    continue;
                }

                string flatNumber = group.Key.Number;
                string flatType = group.Key.FlatType;
                int count = group.Count();

                // For example, type "1С" with 2 baskets, or any other type with 1, has a wrong count.
                bool isCountWrong = CONDITIONER1.Contains(flatType)
                    && count != 1
                    || !CONDITIONER1.Contains(flatType) && count != 2;

                if (isCountWrong)
                {
                    log.AddToLogProject($"Количество кондиционеров в квартире {flatNumber} не соответсвует необходимому. Тип помещения: {flatType}, количество кондиционеров: {count}");
                    log.AddToLogReport($"Количество кондиционеров в квартире {flatNumber} не соответсвует необходимому. Тип помещения: {flatType}, количество кондиционеров: {count}");

                    // Every basket of a flat with a wrong count is marked, but the flat adds only
                    // one to the invalid count.
                    foreach (BasketModel basket in group)
                        AddFailureId(basket.Instance.Id);

                    NotValidCheckableCount++;
                    flag = false;

                    continue;
                }
            }

            return flag;
        }
    }
}
