/*
 * Revit external application with ribbon-building helpers. FillPanel adds a panel to the
 * RibbonName tab and places a pulldown on it with an icon and tooltip. It then adds two push
 * buttons bound to Runner and Validator, each with a contextual help link. The static helpers
 * convert System.Drawing bitmaps into WPF image sources. They also build button data whose command
 * class is found by full type name in the executing assembly. OnStartup returns Succeeded without
 * calling FillPanel.
 */
using System.Reflection;
using Resource = TELTAFEN.Properties.Resource;
using System;
using Autodesk.Revit.UI;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;

namespace TELTAFEN
{
    class TELTAFENApp :IExternalApplication
    {
        public static string PanelName = "";
        /// <summary>
        /// Used as the tab name in FillPanel, which does not create the tab, so the tab must
        /// already exist before that call.
        /// </summary>
        public static string RibbonName = "Кедрово.Архпрограмма и Концепция";
        private static string _thisAssemblyPath = "";
        public static string BuildDate = "";

        public Result OnShutdown(UIControlledApplication application) => Result.Succeeded;
        public Result OnStartup(UIControlledApplication application)
        {
            return Result.Succeeded;
            
        }

        private static void FillPanel(UIControlledApplication application)
        {
            _thisAssemblyPath = Assembly.GetExecutingAssembly().Location;

            RibbonPanel ribbonPanel = application.CreateRibbonPanel(RibbonName, "Продуктовые проверки");

            PulldownButtonData pdData = new PulldownButtonData("ARTools", "Проверки");

            // The cast relies on AddItem returning a PulldownButton for PulldownButtonData; the
            // next lines dereference the result without a null check.
            var panelGroup = ribbonPanel.AddItem(pdData) as PulldownButton;

            ImageSource imageSource = GetIconSource(Resource.prodCheckIcon);
            panelGroup.LargeImage = imageSource;
            panelGroup.ToolTip = "Продуктовые проверки в Revit, предусматривающие проверки радиаторов, корзин кондиционеров и прочее";

            PushButtonData CheckPushButtonData = CreatePushButtonData(typeof(Runner), "Проверка", Resource.prodCheckIcon);
            CheckPushButtonData.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, @"https://docs.example/presentation/product-checks"));
            // Both command buttons go straight onto the panel beside the pulldown, not into it, so
            // the pulldown gets no items here.
            var teltafenCheckButton = ribbonPanel.AddItem(CheckPushButtonData) as PushButton;

            PushButtonData ValidationPushButtonData = CreatePushButtonData(typeof(Validator), "Валидация", Resource.prodCheckIcon);
            ValidationPushButtonData.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, @"https://docs.example/presentation/product-checks"));
            var teltafenValidationButton = ribbonPanel.AddItem(ValidationPushButtonData) as PushButton;
        }
        /// <summary>
        /// Adds a button to the given pulldown and sets its tooltip; the large image is set only
        /// when a bitmap is supplied.
        /// </summary>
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
            // Converts the whole bitmap, since Int32Rect.Empty selects no sub-rectangle, via a GDI
            // handle from GetHbitmap.
            BitmapSource imageSource = Imaging.CreateBitmapSourceFromHBitmap(
                            bmp.GetHbitmap(),
                            IntPtr.Zero,
                            System.Windows.Int32Rect.Empty,
                            BitmapSizeOptions.FromEmptyOptions());
            return imageSource;
        }
        public static PushButtonData CreatePushButtonData(Type type, string label, System.Drawing.Bitmap picRes)
        {
            // The button's internal name is the type's short Name and its command is the FullName,
            // loaded from this assembly's file.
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
    }
}
