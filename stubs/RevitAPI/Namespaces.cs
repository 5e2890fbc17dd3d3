// Stand-in for parts of the Revit API that the add-in's files name in their using lines but do not
// call: one plain type each, so that the namespaces exist. Revit is a CAD host that is not rebuilt here.
namespace Autodesk.Revit.DB
{
    public class Group : Element { }
}
namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural = 0 }
}
namespace Autodesk.Revit.DB.Plumbing
{
    public class Pipe : Element { }
}
namespace Autodesk.Revit.DB.Electrical
{
    public class Wire : Element { }
}
namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public class Schema { }
}
namespace Autodesk.Revit.DB.Analysis
{
    public class EnergyAnalysisDetailModel : Element { }
}
