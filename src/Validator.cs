using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TELTAFEN.Windows.ValidationWindow.View;
using System;
using System.Collections.Generic;
using System.Linq;
using TELTAFEN.Helpers.Collector;

namespace TELTAFEN
{
#if Release2X || Release2024
    [Transaction(TransactionMode.Manual)]
    class Validator : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            string eventName = $"Продуктовые проверки_Валидация";

            Document doc = commandData.Application.ActiveUIDocument.Document;

            try
            {

                AppDomain.CurrentDomain.AssemblyResolve -= AssemblyResolver.CurrentDomainOnAssemblyResolve;
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolver.CurrentDomainOnAssemblyResolve);

                StartCollector.CollectAll(doc);

                List<Element> radiatorsElements = StartCollector.CollectRadiators(StartCollector.Documents).Select(r => (Element)r).ToList();
                List<Validation.ValidationComponent> validationComponents = new List<Validation.ValidationComponent>
                {
                    new Validation.ValidationComponentRadiators(radiatorsElements),
                    new Validation.ValidationComponentThermalHead(radiatorsElements),
                    new Validation.ValidationComponentWindow(StartCollector.CollectWindows(StartCollector.Documents).Select(r => (Element)r).ToList()),
                    new Validation.ValidationComponentExternalWalls(StartCollector.CollectExternalWalls(StartCollector.Documents).Select(r => (Element)r).ToList()),
                    new Validation.ValidationComponentLivingRooms(StartCollector.CollectLivingRooms(StartCollector.Documents).Select(r => (Element)r).ToList()),
                    new Validation.ValidationComponentRetailRooms(StartCollector.CollectRetailRooms(StartCollector.Documents).Select(r => (Element)r).ToList()),
                    new Validation.ValidationComponentPPRooms(StartCollector.CollectPPRooms(StartCollector.Documents).Select(r => (Element)r).ToList())
                };

                var validatorView = new ValidationView(validationComponents, doc);

                validatorView.Show();
                validatorView.Activate();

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
