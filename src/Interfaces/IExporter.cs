using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace TELTAFEN.Interfaces
{
    /// <summary>
    /// Writes the results of the given commands for the document.
    /// </summary>
    interface IExporter
    {
        /// <summary>
        /// Returns True if export is carried out
        /// </summary>
        bool Export(IList<TELTAFENCommand> commands, Document doc);

    }
}
