namespace PdfDistributor.Properties {
  /// <summary>
  /// User-scoped settings, kept between sessions in the user's application data (user.config).
  /// </summary>
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
  internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {

    private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

    public static Settings Default {
      get {
        return defaultInstance;
      }
    }

    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("0, 0")]
    public global::System.Drawing.Point SendToDialogLocation {
      get {
        return ((global::System.Drawing.Point)(this["SendToDialogLocation"]));
      }
      set {
        this["SendToDialogLocation"] = value;
      }
    }

    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("0, 0")]
    public global::System.Drawing.Size SendToDialogSize {
      get {
        return ((global::System.Drawing.Size)(this["SendToDialogSize"]));
      }
      set {
        this["SendToDialogSize"] = value;
      }
    }
  }
}
