using TELTAFEN.Properties;
using Autodesk.Revit.UI;
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Resource = TELTAFEN.Properties.Resource;

namespace TELTAFEN
{
    class ProductChecksApp : IExternalApplication
    {
        public static string TAB_NAME = "Кедрово";
        public static string PANEL_CHECK = "Кедрово. Чек-листы";
        public static string PanelName = "";
        public static string RibbonName = "Кедрово";
        private static string _thisAssemblyPath = "";
        public static string BuildDate = "";

        public Result OnShutdown(UIControlledApplication application) => Result.Succeeded;
        public Result OnStartup(UIControlledApplication application)
        {
            try
            {
#if Debug2X || Debug2024 || Release2X || Release2024
                FillPanel(application);
#endif
            }
            catch (Exception ex)
            {
                TaskDialog.Show("ОШИБКА", ex.Message ?? "");
                return Result.Failed;
            }
            return Result.Succeeded;
        }
        private static void FillPanel(UIControlledApplication application)
        {
            _thisAssemblyPath = Assembly.GetExecutingAssembly().Location;

            try
            {
                application.CreateRibbonTab(RibbonName);
            }
            catch (Exception) { }

            RibbonPanel ribbonPanel = FindPanel(application, TAB_NAME, PANEL_CHECK) ?? application.CreateRibbonPanel(TAB_NAME, PANEL_CHECK);

            PulldownButtonData pdData = new PulldownButtonData("ARTools", "Продуктовые\nпроверки");

            var panelGroup = ribbonPanel.AddItem(pdData) as PulldownButton;

            ImageSource imageSource = GetIconSource(Resource.prodCheckIcon);
            panelGroup.LargeImage = imageSource;
            panelGroup.ToolTip = "Продуктовые проверки в Revit, предусматривающие проверки радиаторов, корзин кондиционеров и прочее";

            PushButtonData ValidationPushButtonData = CreatePushButtonData(typeof(Validator), "Валидация", Resource.EmptySmallIco);
            panelGroup.AddPushButton(ValidationPushButtonData);

            PushButtonData CheckPushButtonData = CreatePushButtonData(typeof(Runner), "Запуск проверок", Resource.EmptySmallIco);
            panelGroup.AddPushButton(CheckPushButtonData);
        }
        public static PushButton CreateButton(
            string name,
            string text,
            string thisAssemblyPath,
            string command,
            ref PulldownButton panelGroup,
            System.Drawing.Bitmap picRes,
            string toolTip)
        {
            PushButtonData pushButtonData = new PushButtonData(name, text, thisAssemblyPath, command);
            PushButton button = panelGroup.AddPushButton(pushButtonData);
            button.ToolTip = toolTip;
            if (picRes != null)
            {
                ImageSource imageSource = GetIconSource(picRes);
                button.LargeImage = imageSource;
            }
            return button;
        }
        public static ImageSource GetIconSource(System.Drawing.Bitmap bmp)
        {
            BitmapSource imageSource = Imaging.CreateBitmapSourceFromHBitmap(
                            bmp.GetHbitmap(),
                            IntPtr.Zero,
                            System.Windows.Int32Rect.Empty,
                            BitmapSizeOptions.FromEmptyOptions());
            return imageSource;
        }
        public static PushButtonData CreatePushButtonData(Type type, string label, System.Drawing.Bitmap picRes)
        {
            PushButtonData pushButtonData = new PushButtonData(
                                    type.Name,
                                    label,
                                    Assembly.GetExecutingAssembly().Location,
                                    type.FullName
                                    );
            if (picRes != null)
            {
                ImageSource imageSource = GetIconSource(picRes);
                pushButtonData.LargeImage = imageSource;
            }
            return pushButtonData;
        }

        private static RibbonPanel FindPanel(UIControlledApplication app, string tabName, string panelName)
        {
            RibbonPanel panel;
            try
            {
                panel = app.GetRibbonPanels(tabName).FirstOrDefault(p => p.Name == panelName);
            }
            catch
            {
                panel = null;
            }
            return panel;
        }
    }
}
