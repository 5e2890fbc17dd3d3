/*
 * Checks that each basket sits in a room whose name is allowed for the floor type of its flat:
 * first, typical or last floor. Exec fills the shared BasketModelCollector when it is empty.
 * CheckBaskets then reads the name of each basket's room and matches it against a fixed list for
 * that floor type. Each basket that fails is logged, counted and marked by id.
 */
using TELTAFEN.Enums;
using TELTAFEN.Model;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Linq;
using System;
using Autodesk.Revit.Attributes;
using TELTAFEN.Helpers.Collector;
using FloorType = TELTAFEN.Enums.FloorType;

namespace TELTAFEN.Commands.ConditionerBaskets.Locations
{
    [Transaction(TransactionMode.ReadOnly)]
    class CmdLocationConditionerBaskets : TELTAFENCommand
    {
        public CmdLocationConditionerBaskets()
        : this("2. Расположение корзин кондиционеров",
               "Жилая часть", "2. Кондиционеры",
               "Предусмотрены наружные блоки:\n" +
               "Для первых этажей: террасы.\n" +
               "Для типовых этажей: балконы, лоджии, под окном.\n" +
               "Для последних жилых этажей: балконы, лоджии, террасы.")
        { }

        public CmdLocationConditionerBaskets(string name, string groupName,
          string tabItemName, string description)
          : base(name,
                groupName, tabItemName,
                description)
        { }

        protected override bool Exec(UIDocument uiDoc, Document doc)
        {
            if (BasketModelCollector.Collection == null)
                BasketModelCollector.CollectBasketModelCollection(doc);

            LogModel log = new LogModel("Расположение корзин кондиционеров", "", "");
            IEnumerable<BasketModel> baskets = BasketModelCollector.Collection;

            bool flag = CheckBaskets(baskets, log);

            AddLog(log);

            return flag;
        }

        /// <summary>
        /// Первый этаж: Терраса
        /// Типовой этаж: Балкон, Лоджия, Под окном
        /// Последний этаж: Балкон, Лоджия, Терраса
        /// </summary>
        private bool CheckBaskets(IEnumerable<BasketModel> baskets, LogModel log)
        {
            bool flag = true;

            // Every basket counts as checkable, including those later reported for a missing flat.
            AllCheckableCount = baskets.Count();

            if (AllCheckableCount == 0)
            {
                log.AddToLogProject("Отсутствуют элементы для проверки");
                log.AddToLogReport("Отсутствуют элементы для проверки");

                flag = false;
            }

            // Names must match exactly, case included, because Contains compares strings by
            // default equality. The ground-terrace name is allowed only on the first floor, and
            // the plain terrace only on the last.
            string[] FIRST_FLOOR_VALID_ROOMS = { "Терраса на земле" };
            string[] TYPICAL_FLOOR_VALID_ROOMS = { "Балкон", "Лоджия", "Лоджия (холодная)" };
            string[] LAST_FLOOR_VALID_ROOMS = { "Балкон", "Лоджия", "Лоджия (холодная)", "Терраса" };

            foreach (BasketModel basket in baskets)
            {
                bool valid = true;

                if (basket.FlatModel == null)
                {
                    log.AddToLogProject($"У корзины {basket.Instance.Id.IntegerValue} не заполнены параметры помещения");
                    // The report names the basket by its section and floor parameters; a missing
                    // parameter gives null, which is written as empty text.
                    log.AddToLogReport($"У корзины {basket.Instance.LookupParameter("ADSK_Номер секции")?.AsString()} {basket.Instance.LookupParameter("ADSK_Этаж")?.AsString()} не удалось определить принадлежность к помещению");

                    AddFailureId(basket.Instance.Id);

                    NotValidCheckableCount++;

                    flag = false;

                    continue;
                }

                FloorType floorType = basket.FlatModel.FloorType;
                // Without a room the name is null, which no list contains, so the basket fails in
                // every case that looks the name up.
                string roomName = basket.Room?.get_Parameter(BuiltInParameter.ROOM_NAME).AsString();

                // A floor type that matches no case leaves valid true, so such baskets pass.
                switch (basket.FlatModel.FloorType)
                {
                    case FloorType.First:
                        {
                            valid = FIRST_FLOOR_VALID_ROOMS.Contains(roomName);

                            break;
                        }
                    // On typical floors, Outside baskets keep valid true without a room check;
                    // their position under the window is tested by CmdBasketUnderWindow.
                    case FloorType.Typical:
                        {
                            //Если корзина в помещении уже расположена под окном то остальные проверки не ведем.
                            if (basket.LocationType == BasketLocationType.Outside)
                                break;

                            valid = TYPICAL_FLOOR_VALID_ROOMS.Contains(roomName);

                            break;
                        }
                    case FloorType.Last:
                        {
                            valid = LAST_FLOOR_VALID_ROOMS.Contains(roomName);

                            break;
                        }
                }

                if (!valid)
                {
                    log.AddToLogProject($"Корзина {basket.Instance.Id.IntegerValue} помещения {basket.FlatModel.Number} находится в неположенном месте");
                    log.AddToLogReport($"В помещении " + basket.FlatModel.Number + " расположение корзины не соответсвует регламенту");

                    AddFailureId(basket.Instance.Id);

                    NotValidCheckableCount++;

                    flag = false;
                }
            }

            return flag;
        }
    }
}
