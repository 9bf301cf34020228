using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Protection;

namespace PlotSettings
{
    /// <summary>
    /// Sends host commands through the active document's editor.
    /// </summary>
    static class CommandRunner
    {
        // Sends args as one command line. CMDECHO is 1 while it runs when echo is set, else 0,
        // and gets its previous value back afterwards.
        public static void RunCommand(bool echo, params object[] args)
        {
            string cmdEcho = ProtectionGuard.DecodeBase64Text("QwBNAEQARQBDAEgATwA=");
            object oldEcho = Application.GetSystemVariable(cmdEcho);
            Application.SetSystemVariable(cmdEcho, echo ? 1 : 0);
            try
            {
                Application.DocumentManager.MdiActiveDocument.Editor.Command(args);
            }
            finally
            {
                Application.SetSystemVariable(cmdEcho, oldEcho);
            }
        }

        public static void ZoomWindow(Point3d min, Point3d max)
        {
            RunCommand(false, ProtectionGuard.DecodeBase64Text("WgBvAG8AbQA="), ProtectionGuard.DecodeBase64Text("VwA="), min, max);
        }

        public static void ZoomPrevious()
        {
            RunCommand(false, ProtectionGuard.DecodeBase64Text("WgBvAG8AbQA="), ProtectionGuard.DecodeBase64Text("UAA="));
        }
    }
}
