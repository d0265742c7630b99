// Stand-in for Revit's add-in and ribbon API (Autodesk.Revit.UI, .UI.Events, .ApplicationServices, .Attributes).
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        public Creation.Application Create { get; } = new Creation.Application();
    }
}

namespace Autodesk.Revit.Attributes
{
    /// <summary>
    /// Revit's TransactionMode also has ReadOnly.
    /// </summary>
    public enum TransactionMode { Manual }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }

        public TransactionMode Mode { get; }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : EventArgs
    {
        public bool RaiseWithoutDelay { get; private set; }

        public void SetRaiseWithoutDelay() { RaiseWithoutDelay = true; }
    }
}

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// Only Succeeded exists here; Revit's Result also has Failed and Cancelled.
    /// </summary>
    public enum Result { Succeeded }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class UIDocument
    {
        public Document Document { get; set; }
    }

    public class UIApplication
    {
        public ApplicationServices.Application Application { get; set; }
        public UIDocument ActiveUIDocument { get; set; }

        // Revit raises Idling; the add-ins only add and remove their handler.
#pragma warning disable CS0067
        public event EventHandler<Events.IdlingEventArgs> Idling;
#pragma warning restore CS0067
    }

    public class ExternalCommandData
    {
        public UIApplication Application { get; set; }
    }

    public class UIControlledApplication
    {
        private readonly List<RibbonPanel> m_panels = new List<RibbonPanel>();

        public RibbonPanel CreateRibbonPanel(string panelName)
        {
            var panel = new RibbonPanel(panelName);
            m_panels.Add(panel);
            return panel;
        }
    }

    public class RibbonPanel
    {
        private readonly List<RadioButtonGroup> m_items = new List<RadioButtonGroup>();

        internal RibbonPanel(string name) { Name = name; }

        public string Name { get; }

        /// <summary>
        /// Accepts only radio button group data, whereas Revit's AddItem takes any RibbonItemData
        /// and returns the matching item.
        /// </summary>
        public RadioButtonGroup AddItem(RadioButtonGroupData itemData)
        {
            var group = new RadioButtonGroup(itemData.Name);
            m_items.Add(group);
            return group;
        }
    }

    public class RadioButtonGroupData
    {
        public RadioButtonGroupData(string name) { Name = name; }

        public string Name { get; }
    }

    public class RadioButtonGroup
    {
        private readonly List<ToggleButton> m_items = new List<ToggleButton>();

        internal RadioButtonGroup(string name) { Name = name; }

        public string Name { get; }
        public ToggleButton Current { get; set; }

        public ToggleButton AddItem(ToggleButtonData buttonData)
        {
            var button = new ToggleButton(buttonData);
            m_items.Add(button);
            return button;
        }
    }

    public class ToggleButtonData
    {
        public ToggleButtonData(string name, string text, string assemblyName, string className)
        {
            Name = name; Text = text; AssemblyName = assemblyName; ClassName = className;
        }

        public string Name { get; }
        public string Text { get; }
        public string AssemblyName { get; }
        public string ClassName { get; }
        public string ToolTip { get; set; }
        public ImageSource LargeImage { get; set; }
    }

    public class ToggleButton
    {
        internal ToggleButton(ToggleButtonData data) { Data = data; }

        public ToggleButtonData Data { get; }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    /// <summary>MeldaRixApp imports this namespace but uses none of its members.</summary>
    public class Selection { }
}
