// Stand-in for Inventor's application, add-in site, user interface and commands, as the add-in calls them.
using System;
using System.Collections.Generic;

namespace Inventor
{
    public interface ApplicationAddInServer
    {
        void Activate(ApplicationAddInSite addInSiteObject, bool firstTime);
        void Deactivate();
        void ExecuteCommand(int commandID);
        object Automation { get; }
    }

    public class ApplicationAddInSite
    {
        public ApplicationAddInSite(Application application) { Application = application; }
        public Application Application { get; }
    }

    public class Application
    {
        public Application(Document activeDocument) { ActiveDocument = activeDocument; }
        public Document ActiveDocument { get; }
        public View ActiveView { get; } = new View();
        public UserInterfaceManager UserInterfaceManager { get; } = new UserInterfaceManager();
        public CommandManager CommandManager { get; } = new CommandManager();
        public TransientObjects TransientObjects { get; } = new TransientObjects();
        public TransientGeometry TransientGeometry { get; } = new TransientGeometry();
        public TransientBRep TransientBRep { get; } = new TransientBRep();
    }

    public class View
    {
        public int Updates { get; private set; }
        /// <summary>
        /// This stub only counts the calls, whereas Inventor redraws the view.
        /// </summary>
        public void Update() { Updates++; }
    }

    /// <summary>
    /// A list whose look-up by a name that is not there throws.
    /// </summary>
    public class NamedList<T> : List<T> where T : class
    {
        private readonly Func<T, string> m_nameOf;
        public NamedList(Func<T, string> nameOf) { m_nameOf = nameOf; }
        public T this[string name] => Find(x => m_nameOf(x) == name) ?? throw new ArgumentException("Nothing named " + name);
    }

    public class NameValueMap { }
    public class ObjectCollection : List<object> { }
    public class ObjectsEnumerator : List<object> { }

    public class TransientObjects
    {
        public NameValueMap CreateNameValueMap() => new NameValueMap();
        /// <summary>
        /// This stub ignores source and always returns an empty collection, whereas Inventor fills
        /// the new collection with the objects of source when it is given.
        /// </summary>
        public ObjectCollection CreateObjectCollection(object source) => new ObjectCollection();
        public Color CreateColor(int red, int green, int blue, double opacity) => new Color(red, green, blue, opacity);
    }

    public class Color
    {
        public Color(int red, int green, int blue, double opacity) { Red = red; Green = green; Blue = blue; Opacity = opacity; }
        public int Red { get; }
        public int Green { get; }
        public int Blue { get; }
        public double Opacity { get; }
    }

    public class CommandManager
    {
        public ControlDefinitions ControlDefinitions { get; } = new ControlDefinitions();
    }

    public class ControlDefinitions : NamedList<ButtonDefinition>
    {
        public ControlDefinitions() : base(b => b.InternalName) { }
        public ButtonDefinition AddButtonDefinition(string displayName, string internalName)
        {
            ButtonDefinition button = new ButtonDefinition(displayName, internalName);
            Add(button);
            return button;
        }
    }

    public delegate void ButtonDefinitionSink_OnExecuteEventHandler(NameValueMap context);

    public class ButtonDefinition
    {
        public ButtonDefinition(string displayName, string internalName) { DisplayName = displayName; InternalName = internalName; }
        public string DisplayName { get; }
        public string InternalName { get; }
        public bool Enabled { get; set; } = true;
        public event ButtonDefinitionSink_OnExecuteEventHandler OnExecute;
        /// <summary>What a click on the button does: its handlers run.</summary>
        public void Execute() => OnExecute?.Invoke(new NameValueMap());
    }

    public class CommandControls : List<ButtonDefinition>
    {
        public void AddButton(ButtonDefinition button, int position) => Add(button);
        /// <summary>
        /// This stub ignores both flags and only appends the button, whereas in Inventor the
        /// arguments after the button decide how and where the control is shown.
        /// </summary>
        public void AddButton(ButtonDefinition button, bool large, bool showText) => Add(button);
    }

    public class CommandBar
    {
        public CommandBar(string internalName) { InternalName = internalName; }
        public string InternalName { get; }
        public CommandControls Controls { get; } = new CommandControls();
    }

    public class UserInterfaceManager
    {
        public Ribbons Ribbons { get; } = new Ribbons();
        public UserInterfaceEvents UserInterfaceEvents { get; } = new UserInterfaceEvents();
    }

    public class Ribbons : NamedList<Ribbon>
    {
        public Ribbons() : base(r => r.InternalName) { }
    }

    public class Ribbon
    {
        public Ribbon(string internalName) { InternalName = internalName; }
        public string InternalName { get; }
        public RibbonTabs RibbonTabs { get; } = new RibbonTabs();
    }

    public class RibbonTabs : NamedList<RibbonTab>
    {
        public RibbonTabs() : base(t => t.InternalName) { }
    }

    public class RibbonTab
    {
        public RibbonTab(string internalName) { InternalName = internalName; }
        public string InternalName { get; }
        public RibbonPanels RibbonPanels { get; } = new RibbonPanels();
    }

    public class RibbonPanels : List<RibbonPanel>
    {
        public RibbonPanel Add(string displayName, string internalName, string clientId)
        {
            RibbonPanel panel = new RibbonPanel(this, displayName, internalName, clientId);
            Add(panel);
            return panel;
        }
    }

    public class RibbonPanel
    {
        private readonly RibbonPanels m_panels;
        public RibbonPanel(RibbonPanels panels, string displayName, string internalName, string clientId)
        {
            m_panels = panels; DisplayName = displayName; InternalName = internalName; ClientId = clientId;
        }
        public string DisplayName { get; }
        public string InternalName { get; }
        public string ClientId { get; }
        public CommandControls CommandControls { get; } = new CommandControls();
        public void Delete() => m_panels.Remove(this);
    }

    public class Environment
    {
        public Environment(string internalName) { InternalName = internalName; }
        public string InternalName { get; }
    }

    public enum EnvironmentStateEnum { kActivateEnvironmentState, kDeactivateEnvironmentState, kResumeEnvironmentState, kTerminateEnvironmentState }
    public enum EventTimingEnum { }
    public enum HandlingCodeEnum { kEventHandled }

    public delegate void UserInterfaceEventsSink_OnResetCommandBarsEventHandler(ObjectsEnumerator commandBars, NameValueMap context);
    public delegate void UserInterfaceEventsSink_OnEnvironmentChangeEventHandler(Environment environment, EnvironmentStateEnum environmentState, EventTimingEnum beforeOrAfter, NameValueMap context, out HandlingCodeEnum handlingCode);
    public delegate void UserInterfaceEventsSink_OnResetRibbonInterfaceEventHandler(NameValueMap context);

    public class UserInterfaceEvents
    {
        /// <summary>
        /// Nothing in this stub raises these three events, so their handlers run only when they are
        /// called directly, as Activate does on the first load. Inventor raises them itself when
        /// the command bars or ribbon are reset or an environment changes.
        /// </summary>
        public event UserInterfaceEventsSink_OnResetCommandBarsEventHandler OnResetCommandBars;
        public event UserInterfaceEventsSink_OnEnvironmentChangeEventHandler OnEnvironmentChange;
        public event UserInterfaceEventsSink_OnResetRibbonInterfaceEventHandler OnResetRibbonInterface;
    }
}
