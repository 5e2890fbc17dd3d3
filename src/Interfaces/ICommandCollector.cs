using System.Collections.Generic;

namespace TELTAFEN.Interfaces
{
    /// <summary>
    /// Gathers the TELTAFENCommand instances that are later run or exported.
    /// </summary>
    interface ICommandCollector
    {
        List<TELTAFENCommand> CollectAll();
    }
}
