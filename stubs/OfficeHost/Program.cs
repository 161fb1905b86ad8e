// Stand-in for the Office application as an add-in's host (Outlook, Word or Excel, after the
// add-in's factory; Word and Excel open --document after the ribbon's load): loads the add-in as
// Office does (ThisAddIn created through the runtime's factory, initialisation, the ribbon, the
// startup, the ribbon's callbacks named in its XML), reports what the add-in built, does one user
// action, lets the add-in run for a while and shuts it down (Quit, then Shutdown). An exception
// that escapes an add-in's callback is caught and logged, as Office does. Modal dialogs are
// answered (--answer) so that a run needs no user.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Outlook = Microsoft.Office.Interop.Outlook;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;
using IDocumentHost = Microsoft.Office.Interop.IDocumentHost;

namespace OfficeHost
{
    static class Program
    {
        const string usage = @"Usage: OfficeHost.exe <add-in.dll> [--option value]...
  --mailbox <dir>          Outlook: the mailbox folder, <dir>\<store>\<folder>\...\<EntryID>.msg
  --profile <name>         Outlook: the MAPI profile in use (default: the default profile)
  --document <file>        Word, Excel: the document opened after the start, a plain file (a new document
                           saved to that file when missing); its properties are kept in .<file name>.properties
  --folder <folder path>   the explorer's current folder: \\store\Inbox\Sub, or Inbox\Sub in the first store
  --select <item>[,...]    the explorer's selection: EntryIDs or item files of the mailbox
  --action <action>        the one user action, after the start:
      click:<tag>          the command bar button(s) with that Tag
      menu:<control id>    the ribbon control's onAction (the context menus' buttons)
      ribbon:<control id>  the same (Word, Excel: a ribbon button, by its Name)
      save                 Word, Excel: save the active document, as the user does
      itemmenu:<tag>       the item context menu (add-ins without ribbon), then its button with that Tag
      foldermenu:<tag>     the same for the folder context menu
      send:<item>          send a mail: an EntryID or an item file
      newmail:<file>       deliver the item file into the Inbox
  --times <n>              do the action n times in turn; default 1
  --wait <seconds>         how long the add-in runs (its timers) before quitting; default 0
  --answer <button>[,...]  the answers to the modal dialogs, in turn (Yes, No, OK, Cancel or a button's
                           text; <check box text>+<button> clicks the check box first); later dialogs
                           get Cancel, No or OK";

        static int errors;
        static readonly object answerLock = new object();

        static void Log(string message) => Console.WriteLine($"[host] {message}");

        /// <summary>Runs an add-in callback as Office does: an exception is logged, not passed on.</summary>
        static object Try(string name, Func<object> callback)
        {
            try
            {
                return callback();
            }
            catch(Exception ex)
            {
                errors++;
                ex = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                Log($"error in {name}: {ex.GetType().FullName}: {ex.Message}{Environment.NewLine}{ex.StackTrace?.Split('\n').FirstOrDefault()?.TrimEnd()}");
                return null;
            }
        }

        static void Try(string name, Action callback) => Try(name, () => { callback(); return null; });

        class Services : Dictionary<Type, object>, IServiceProvider
        {
            public object GetService(Type serviceType) => TryGetValue(serviceType, out var service) ? service : null;
        }

        class RibbonUI : IRibbonUI
        {
            /// <summary>
            /// Invalidate and InvalidateControl only log here. In Office they make the ribbon ask
            /// the invalidated controls' get callbacks again, and this host never does that.
            /// </summary>
            public void Invalidate() => Log("ribbon invalidated");
            public void InvalidateControl(string ControlID) => Log($"ribbon control {ControlID} invalidated");
        }

        class RibbonControl : IRibbonControl
        {
            public string Id { get; set; }
            public string Tag { get; set; }
            public Func<object> GetContext { get; set; }
            public object Context => GetContext();
            public string OnAction { get; set; }
        }

        [STAThread]
        static int Main(string[] args)
        {
            if(args.Length % 2 == 0 || args.Where((a, i) => i % 2 == 1 && !a.StartsWith("--")).Any())
            {
                Console.Error.WriteLine(usage);
                return 2;
            }
            var options = Enumerable.Range(0, args.Length / 2).ToDictionary(i => args[2 * i + 1].Substring(2), i => args[2 * i + 2]);
            string Option(string name, string value = null) => options.TryGetValue(name, out var v) ? v : value;
            // Mono's inotify file watcher takes a backslash path as it is and never fires; its
            // managed watcher goes through MONO_IOMAP, as the add-ins' configuration watchers need.
            Environment.SetEnvironmentVariable("MONO_MANAGED_WATCHER", "1");

            var addInPath = Path.GetFullPath(args[0]);
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                var path = Path.Combine(Path.GetDirectoryName(addInPath), $"{new AssemblyName(e.Name).Name}.dll");
                return File.Exists(path) ? Assembly.LoadFrom(path) : null;
            };
            var type = Assembly.LoadFrom(addInPath).GetTypes().First(t => t.GetCustomAttribute<StartupObjectAttribute>() != null);
            var constructor = type.GetConstructors().Single();
            var factory = Activator.CreateInstance(constructor.GetParameters()[0].ParameterType);
            var services = new Services();
            Outlook.Application outlook = null;
            string ribbonId = null;
            if(factory is Microsoft.Office.Tools.Outlook.Factory)
            {
                services[typeof(Outlook.Application)] = outlook = new Outlook.Application(Option("mailbox") ?? throw new ArgumentException("--mailbox is missing"), Option("profile"));
                outlook.Displayed += item => Log($"displayed: {Describe(item)}");
                ribbonId = "Microsoft.Outlook.Explorer";
            }
            IDocumentHost documents = null;
            if(factory is Microsoft.Office.Tools.Word.ApplicationFactory)
            {
                services[typeof(Word.Application)] = documents = new Word.Application();
                ribbonId = "Microsoft.Word.Document";
            }
            if(factory is Microsoft.Office.Tools.Excel.ApplicationFactory)
            {
                services[typeof(Excel.Application)] = documents = new Excel.Application();
                ribbonId = "Microsoft.Excel.Workbook";
            }
            var explorer = outlook?.ActiveExplorer();

            var answers = new Queue<string>(Option("answer", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            var answered = new HashSet<Form>();
            // Office leaves modal dialogs to the user. This timer answers them itself, from the
            // --answer queue, first after one second and then every half second.
            using(new System.Threading.Timer(_ => Answer(answers, answered), null, 1000, 500))
            {
                Log($"loading {type.FullName} from {addInPath}");
                var addIn = (IStartup)constructor.Invoke(new[] { factory, services });
                IRibbonExtensibility ribbon = null;
                Try("Initialize", addIn.Initialize);
                Try("InitializeDataBindings", addIn.InitializeDataBindings);
                Try("CreateRibbonExtensibilityObject", () => ribbon = addIn.RequestRibbon());
                Try("Startup", addIn.FinishInitialization);

                // What the user sees: the ribbon with its callbacks, command bars and timers.
                var controls = new Dictionary<string, RibbonControl>();
                object Context(XElement element, object context) => (string)element.AncestorsAndSelf().Select(e => e.Attribute("idMso")).FirstOrDefault(a => a != null && ((string)a).StartsWith("ContextMenu")) is string menu
                    ? (menu.Contains("Folder") ? (Func<object>)(() => explorer?.CurrentFolder) : () => explorer?.Selection) : context;
                object Callback(string name, params object[] arguments) => Try($"{name}({string.Join(", ", arguments.Select(a => a is RibbonControl c ? c.Id : a))})", () =>
                {
                    var result = (ribbon.GetType().GetMethod(name) ?? throw new MissingMethodException(ribbon.GetType().FullName, name)).Invoke(ribbon, arguments);
                    Log($"callback {name}({string.Join(", ", arguments.Select(a => a is RibbonControl c ? c.Id : a))}) = {result ?? "(void)"}");
                    return result;
                });
                void Walk(XElement root, string loadImage, object context)
                {
                    foreach(var element in root.DescendantsAndSelf())
                    {
                        var elementContext = Context(element, context);
                        var control = new RibbonControl { Id = (string)element.Attribute("id") ?? (string)element.Attribute("idMso"), Tag = (string)element.Attribute("tag"), GetContext = () => elementContext is Func<object> f ? f() : elementContext, OnAction = (string)element.Attribute("onAction") };
                        if(control.Id != null)
                            controls[control.Id] = control;
                        if(loadImage != null && element.Attribute("image") is XAttribute image)
                            Callback(loadImage, (string)image);
                        // Each get callback is called once, while the XML is walked at load.
                        // Office calls them when a control is shown and again after it is
                        // invalidated, and it calls getContent when the dynamic menu opens.
                        foreach(var attribute in element.Attributes().Where(a => a.Name.LocalName.StartsWith("get")))
                            if(Callback((string)attribute, control) is string content && attribute.Name.LocalName == "getContent")
                                Walk(XElement.Parse(content), loadImage, elementContext);
                    }
                }
                // GetCustomUI is asked for one ribbon ID only, the explorer's or the document's.
                // Outlook also asks with the IDs of its inspector ribbons.
                if(ribbon != null && Try("GetCustomUI", () => ribbon.GetCustomUI(ribbonId)) is string customUI)
                {
                    Log($"ribbon XML: {customUI}");
                    var root = XElement.Parse(customUI);
                    if(root.Attribute("onLoad") is XAttribute onLoad)
                        Callback((string)onLoad, new RibbonUI());
                    Walk(root, (string)root.Attribute("loadImage"), null);
                }
                foreach(CommandBar bar in explorer?.CommandBars ?? new CommandBars())
                    foreach(CommandBarControl control in bar.Controls)
                        Log($"command bar \"{bar.Name}\" button {control.Tag}: \"{control.Caption}\"{(control.Visible ? "" : " (hidden)")}{((control as CommandBarButton)?.Picture != null ? " (picture)" : "")}");
                void Timers()
                {
                    foreach(var field in type.GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(System.Timers.Timer)))
                        Log(field.GetValue(field.IsStatic ? null : addIn) is System.Timers.Timer timer ? $"timer {field.Name}: {(timer.Enabled ? "running" : "stopped")}, every {timer.Interval} ms" : $"timer {field.Name}: none");
                }
                Timers();

                if(Option("document") is string document)
                    Try($"open {document}", () => documents.Open(document));

                // The user's action.
                if(Option("folder") is string folder)
                    explorer.CurrentFolder = FindFolder(outlook, folder);
                if(Option("select") is string select)
                    explorer.Selection = new Outlook.Selection(select.Split(',').Select(s => outlook.Session.GetItemFromID(File.Exists(s) ? Path.GetFileNameWithoutExtension(s) : s)));
                var action = Option("action", "");
                var kind = action.Split(':')[0];
                var argument = action.Substring(Math.Min(action.Length, kind.Length + 1));
                Log($"action: {(action == "" ? "none" : action)}");
                // --times repeats the action in the same session (a second send of the same document).
                for(var time = int.Parse(Option("times", "1")); time > 0; time--)
                switch(kind)
                {
                    case "":
                        break;
                    case "click":
                        Try(action, () => explorer.CommandBars.Buttons.First(b => b.Tag == argument).Execute());
                        break;
                    case "menu":
                    case "ribbon":
                        Callback(controls[argument].OnAction, controls[argument]);
                        break;
                    case "save":
                        Try(action, documents.Save);
                        break;
                    case "itemmenu":
                    case "foldermenu":
                        var contextMenu = explorer.CommandBars.Add("Context Menu", MsoBarPosition.msoBarPopup, false, true);
                        if(kind == "itemmenu")
                            Try("ItemContextMenuDisplay", () => outlook.RaiseItemContextMenuDisplay(contextMenu, explorer.Selection));
                        else
                            Try("FolderContextMenuDisplay", () => outlook.RaiseFolderContextMenuDisplay(contextMenu, explorer.CurrentFolder));
                        foreach(CommandBarControl control in contextMenu.Controls)
                            Log($"context menu button {control.Tag}: \"{control.Caption}\"");
                        Try(action, () => contextMenu.Controls.Cast<CommandBarControl>().First(c => c.Tag == argument).Execute());
                        contextMenu.Delete();
                        break;
                    case "send":
                        Try(action, () => Log($"sent: {outlook.Send(File.Exists(argument) && !Path.GetFullPath(argument).StartsWith(Path.GetFullPath(Option("mailbox")) + Path.DirectorySeparatorChar) ? outlook.CreateItemFromTemplate(argument) : outlook.Session.GetItemFromID(File.Exists(argument) ? Path.GetFileNameWithoutExtension(argument) : argument))}"));
                        break;
                    case "newmail":
                        Try(action, () => Log($"delivered: {outlook.Deliver(argument)}"));
                        break;
                    default:
                        Console.Error.WriteLine(usage);
                        return 2;
                }
                // Office runs its own message loop until the user quits. This host pumps messages
                // with DoEvents every 50 ms until --wait runs out, and does so at least once even
                // when --wait is 0.
                var until = DateTime.Now.AddSeconds(double.Parse(Option("wait", "0"), CultureInfo.InvariantCulture));
                do
                {
                    Application.DoEvents();
                    Thread.Sleep(50);
                }
                while(DateTime.Now < until);

                Log("quit");
                if(outlook != null)
                    Try("Quit", outlook.RaiseQuit);
                Try("Shutdown", addIn.Shutdown);
                Timers();
            }
            Log($"done, {errors} error(s) in the add-in's callbacks");
            Console.Out.Flush();
            Environment.Exit(errors == 0 ? 0 : 1);
            return 0;
        }

        static Outlook.MAPIFolder FindFolder(Outlook.Application outlook, string path)
        {
            var store = path.StartsWith("\\\\");
            var names = path.TrimStart('\\').Split('\\');
            var folder = store ? outlook.Session.Folders[names[0]] : (Outlook.MAPIFolder)outlook.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox).Parent;
            foreach(var name in names.Skip(store ? 1 : 0))
                folder = folder.Folders[name];
            return folder;
        }

        static string Describe(object item) => item is Outlook.OutlookItem i
            ? $"\"{i.Subject}\" to \"{i.To}\" cc \"{i.CC}\" bcc \"{i.BCC}\", attachments: {string.Join(", ", i.Attachments.Cast<Outlook.Attachment>().Select(a => $"{a.FileName} ({a.Size} bytes)"))}"
            : item?.ToString();

        static IEnumerable<Control> Controls(Control control) => control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));

        /// <summary>Answers each modal dialog once, on the dialog's own thread.</summary>
        static void Answer(Queue<string> answers, HashSet<Form> answered)
        {
            lock(answerLock)
                foreach(var form in Application.OpenForms.Cast<Form>().ToList().Where(f => f.Modal && answered.Add(f)))
                {
                    var buttons = Controls(form).OfType<Button>().ToList();
                    var answer = answers.Count > 0 ? answers.Dequeue() : null;
                    var boxes = Controls(form).OfType<CheckBox>().Where(c => c.Visible && answer != null && answer.Split('+').Reverse().Skip(1).Contains(c.Text.Replace("&", ""))).ToList();
                    answer = answer?.Split('+').Last();
                    var button = (answer == null ? new[] { "Cancel", "No", "OK" } : new[] { answer }).SelectMany(a => buttons.Where(b => b.Text.Replace("&", "") == a || b.DialogResult.ToString() == a)).FirstOrDefault();
                    var text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(form) ?? string.Join(" | ", Controls(form).Where(c => c is Label || c is TextBox).Select(c => c.Text).Where(t => !string.IsNullOrWhiteSpace(t)));
                    Log($"dialog \"{form.Text}\": {text} -> {string.Concat(boxes.Select(b => $"{b.Text}+"))}{button?.Text ?? "closed"}");
                    form.BeginInvoke((Action)(() =>
                    {
                        boxes.ForEach(b => b.Checked = !b.Checked);
                        if(button != null)
                            button.PerformClick();
                        else
                            form.Close();
                    }));
                }
        }
    }
}
