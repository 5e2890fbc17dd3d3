/*
 * Holds a window's id, width, height and bottom offset for JSON output, all in whole millimetres.
 * Width and height are the largest value among several parameter names, each checked on both the
 * instance and its type.
 */
using TELTAFEN.Model;
using Autodesk.Revit.DB;
using System.Linq;
namespace TELTAFEN.DTO.JSONDTO
{
    internal class WindowDTO
    {
        public int ID;
        public int Width;
        public int Height;
        public int BottomBeamHeight; 

        public WindowDTO(FamilyInstance window)
        {
            ID = window.Id.IntegerValue;
            
            Width = GetMaxOfParametersWindow(window, new[] { "Ширина", "Примерная ширина", "Ширина проема" });
            Height = GetMaxOfParametersWindow(window, new[] { "Высота", "Примерная высота", "Высота проема" });
            BottomBeamHeight = GetBottomBeamHeight(window);
        }

        private int GetMaxOfParametersWindow(FamilyInstance window, string[] parameters)
        {
            // Each name takes two slots, the instance value at an even index and the type value at
            // the next odd one; names that are not found leave null.
            double?[] values = new double?[parameters.Length * 2];
            for (int i = 0; i < values.Length; i += 2)
            {
                values[i] = window.LookupParameter(parameters[i / 2])?.AsDouble();
                values[i+1] = window.Symbol.LookupParameter(parameters[i / 2])?.AsDouble();
            }
            // With none of the parameters found the value is 0.
            double max = values.Max() ?? 0;
            // Internal units are feet, and the cast truncates: 4.0 ft is 1219.2 mm, which becomes
            // 1219.
            int value = (int)UnitUtils.ConvertFromInternalUnits(max, UnitTypeId.Millimeters);
            return value;
        }

        private int GetBottomBeamHeight(FamilyInstance window)
        {
            // Reads the window's offset from its base level and converts it from feet to
            // millimetres in the same way.
            double offset = window.get_Parameter(BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM).AsDouble();
            int value = (int)UnitUtils.ConvertFromInternalUnits(offset, UnitTypeId.Millimeters);
            return value;
        }
    }
}
