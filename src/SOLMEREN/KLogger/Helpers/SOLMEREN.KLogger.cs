using LogSenderLibrary.Senders;
using Autodesk.Revit.DB;
using System.Windows;
using ReleaseTools.Helpers;
using TELTAFEN;

namespace SOLMEREN.KLogger.Helpers
{
    internal static class KLogger
    {
        private static KafkaSender Sender { get; set; }
        public static void SendLog(string eventName, Document doc, bool res)
        {
#if Release2X || Release2024
            try
            {
                if (Sender == null) Sender = new KafkaSender();

                Sender.SendLogEventFromTemplate(eventName, doc.Title, res, BuildInfo.BuildDateTime);
            }
            catch
            {
                MessageBox.Show($"Произошла ошибка при отправке лога\nСвяжитесь с BIM-отделом Кедрово", "Ошибка логирования");
            }
#endif
        }

    }
}
