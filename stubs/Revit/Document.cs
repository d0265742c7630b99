// Stand-in for Revit's document model (Autodesk.Revit.DB, Autodesk.Revit.Creation): elements, transactions, failures.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.PointClouds;

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory { OST_GenericModel }

    public class ElementId
    {
        public static ElementId InvalidElementId { get; } = new ElementId(-1);

        /// <summary>
        /// This stub does not override Equals or ==, so two ids with the same value compare
        /// unequal, unlike Revit, which compares ElementIds by value.
        /// </summary>
        private readonly int m_value;

        public ElementId(BuiltInCategory category) : this((int)category) { }
        internal ElementId(int value) { m_value = value; }
    }

    public class ElementSet { }

    public abstract class Element
    {
        public ElementId Id { get; internal set; }
        public string Name { get; set; }
    }

    public class GraphicsStyle : Element { }

    public class SketchPlane : Element
    {
        private readonly Plane m_plane;

        private SketchPlane(Plane plane) { m_plane = plane; }

        public static SketchPlane Create(Document doc, Plane plane) { return doc.Add(new SketchPlane(plane)); }

        public Plane GetPlane() { return m_plane; }
    }

    public class ModelCurve : Element
    {
        internal ModelCurve(Curve curve, SketchPlane sketchPlane) { Curve = curve; SketchPlane = sketchPlane; }

        public Curve Curve { get; }
        public SketchPlane SketchPlane { get; }
    }

    public class DirectShape : Element
    {
        private readonly ElementId m_categoryId;

        private DirectShape(ElementId categoryId) { m_categoryId = categoryId; }

        public IList<GeometryObject> Shape { get; private set; }

        public static DirectShape CreateElement(Document doc, ElementId categoryId) { return doc.Add(new DirectShape(categoryId)); }

        public static DirectShape CreateElement(Document doc, ElementId categoryId, string appId, string appDataId) { return CreateElement(doc, categoryId); }

        public void SetShape(IList<GeometryObject> shape) { Shape = new List<GeometryObject>(shape); }
    }

    public class PointCloudType : Element
    {
        private PointCloudType(string name, IPointCloudAccess access) { Name = name; Access = access; }

        public IPointCloudAccess Access { get; }

        /// <summary>Asks the engine registered under engineIdentifier for the access to the cloud.</summary>
        public static PointCloudType Create(Document doc, string engineIdentifier, string typeName)
        {
            return doc.Add(new PointCloudType(typeName, PointCloudEngineRegistry.GetEngine(engineIdentifier).CreatePointCloudAccess(typeName)));
        }
    }

    public class PointCloudInstance : Element
    {
        private PointCloudInstance(ElementId typeId, Transform transform) { TypeId = typeId; Transform = transform; }

        public ElementId TypeId { get; }
        public Transform Transform { get; }

        public static PointCloudInstance Create(Document doc, ElementId typeId, Transform transform) { return doc.Add(new PointCloudInstance(typeId, transform)); }
    }

    public class Document
    {
        internal readonly List<Element> m_elements = new List<Element>();
        internal Transaction m_openTransaction;
        private int m_nextId = 1;

        /// <summary>A new project document holds a graphics style.</summary>
        public Document(bool isFamilyDocument)
        {
            IsFamilyDocument = isFamilyDocument;
            Create = new Creation.Document(this);
            if (!isFamilyDocument)
                Add(new GraphicsStyle());
        }

        public bool IsFamilyDocument { get; }
        public Creation.Document Create { get; }

        /// <summary>
        /// This stub adds elements whether or not a transaction is open, unlike Revit, which throws
        /// when the document is changed outside a transaction.
        /// </summary>
        internal T Add<T>(T element) where T : Element
        {
            element.Id = new ElementId(m_nextId++);
            m_elements.Add(element);
            return element;
        }
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> m_elements;

        public FilteredElementCollector(Document doc) { m_elements = doc.m_elements; }

        public FilteredElementCollector OfClass(Type type)
        {
            m_elements = m_elements.Where(type.IsInstanceOfType).ToList();
            return this;
        }

        public IEnumerator<Element> GetEnumerator() { return m_elements.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Transaction
    {
        private readonly Document m_doc;
        private readonly string m_name;
        private int m_elementCountAtStart;
        private FailureHandlingOptions m_failureHandlingOptions = new FailureHandlingOptions();

        public Transaction(Document doc, string name) { m_doc = doc; m_name = name; }

        /// <summary>A document has one open transaction at a time.</summary>
        public void Start()
        {
            if (m_doc.m_openTransaction != null)
                throw new InvalidOperationException("Transaction \"" + m_doc.m_openTransaction.m_name + "\" is still open.");
            m_doc.m_openTransaction = this;
            m_elementCountAtStart = m_doc.m_elements.Count;
        }

        /// <summary>
        /// This stub never posts failures and never calls the preprocessor set in the failure
        /// handling options, unlike Revit, which runs it while committing.
        /// </summary>
        public void Commit() { m_doc.m_openTransaction = null; }

        /// <summary>Drops the elements added since Start.</summary>
        public void RollBack()
        {
            // Only elements added since Start are removed here. Changes to elements that already
            // existed stay, whereas Revit undoes every change made in the transaction.
            m_doc.m_elements.RemoveRange(m_elementCountAtStart, m_doc.m_elements.Count - m_elementCountAtStart);
            m_doc.m_openTransaction = null;
        }

        public FailureHandlingOptions GetFailureHandlingOptions() { return m_failureHandlingOptions; }
        public void SetFailureHandlingOptions(FailureHandlingOptions options) { m_failureHandlingOptions = options; }
    }

    public class FailureHandlingOptions
    {
        private IFailuresPreprocessor m_preprocessor;

        public void SetFailuresPreprocessor(IFailuresPreprocessor preprocessor) { m_preprocessor = preprocessor; }
    }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public enum FailureProcessingResult { Continue }

    public enum FailureSeverity { Warning, Error }

    public class FailureMessageAccessor
    {
        public FailureMessageAccessor(FailureSeverity severity) { m_severity = severity; }

        private readonly FailureSeverity m_severity;

        public FailureSeverity GetSeverity() { return m_severity; }
    }

    /// <summary>The failures posted in a transaction.</summary>
    public class FailuresAccessor
    {
        private readonly List<FailureMessageAccessor> m_messages;

        public FailuresAccessor(IEnumerable<FailureMessageAccessor> messages) { m_messages = messages.ToList(); }

        public IList<FailureMessageAccessor> GetFailureMessages() { return m_messages.ToList(); }

        /// <summary>
        /// This stub removes any message, errors included, unlike Revit, which rejects a message
        /// that is not a warning.
        /// </summary>
        public void DeleteWarning(FailureMessageAccessor message) { m_messages.Remove(message); }
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public class Document
    {
        private readonly DB.Document m_doc;

        internal Document(DB.Document doc) { m_doc = doc; }

        public ModelCurve NewModelCurve(Curve curve, SketchPlane sketchPlane) { return m_doc.Add(new ModelCurve(curve, sketchPlane)); }
    }

    public class Application
    {
        public Plane NewPlane(XYZ normal, XYZ origin) { return Plane.CreateByNormalAndOrigin(normal, origin); }

        public Plane NewPlane(XYZ xVec, XYZ yVec, XYZ origin) { return Plane.CreateByOriginAndBasis(origin, xVec, yVec); }
    }
}
