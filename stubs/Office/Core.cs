// Stand-in for the Office core interop library (Microsoft.Office.Core, office.dll): command bars,
// their buttons and the ribbon interfaces, with only the members that the add-ins call. The
// document property types are not here: 015 declares its own.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Core
{
    public enum MsoControlType { msoControlButton, msoControlPopup }
    public enum MsoButtonStyle { msoButtonAutomatic, msoButtonIcon, msoButtonCaption, msoButtonIconAndCaption }
    public enum MsoBarPosition { msoBarLeft, msoBarTop, msoBarRight, msoBarBottom, msoBarFloating, msoBarPopup, msoBarMenuBar }

    public delegate void CommandBarButtonClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    /// <summary>
    /// The command bars of one window. Buttons that share a Tag share their Click handlers, as in
    /// Office: executing any of them raises Click on all of them.
    /// </summary>
    public class CommandBars : IEnumerable
    {
        private readonly List<CommandBar> bars = new List<CommandBar>();

        public int Count => bars.Count;
        public CommandBar this[object index] => index is string name ? bars.FirstOrDefault(b => b.Name == name) ?? throw new ArgumentException(name) : bars[(int)index - 1];

        public CommandBar Add(object Name, object Position, object MenuBar, object Temporary)
        {
            var bar = new CommandBar(this, Name as string ?? "", Position is MsoBarPosition p ? p : MsoBarPosition.msoBarTop);
            bars.Add(bar);
            return bar;
        }

        internal void Remove(CommandBar bar) => bars.Remove(bar);

        public IEnumerator GetEnumerator() => bars.ToList().GetEnumerator();

        /// <summary>Every button of every bar (the host finds buttons by Tag here).</summary>
        public IEnumerable<CommandBarButton> Buttons => bars.ToList().SelectMany(b => b.Controls.OfType<CommandBarButton>());
    }

    public class CommandBar
    {
        internal CommandBar(CommandBars parent, string name, MsoBarPosition position)
        {
            Parent = parent;
            Name = name;
            Position = position;
            Controls = new CommandBarControls(this);
        }

        internal CommandBars Parent { get; }
        public string Name { get; set; }
        public MsoBarPosition Position { get; set; }
        public bool Visible { get; set; } = true;
        public CommandBarControls Controls { get; }
        public void Delete() => Parent.Remove(this);
    }

    public class CommandBarControls : IEnumerable
    {
        private readonly List<CommandBarControl> controls = new List<CommandBarControl>();

        internal CommandBarControls(CommandBar parent) => Parent = parent;

        internal CommandBar Parent { get; }
        public int Count => controls.Count;
        public CommandBarControl this[object index] => controls[(int)index - 1];

        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            var control = new CommandBarButton(Parent);
            if(Before is int before)
                controls.Insert(before - 1, control);
            else
                controls.Add(control);
            return control;
        }

        internal void Remove(CommandBarControl control) => controls.Remove(control);

        public IEnumerator GetEnumerator() => controls.ToList().GetEnumerator();
    }

    public class CommandBarControl
    {
        internal CommandBarControl(CommandBar parent) => Parent = parent;

        public CommandBar Parent { get; }
        public string Tag { get; set; } = "";
        public string Caption { get; set; } = "";
        public bool BeginGroup { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public void Delete() => Parent.Controls.Remove(this);
        public virtual void Execute() { }
    }

    public class CommandBarButton : CommandBarControl
    {
        internal CommandBarButton(CommandBar parent) : base(parent) { }

        public MsoButtonStyle Style { get; set; }
        public stdole.IPictureDisp Picture { get; set; }
        public event CommandBarButtonClickEventHandler Click;

        /// <summary>
        /// Raises Click on this button and on every other button of the window with the same
        /// non-empty Tag, as a user's click does.
        /// </summary>
        public override void Execute()
        {
            var cancelDefault = false;
            foreach(var button in string.IsNullOrEmpty(Tag) ? new[] { this } : Parent.Parent.Buttons.Where(b => b.Tag == Tag).ToArray())
                button.Click?.Invoke(button, ref cancelDefault);
        }
    }

    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonUI
    {
        void Invalidate();
        void InvalidateControl(string ControlID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
        object Context { get; }
        string Tag { get; }
    }
}
