// Stand-in for the host application's database API (namespace Autodesk.Revit.DB): an in-memory
// model of documents, elements, transactions and units with the members the add-in uses, plus
// constructors and setters that let the example and the tests build documents.
using System;
using System.Collections.Generic;
using System.Globalization;
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Identifies an element of a document; two ids with the same value are equal.
    /// </summary>
    public class ElementId : IEquatable<ElementId>
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1);

        public ElementId(int id)
        {
            IntegerValue = id;
        }

        public int IntegerValue { get; private set; }

        public bool Equals(ElementId other)
        {
            return !ReferenceEquals(other, null) && other.IntegerValue == IntegerValue;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ElementId);
        }

        public override int GetHashCode()
        {
            return IntegerValue;
        }

        public static bool operator ==(ElementId left, ElementId right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(ElementId left, ElementId right)
        {
            return !(left == right);
        }

        public override string ToString()
        {
            return IntegerValue.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// An element of a document. Elements hold no unmanaged data, so Dispose frees nothing.
    /// </summary>
    public abstract class Element : IDisposable
    {
        public ElementId Id { get; internal set; }

        public Document Document { get; internal set; }

        public void Dispose()
        {
        }
    }

    public class View : Element
    {
        /// <summary>
        /// Makes a view of the document (host side).
        /// </summary>
        public View(Document document, string name)
        {
            Name = name;
            document.AddElement(this);
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// A project or family document: its elements, units, edit state and open transactions.
    /// </summary>
    public class Document
    {
        private readonly Dictionary<ElementId, Element> m_elements = new Dictionary<ElementId, Element>();
        private readonly Stack<List<Action>> m_undoFrames = new Stack<List<Action>>();
        private readonly Units m_units = new Units();
        private int m_nextId = 1;
        private FabricationConfiguration m_fabricationConfiguration;

        public Document(string title, bool isFamilyDocument)
        {
            Title = title;
            IsFamilyDocument = isFamilyDocument;
            IsValidObject = true;
        }

        public string Title { get; private set; }

        public bool IsFamilyDocument { get; private set; }

        /// <summary>
        /// False once the host has closed the document.
        /// </summary>
        public bool IsValidObject { get; internal set; }

        // The host's edit state, read by BrowserUtility.
        public bool IsInSketchMode { get; set; }
        public bool IsInEditMode { get; set; }
        public bool IsInGroupEditMode { get; set; }
        public bool IsInAssemblyEditMode { get; set; }

        internal ControlledApplication Application { get; set; }

        internal Autodesk.Revit.UI.FabricationRequests FabricationRequests { get; } = new Autodesk.Revit.UI.FabricationRequests();

        public Units GetUnits()
        {
            return m_units;
        }

        public Element GetElement(ElementId id)
        {
            Element element;
            if (id != null && m_elements.TryGetValue(id, out element))
            {
                return element;
            }
            return null;
        }

        /// <summary>
        /// The configuration element of a project document, made on first use; family documents have none.
        /// </summary>
        internal FabricationConfiguration FabricationConfiguration
        {
            get
            {
                if (m_fabricationConfiguration == null && !IsFamilyDocument)
                {
                    m_fabricationConfiguration = new FabricationConfiguration();
                    AddElement(m_fabricationConfiguration);
                }
                return m_fabricationConfiguration;
            }
        }

        internal IEnumerable<Element> Elements
        {
            get { return m_elements.Values; }
        }

        internal void AddElement(Element element)
        {
            element.Id = new ElementId(m_nextId++);
            element.Document = this;
            m_elements.Add(element.Id, element);
        }

        internal void RemoveElement(Element element)
        {
            m_elements.Remove(element.Id);
        }

        /// <summary>
        /// Notes a change made inside the open transaction, with the action that undoes it.
        /// </summary>
        internal void Modify(Action undo)
        {
            if (m_undoFrames.Count == 0)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document cannot be modified outside a transaction.");
            }
            m_undoFrames.Peek().Add(undo);
        }

        internal void BeginFrame()
        {
            m_undoFrames.Push(new List<Action>());
        }

        internal void EndFrame(bool commit)
        {
            List<Action> frame = m_undoFrames.Pop();
            if (commit)
            {
                // A committed sub-transaction can still be undone by its enclosing transaction.
                if (m_undoFrames.Count > 0)
                {
                    m_undoFrames.Peek().AddRange(frame);
                }
                return;
            }
            for (int i = frame.Count - 1; i >= 0; i--)
            {
                frame[i]();
            }
        }
    }

    public enum TransactionStatus
    {
        Uninitialized,
        Started,
        RolledBack,
        Committed,
    }

    public class FailureHandlingOptions
    {
        public bool ClearAfterRollback { get; private set; }

        public FailureHandlingOptions SetClearAfterRollback(bool clearAfterRollback)
        {
            ClearAfterRollback = clearAfterRollback;
            return this;
        }
    }

    /// <summary>
    /// A change of the document that is kept on Commit and undone on RollBack.
    /// </summary>
    public class Transaction : IDisposable
    {
        private readonly Document m_document;
        private FailureHandlingOptions m_failureHandlingOptions = new FailureHandlingOptions();
        private TransactionStatus m_status = TransactionStatus.Uninitialized;

        public Transaction(Document document, string name)
        {
            m_document = document;
            Name = name;
        }

        public string Name { get; private set; }

        public TransactionStatus Start()
        {
            if (m_status != TransactionStatus.Uninitialized)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has already been started.");
            }
            m_document.BeginFrame();
            m_status = TransactionStatus.Started;
            return m_status;
        }

        public TransactionStatus Commit()
        {
            if (m_status == TransactionStatus.Started)
            {
                m_document.EndFrame(true);
                m_status = TransactionStatus.Committed;
                OnCommitted();
            }
            return m_status;
        }

        protected virtual void OnCommitted()
        {
            if (m_document.Application != null)
            {
                m_document.Application.OnDocumentChanged(m_document);
            }
        }

        public TransactionStatus RollBack()
        {
            if (m_status == TransactionStatus.Started)
            {
                m_document.EndFrame(false);
                m_status = TransactionStatus.RolledBack;
            }
            return m_status;
        }

        public bool HasEnded()
        {
            return m_status == TransactionStatus.Committed || m_status == TransactionStatus.RolledBack;
        }

        public FailureHandlingOptions GetFailureHandlingOptions()
        {
            return m_failureHandlingOptions;
        }

        public void SetFailureHandlingOptions(FailureHandlingOptions options)
        {
            m_failureHandlingOptions = options;
        }

        /// <summary>
        /// A transaction left open is rolled back.
        /// </summary>
        public void Dispose()
        {
            RollBack();
        }
    }

    /// <summary>
    /// A part of the open transaction that can be rolled back on its own.
    /// </summary>
    public class SubTransaction : Transaction
    {
        public SubTransaction(Document document) : base(document, null)
        {
        }

        /// <summary>
        /// The enclosing transaction still decides whether the change is kept.
        /// </summary>
        protected override void OnCommitted()
        {
        }
    }

    public class Color
    {
        public Color(byte red, byte green, byte blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public byte Red { get; private set; }
        public byte Green { get; private set; }
        public byte Blue { get; private set; }
    }

    public enum ConnectorProfileType
    {
        Invalid,
        Round,
        Rectangular,
        Oval,
    }

    public enum ConnectorDomainType
    {
        Undefined,
        Hvac,
        Electrical,
        Piping,
        CableTrayConduit,
    }

    public enum UnitType
    {
        UT_Undefined,
        UT_HVAC_DuctSize,
        UT_PipeSize,
        UT_Electrical_CableTraySize,
        UT_Electrical_ConduitSize,
    }

    public enum DisplayUnitType
    {
        DUT_DECIMAL_FEET,
        DUT_DECIMAL_INCHES,
        DUT_MILLIMETERS,
    }

    /// <summary>
    /// The display unit of each unit type; sizes are in inches until set otherwise. Values inside
    /// the document are in feet.
    /// </summary>
    public class Units
    {
        private readonly Dictionary<UnitType, DisplayUnitType> m_displayUnits = new Dictionary<UnitType, DisplayUnitType>();

        public DisplayUnitType GetDisplayUnits(UnitType unitType)
        {
            DisplayUnitType displayUnits;
            if (m_displayUnits.TryGetValue(unitType, out displayUnits))
            {
                return displayUnits;
            }
            return unitType == UnitType.UT_Undefined ? DisplayUnitType.DUT_DECIMAL_FEET : DisplayUnitType.DUT_DECIMAL_INCHES;
        }

        public void SetDisplayUnits(UnitType unitType, DisplayUnitType displayUnits)
        {
            m_displayUnits[unitType] = displayUnits;
        }
    }

    /// <summary>
    /// Formats and parses lengths (feet inside the document) in the display unit of a unit type.
    /// </summary>
    public static class UnitFormatUtils
    {
        private static readonly Dictionary<DisplayUnitType, double> s_unitsPerFoot = new Dictionary<DisplayUnitType, double>
        {
            { DisplayUnitType.DUT_DECIMAL_FEET, 1.0 },
            { DisplayUnitType.DUT_DECIMAL_INCHES, 12.0 },
            { DisplayUnitType.DUT_MILLIMETERS, 304.8 },
        };

        private static readonly Dictionary<DisplayUnitType, string> s_symbols = new Dictionary<DisplayUnitType, string>
        {
            { DisplayUnitType.DUT_DECIMAL_FEET, "'" },
            { DisplayUnitType.DUT_DECIMAL_INCHES, "\"" },
            { DisplayUnitType.DUT_MILLIMETERS, " mm" },
        };

        public static string Format(Units units, UnitType unitType, double value, bool maxAccuracy, bool forEditing)
        {
            DisplayUnitType displayUnits = units.GetDisplayUnits(unitType);
            string number = (value * s_unitsPerFoot[displayUnits]).ToString(maxAccuracy ? "0.######" : "0.##", CultureInfo.InvariantCulture);
            return number + s_symbols[displayUnits];
        }

        /// <summary>
        /// A number with no unit symbol is taken in the unit type's display unit.
        /// </summary>
        public static bool TryParse(Units units, UnitType unitType, string stringToParse, out double value)
        {
            value = 0.0;
            if (stringToParse == null)
            {
                return false;
            }
            string text = stringToParse.Trim();
            DisplayUnitType displayUnits = units.GetDisplayUnits(unitType);
            foreach (KeyValuePair<DisplayUnitType, string> symbol in s_symbols)
            {
                if (text.EndsWith(symbol.Value.Trim(), StringComparison.Ordinal))
                {
                    displayUnits = symbol.Key;
                    text = text.Substring(0, text.Length - symbol.Value.Trim().Length).Trim();
                    break;
                }
            }
            double number;
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return false;
            }
            value = number / s_unitsPerFoot[displayUnits];
            return true;
        }
    }
}
