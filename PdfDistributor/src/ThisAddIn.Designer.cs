namespace PdfDistributor {
  [Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObject(0)]
  [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
  public sealed partial class ThisAddIn : Microsoft.Office.Tools.AddInBase {
    internal Microsoft.Office.Interop.Word.Application Application;

    [System.Diagnostics.DebuggerNonUserCode()]
    public ThisAddIn(Microsoft.Office.Tools.Word.ApplicationFactory factory, System.IServiceProvider serviceProvider) :
            base(factory, serviceProvider, "AddIn", "ThisAddIn") {
      Globals.Factory = factory;
    }

    [System.Diagnostics.DebuggerNonUserCode()]
    protected override void Initialize() {
      base.Initialize();
      this.Application = this.GetHostItem<Microsoft.Office.Interop.Word.Application>(typeof(Microsoft.Office.Interop.Word.Application), "Application");
      Globals.ThisAddIn = this;
      System.Windows.Forms.Application.EnableVisualStyles();
    }

    [System.Diagnostics.DebuggerNonUserCode()]
    protected override void FinishInitialization() {
      this.InternalStartup();
      this.OnStartup();
    }
  }

  [System.Diagnostics.DebuggerNonUserCode()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "10.0.0.0")]
  internal sealed partial class Globals {
    private static ThisAddIn _ThisAddIn;

    private static Microsoft.Office.Tools.Word.ApplicationFactory _factory;

    private static ThisRibbonCollection _ThisRibbonCollection;

    private Globals() {
    }

    internal static ThisAddIn ThisAddIn {
      get {
        return _ThisAddIn;
      }
      set {
        if (_ThisAddIn == null) {
          _ThisAddIn = value;
        } else {
          throw new System.NotSupportedException();
        }
      }
    }

    internal static Microsoft.Office.Tools.Word.ApplicationFactory Factory {
      get {
        return _factory;
      }
      set {
        if (_factory == null) {
          _factory = value;
        } else {
          throw new System.NotSupportedException();
        }
      }
    }

    internal static ThisRibbonCollection Ribbons {
      get {
        if (_ThisRibbonCollection == null) {
          _ThisRibbonCollection = new ThisRibbonCollection(_factory.GetRibbonFactory());
        }
        return _ThisRibbonCollection;
      }
    }
  }
}
