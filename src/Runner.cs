using TELTAFEN.Helpers.Collector;
using TELTAFEN.Model;
using TELTAFEN.Windows.CheckWindow.View;
using TELTAFEN.Windows.ValidationWindow.View;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using System;
using System.Security.Permissions;

namespace TELTAFEN
{
#if Release2X || Release2024
    [Transaction(TransactionMode.Manual)]
    class Runner : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)

        {
            string eventName = $"Продуктовые проверки_Запуск проверок";

            Document doc = commandData.Application.ActiveUIDocument.Document;

            try
            {
                AppDomain.CurrentDomain.AssemblyResolve -= AssemblyResolver.CurrentDomainOnAssemblyResolve;
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolver.CurrentDomainOnAssemblyResolve);

                StartCollector.CollectAll(doc);


                var choice = ChoiceCollector();

                if (choice == null) return Result.Cancelled;
                TaskDialog.Show("Загрузка", $"Загрузка элементов может занимать до 15 мин.");
                RoomModelCollector.CollectRoomModelCollection(doc, (bool)choice);
                PPAndRetailRoomModelCollector.CollectRoomModelCollection(doc, (bool)choice);
                BasketModelCollector.CollectBasketModelCollection(doc, (bool)choice);
                RetailBasketModelCollector.CollectBasketModelCollection(doc, (bool)choice);


                var checkView = new TELTAFENMainWindow(commandData, ref message, elements);

                checkView.Show();
                checkView.Activate();

                SOLMEREN.KLogger.Helpers.KLogger.SendLog(eventName, doc, true);

                return Result.Succeeded;
            }
            catch (Exception e)
            {
                message = e.Message;
                SOLMEREN.KLogger.Helpers.KLogger.SendLog(eventName, doc, false);
                return Result.Failed;
            }
        }
        private bool? ChoiceCollector()
        {
            bool? result = null;
            TaskDialog dlg = new TaskDialog("Что ты выберешь?");
            dlg.MainInstruction = "Произвести анализ элементов:";
            dlg.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "На текущем виде");
            dlg.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "Во всём документе");

            switch (dlg.Show())
            {
                case TaskDialogResult.CommandLink1:
                    result = true;
                    break;
                case TaskDialogResult.CommandLink2:
                    result = false;
                    break;
            }

            return result;
        }
    }
#endif
}
