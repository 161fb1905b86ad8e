// Stand-in for the Visual Studio Tools for Office runtime (Microsoft.Office.Tools,
// Microsoft.Office.Tools.Outlook, Microsoft.Office.Tools.Ribbon,
// Microsoft.VisualStudio.Tools.Applications.Runtime): the add-in base classes, factories and
// collections that the add-ins' generated code calls, and IStartup, through which the host
// stand-in loads an add-in as Office does. Word and Excel add-ins derive from AddInBase itself;
// their factories and the ribbon designer's types are in Ribbon.cs.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Office.Core;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    /// <summary>Marks the add-in class that Office creates.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StartupObjectAttribute : Attribute
    {
        public StartupObjectAttribute(int index) => Index = index;
        public int Index { get; }
    }

    /// <summary>What the host calls on a loaded add-in, in this order.</summary>
    public interface IStartup
    {
        /// <summary>Host items and Globals.</summary>
        void Initialize();
        void InitializeDataBindings();
        /// <summary>The add-in's ribbon, null for none.</summary>
        IRibbonExtensibility RequestRibbon();
        /// <summary>InternalStartup, then the Startup event.</summary>
        void FinishInitialization();
        /// <summary>The Shutdown event.</summary>
        void Shutdown();
    }

    /// <summary>The document's cached data; the host stand-in caches none.</summary>
    public interface ICachedDataHost
    {
        bool IsCacheInitialized { get; }
        void FillCachedData(object hostItem);
        void StartCaching(object hostItem, string memberName);
        void StopCaching(object hostItem, string memberName);
        bool IsCached(object hostItem, string memberName);
        bool NeedsFill(object hostItem, string memberName);
    }
}

namespace Microsoft.Office.Tools
{
    public abstract class AddInBase : IStartup, IDisposable
    {
        private readonly IServiceProvider serviceProvider;

        /// <summary>serviceProvider gives the host's objects (the application) by type.</summary>
        protected AddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            this.serviceProvider = serviceProvider;
            Identifier = identifier;
        }

        public string Identifier { get; }
        public event EventHandler Startup;
        public event EventHandler Shutdown;

        protected ICachedDataHost DataHost => null;
        protected T GetHostItem<T>(Type type, string cookie) => (T)serviceProvider.GetService(type);
        protected virtual void Initialize() { }
        protected virtual void InitializeDataBindings() { }
        protected virtual void FinishInitialization() => OnStartup();
        /// <summary>The designer ribbons (CreateRibbonObjects) behind one ribbon manager; none gives null.</summary>
        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject() => CreateRibbonObjects() is var ribbons && ribbons.Length > 0 ? new Ribbon.RibbonManager(ribbons) : null;
        /// <summary>A new instance of each designer ribbon (RibbonBase) of the add-in's assembly.</summary>
        protected virtual Ribbon.IRibbonExtension[] CreateRibbonObjects() => Array.ConvertAll(Array.FindAll(GetType().Assembly.GetTypes(), t => typeof(Ribbon.RibbonBase).IsAssignableFrom(t) && !t.IsAbstract), t => (Ribbon.IRibbonExtension)Activator.CreateInstance(t));
        protected virtual void OnStartup() => Startup?.Invoke(this, EventArgs.Empty);
        protected virtual void OnShutdown() => Shutdown?.Invoke(this, EventArgs.Empty);
        public void BeginInit() { }
        public void EndInit() { }
        public virtual void Dispose() { }

        void IStartup.Initialize() => Initialize();
        void IStartup.InitializeDataBindings() => InitializeDataBindings();
        IRibbonExtensibility IStartup.RequestRibbon() => CreateRibbonExtensibilityObject();
        void IStartup.FinishInitialization() => FinishInitialization();
        void IStartup.Shutdown() => OnShutdown();
    }

    /// <summary>Creates the runtime's objects for an add-in; each host has its own kind.</summary>
    public class Factory
    {
        public Ribbon.RibbonFactory GetRibbonFactory() => ribbonFactory;
        private readonly Ribbon.RibbonFactory ribbonFactory = new Ribbon.RibbonFactory();

        public CustomTaskPaneCollection CreateCustomTaskPaneCollection(IServiceProvider serviceProvider, object primaryCookie, string identifier, string name, object hostItem) => new CustomTaskPaneCollection();
    }

    public class CustomTaskPaneCollection : IDisposable
    {
        public void BeginInit() { }
        public void EndInit() { }
        public void Dispose() { }
    }
}

namespace Microsoft.Office.Tools.Outlook
{
    public class Factory : Microsoft.Office.Tools.Factory { }

    public abstract class OutlookAddInBase : AddInBase
    {
        protected OutlookAddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier) : base(factory, serviceProvider, primaryCookie, identifier) { }

        /// <summary>The add-in's form regions: none here.</summary>
        public IList<IFormRegion> GetFormRegions() => new List<IFormRegion>();
    }

    public interface IFormRegion { }

    public class FormRegionCollectionBase : ReadOnlyCollection<IFormRegion>
    {
        public FormRegionCollectionBase(IList<IFormRegion> list) : base(list) { }
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public partial class RibbonFactory { }

    public partial class RibbonCollectionBase
    {
        protected RibbonCollectionBase(RibbonFactory factory) => Factory = factory;
        protected RibbonFactory Factory { get; }
    }
}
