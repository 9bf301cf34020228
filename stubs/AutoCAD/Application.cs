// Stand-in for AutoCAD: the application, its documents, system variables, runtime attributes and
// file dialogs, with the members the plug-in calls. Not AutoCAD's code; written from the plug-in's
// calls. Modal dialogs are shown with Windows Forms' ShowDialog; file dialogs open in the current
// folder.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    [Flags]
    public enum CommandFlags { Modal = 0, Transparent = 1, UsePickSet = 2 }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
        public CommandMethodAttribute(string globalName, CommandFlags flags) { GlobalName = globalName; Flags = flags; }
        public string GlobalName { get; private set; }
        public CommandFlags Flags { get; private set; }
    }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message) { }
    }

    /// <summary>The progress bar of the status line; there is no status line here.</summary>
    public class ProgressMeter : IDisposable
    {
        public void Start(string name) { }
        public void SetLimit(int max) { }
        public void MeterProgress() { }
        public void Stop() { }
        public void Dispose() { }
    }
}

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod { ByAci }

    public class Color
    {
        public short ColorIndex { get; private set; }
        public static Color FromColorIndex(ColorMethod method, short index) { return new Color { ColorIndex = index }; }

        /// <summary>The AutoCAD colour index of one of the seven basic colours; 256 (ByLayer) for any other.</summary>
        public static Color FromColor(System.Drawing.Color color)
        {
            int rgb = color.ToArgb() & 0xFFFFFF;
            int index = Array.IndexOf(new[] { 0xFF0000, 0xFFFF00, 0x00FF00, 0x00FFFF, 0x0000FF, 0xFF00FF, 0xFFFFFF }, rgb);
            return new Color { ColorIndex = (short)(index < 0 ? 256 : index + 1) };
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public class CommandEventArgs : EventArgs
    {
        public CommandEventArgs(string name) { GlobalCommandName = name; }
        public string GlobalCommandName { get; private set; }
    }
    public delegate void CommandEventHandler(object sender, CommandEventArgs e);

    public class DocumentCollectionEventArgs : EventArgs
    {
        public DocumentCollectionEventArgs(Document document) { Document = document; }
        public Document Document { get; private set; }
    }
    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public class Document
    {
        public Document(Database database)
        {
            Database = database;
            Editor = new Editor(this);
        }
        public Database Database { get; private set; }
        public Editor Editor { get; private set; }
        public TransactionManager TransactionManager { get { return Database.TransactionManager; } }
        public event CommandEventHandler CommandWillStart;
        public event CommandEventHandler CommandEnded;
        /// <summary>Raised by the host around each command.</summary>
        public void RaiseCommandWillStart(string name) { if (CommandWillStart != null) CommandWillStart(this, new CommandEventArgs(name)); }
        public void RaiseCommandEnded(string name) { if (CommandEnded != null) CommandEnded(this, new CommandEventArgs(name)); }
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; private set; }
        public event DocumentCollectionEventHandler DocumentActivated;

        /// <summary>Makes the document active, raising DocumentActivated.</summary>
        public void Activate(Document document)
        {
            MdiActiveDocument = document;
            if (DocumentActivated != null) DocumentActivated(this, new DocumentCollectionEventArgs(document));
        }

        /// <summary>Starts over with one new, empty drawing and no event handlers (for a new session).</summary>
        public void Reset()
        {
            DocumentActivated = null;
            MdiActiveDocument = new Document(new Database());
        }
    }

    public static class Application
    {
        static readonly Dictionary<string, object> variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        static Application()
        {
            DocumentManager = new DocumentCollection();
            DocumentManager.Reset();
            ResetSystemVariables();
        }

        public static DocumentCollection DocumentManager { get; private set; }

        /// <summary>Sets the system variables to AutoCAD's defaults for a new drawing.</summary>
        public static void ResetSystemVariables()
        {
            for (int i = 1; i <= 5; i++)
            {
                variables["USERI" + i] = (short)0;
                variables["USERR" + i] = 0.0;
                variables["USERS" + i] = "";
            }
            variables["MODEMACRO"] = "";
            variables["OSMODE"] = (short)4133;
            variables["CMDECHO"] = (short)1;
            variables["TEXTSTYLE"] = "Standard";
        }

        public static object GetSystemVariable(string name)
        {
            if (!variables.ContainsKey(name)) throw new ArgumentException("eInvalidInput: " + name);
            return variables[name];
        }

        /// <summary>Stores the value as the variable's own type; an unknown name throws, as in AutoCAD.</summary>
        public static void SetSystemVariable(string name, object value)
        {
            object current = GetSystemVariable(name);
            variables[name] = Convert.ChangeType(value, current.GetType(), System.Globalization.CultureInfo.InvariantCulture);
        }

        public static System.Windows.Forms.DialogResult ShowModalDialog(System.Windows.Forms.Form form)
        {
            return form.ShowDialog();
        }
    }
}

namespace Autodesk.AutoCAD.Windows
{
    using System.IO;
    using System.Windows.Forms;

    /// <summary>What both file dialogs share: a Windows Forms dialog opening in the current folder.</summary>
    public abstract class FileDialogBase
    {
        readonly FileDialog dialog;
        internal FileDialogBase(FileDialog dialog, string title, string defaultName, string extension)
        {
            this.dialog = dialog;
            dialog.Title = title;
            dialog.InitialDirectory = Directory.GetCurrentDirectory();
            dialog.FileName = defaultName;
            dialog.Filter = Filter(extension);
        }
        public DialogResult ShowDialog() { return dialog.ShowDialog(); }
        public string Filename { get { return dialog.FileName; } }

        /// <summary>AutoCAD's "txt;dat;*" list as a Windows Forms filter.</summary>
        static string Filter(string extensions)
        {
            List<string> parts = new List<string>();
            foreach (string e in extensions.Split(';'))
                parts.Add(e == "*" ? "*|*" : "*." + e + "|*." + e);
            return string.Join("|", parts);
        }
    }

    public class SaveFileDialog : FileDialogBase
    {
        public enum SaveFileDialogFlags { DefaultIsFolder = 1 }
        public SaveFileDialog(string title, string defaultName, string extension, string dialogName, SaveFileDialogFlags flags)
            : base(new System.Windows.Forms.SaveFileDialog(), title, defaultName, extension) { }
    }

    public class OpenFileDialog : FileDialogBase
    {
        public enum OpenFileDialogFlags { DoNotTransferRemoteFiles = 1 }
        public OpenFileDialog(string title, string defaultName, string extension, string dialogName, OpenFileDialogFlags flags)
            : base(new System.Windows.Forms.OpenFileDialog(), title, defaultName, extension) { }
    }
}
