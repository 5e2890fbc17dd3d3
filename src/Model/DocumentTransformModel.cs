/*
 * Holds a Revit document together with a transform, and neither can change after construction; the
 * parameterless constructor leaves both null.
 */
using Autodesk.Revit.DB;

namespace TELTAFEN.Model
{
    internal class DocumentTransformModel
    {
        private Document _document;
        private Transform _transform;

        public Document Document => _document;
        public Transform Transform => _transform;

        public DocumentTransformModel() { }

        public DocumentTransformModel(Document document, Transform transform)
        {
            _document = document;
            _transform = transform;
        }
    }
}
