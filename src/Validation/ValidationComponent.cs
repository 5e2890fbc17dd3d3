using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Autodesk.Revit.DB;

namespace TELTAFEN.Validation
{
    /// <summary>
    /// Base for one validation check over a fixed list of elements. Result starts true and Log
    /// empty, so a check only records failures.
    /// </summary>
    public abstract class ValidationComponent
    {
        public abstract void Check();

        public string Name { get; protected set; }
        public string Description { get; protected set; }
        public int Count { get; protected set; }
        public bool Result { get; protected set; }
        protected List<Element> Collection { get; private set; }
        public string Log { get; protected set; }
        public Dictionary<string, List<int>> FuckUps { get; protected set; }

        protected ValidationComponent(List<Element> collection)
        {
            Collection = collection;
            Reset();
        }

        /// <summary>
        /// Back to the state before a check, so that a component can be checked again.
        /// </summary>
        internal void Reset()
        {
            // Taken from the collection; it must not be null.
            Count = Collection.Count;
            Result = true;
            Log = "";
            FuckUps = new Dictionary<string, List<int>>();
        }
    }
}
