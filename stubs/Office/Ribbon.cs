// Stand-in for the VSTO runtime's ribbon designer (Microsoft.Office.Tools.Ribbon) and for its Word
// and Excel factories (Microsoft.Office.Tools.Word, Microsoft.Office.Tools.Excel): ribbons built in
// code from tabs, groups and buttons, which a RibbonManager shows to the host as custom UI XML with
// callbacks (onLoad, getLabel, getVisible, getEnabled, getImage, onAction), as the runtime does.
// A control's id in that XML is its Name; a property changed after the ribbon's Load invalidates
// the control.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Core
{
    public enum RibbonControlSize { RibbonControlSizeRegular, RibbonControlSizeLarge }
}

namespace Microsoft.Office.Tools.Word
{
    public class ApplicationFactory : Microsoft.Office.Tools.Factory { }
}

namespace Microsoft.Office.Tools.Excel
{
    public class ApplicationFactory : Microsoft.Office.Tools.Factory { }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);
    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);

    public class RibbonUIEventArgs : EventArgs
    {
        public RibbonUIEventArgs(IRibbonUI ribbonUI) => RibbonUI = ribbonUI;
        public IRibbonUI RibbonUI { get; }
    }

    public class RibbonControlEventArgs : EventArgs
    {
        public RibbonControlEventArgs(RibbonControl control) => Control = control;
        public RibbonControl Control { get; }
    }

    public enum RibbonControlIdType { Custom, Office }

    public class RibbonControlId
    {
        public RibbonControlIdType ControlIdType { get; set; }
        /// <summary>A built-in tab's id: the Add-ins tab unless set.</summary>
        public string OfficeId { get; set; } = "TabAddIns";
    }

    /// <summary>Where a group goes among the built-in ones.</summary>
    public class RibbonPosition
    {
        internal XAttribute Attribute { get; private set; }
        public RibbonPosition BeforeOfficeId(string officeId) => new RibbonPosition { Attribute = new XAttribute("insertBeforeMso", officeId) };
    }

    public partial class RibbonFactory
    {
        internal IRibbonUI RibbonUI;
        internal readonly List<RibbonBase> Ribbons = new List<RibbonBase>();
        public RibbonPosition RibbonPosition { get; } = new RibbonPosition();
        public RibbonTab CreateRibbonTab() => new RibbonTab(this);
        public RibbonGroup CreateRibbonGroup() => new RibbonGroup(this);
        public RibbonButton CreateRibbonButton() => new RibbonButton(this);
    }

    public partial class RibbonCollectionBase
    {
        /// <summary>The ribbon of that type that the runtime created.</summary>
        protected T GetRibbon<T>() where T : RibbonBase => Factory.Ribbons.OfType<T>().FirstOrDefault();
    }

    public interface IRibbonExtension { }

    /// <summary>A ribbon made in the designer; it registers with its factory, as the runtime's ribbons do.</summary>
    public class RibbonBase : Component, IRibbonExtension
    {
        protected RibbonBase(RibbonFactory factory)
        {
            Factory = factory;
            factory.Ribbons.Add(this);
        }

        public RibbonFactory Factory { get; }
        public string Name { get; set; }
        /// <summary>The ribbon ids (comma-separated) that show this ribbon, e.g. Microsoft.Word.Document.</summary>
        public string RibbonType { get; set; }
        public IList<RibbonTab> Tabs { get; } = new List<RibbonTab>();
        public event RibbonUIEventHandler Load;
        internal void OnLoad(IRibbonUI ribbonUI) => Load?.Invoke(this, new RibbonUIEventArgs(ribbonUI));
        internal IEnumerable<RibbonControl> Controls => Tabs.SelectMany(t => new RibbonControl[] { t }.Concat(t.Groups.SelectMany(g => new RibbonControl[] { g }.Concat(g.Items))));
        public void SuspendLayout() { }
        public void ResumeLayout(bool performLayout) { }
    }

    public abstract class RibbonControl
    {
        private readonly RibbonFactory factory;
        private string label;
        private bool visible = true, enabled = true;

        internal RibbonControl(RibbonFactory factory) => this.factory = factory;

        public string Name { get; set; }
        public object Tag { get; set; }
        public string Label { get => label; set => Set(ref label, value); }
        public bool Visible { get => visible; set => Set(ref visible, value); }
        public bool Enabled { get => enabled; set => Set(ref enabled, value); }
        public void SuspendLayout() { }
        public void ResumeLayout(bool performLayout) { }
        public void PerformLayout() { }

        /// <summary>Once the ribbon is loaded, a change makes Office ask the control's callbacks again.</summary>
        private void Set<T>(ref T field, T value)
        {
            var changed = !Equals(field, value);
            field = value;
            if(changed)
                factory.RibbonUI?.InvalidateControl(Name);
        }

        /// <summary>The control as custom UI: its id and the callbacks that give its state.</summary>
        internal XElement ToXml(XNamespace ns, string element, params object[] content) =>
            new XElement(ns + element, new XAttribute("id", Name), new XAttribute("getLabel", "GetLabel"), new XAttribute("getVisible", "GetVisible"), content);
    }

    public class RibbonTab : RibbonControl
    {
        internal RibbonTab(RibbonFactory factory) : base(factory) { }

        public RibbonControlId ControlId { get; } = new RibbonControlId();
        public IList<RibbonGroup> Groups { get; } = new List<RibbonGroup>();

        /// <summary>A built-in tab keeps its own id and label.</summary>
        internal XElement ToXml(XNamespace ns) => ControlId.ControlIdType == RibbonControlIdType.Office
            ? new XElement(ns + "tab", new XAttribute("idMso", ControlId.OfficeId), Groups.Select(g => g.ToXml(ns)))
            : ToXml(ns, "tab", Groups.Select(g => g.ToXml(ns)));
    }

    public class RibbonGroup : RibbonControl
    {
        internal RibbonGroup(RibbonFactory factory) : base(factory) { }

        public RibbonPosition Position { get; set; }
        public IList<RibbonButton> Items { get; } = new List<RibbonButton>();

        internal XElement ToXml(XNamespace ns) => ToXml(ns, "group", Position?.Attribute, Items.Select(i => i.ToXml(ns)));
    }

    public class RibbonButton : RibbonControl
    {
        internal RibbonButton(RibbonFactory factory) : base(factory) { }

        public RibbonControlSize ControlSize { get; set; }
        public Image Image { get; set; }
        public bool ShowImage { get; set; }
        public event RibbonControlEventHandler Click;
        internal void OnClick() => Click?.Invoke(this, new RibbonControlEventArgs(this));

        internal XElement ToXml(XNamespace ns) => ToXml(ns, "button", new XAttribute("getEnabled", "GetEnabled"), new XAttribute("onAction", "OnAction"),
            ControlSize == RibbonControlSize.RibbonControlSizeLarge ? new XAttribute("size", "large") : null, ShowImage ? new XAttribute("getImage", "GetImage") : null);
    }

    /// <summary>
    /// What the runtime gives Office for the designer ribbons: the XML of those whose RibbonType
    /// names the ribbon id asked for, and the callbacks that it names.
    /// </summary>
    public class RibbonManager : IRibbonExtensibility
    {
        private RibbonBase[] ribbons;

        public RibbonManager(IRibbonExtension[] ribbons) => this.ribbons = ribbons.Cast<RibbonBase>().ToArray();

        public string GetCustomUI(string RibbonID)
        {
            ribbons = ribbons.Where(r => (r.RibbonType ?? "").Split(',').Any(t => t.Trim() == RibbonID)).ToArray();
            XNamespace ns = "http://schemas.microsoft.com/office/2009/07/customui";
            return ribbons.Length == 0 ? null : new XElement(ns + "customUI", new XAttribute("onLoad", "OnLoad"),
                new XElement(ns + "ribbon", new XElement(ns + "tabs", ribbons.SelectMany(r => r.Tabs).Select(t => t.ToXml(ns))))).ToString(SaveOptions.DisableFormatting);
        }

        public void OnLoad(IRibbonUI ribbonUI)
        {
            foreach(var ribbon in ribbons)
            {
                ribbon.OnLoad(ribbonUI);
                ribbon.Factory.RibbonUI = ribbonUI;
            }
        }

        private RibbonControl Find(IRibbonControl control) => ribbons.SelectMany(r => r.Controls).First(c => c.Name == control.Id);
        public string GetLabel(IRibbonControl control) => Find(control).Label;
        public bool GetVisible(IRibbonControl control) => Find(control).Visible;
        public bool GetEnabled(IRibbonControl control) => Find(control).Enabled;
        public Image GetImage(IRibbonControl control) => ((RibbonButton)Find(control)).Image;
        public void OnAction(IRibbonControl control) => ((RibbonButton)Find(control)).OnClick();
    }
}
