/*
 * Wires AutoCAD event handlers into the active document when the extension loads, and again each
 * time a document is activated. A shared flag, IsCommandStart, is set whenever a command starts
 * and cleared when most commands end. The point monitor adds a hover tooltip only while that flag
 * is clear. The tooltip shows the first value of an extension record read from the entity under
 * the cursor. When a command matching one of two decoded names starts, a LayerMapper replaces
 * blocks.
 */
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace cad
{
    public class Initialization : IExtensionApplication
    {
        /// <summary>
        /// CommandWillStart sets this and CommandEnded clears it, except after three decoded
        /// command names; after those it stays true, and tooltips stay off until another command
        /// ends.
        /// </summary>
        private bool IsCommandStart = false;

        public void Initialize()
        {
            // Only the document active at load gets its handlers here; other documents get them
            // from MYDocumentActivated when they become active.
            DocumentCollection acDocMgr = Application.DocumentManager;
            acDocMgr.DocumentActivated += new DocumentCollectionEventHandler(MYDocumentActivated);
            Document doc = Application.DocumentManager.MdiActiveDocument;
            doc.CommandWillStart += new CommandEventHandler(MdiActiveDocument_CommandWillStart);
            doc.CommandEnded += new CommandEventHandler(MdiActiveDocument_CommandEnded);
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            ed.PointMonitor += new PointMonitorEventHandler(ed_PointMonitor);
            PolylineTools.PolylineUtilities.SetModeMacro();
        }
        public void Terminate()
        {
        }

        public void MYDocumentActivated(object sender, DocumentCollectionEventArgs e)
        {
            PolylineTools.PolylineUtilities.LoadDrawingSettings();
            PolylineTools.PolylineUtilities.SetModeMacro();
            DocumentCollection acDocMgr = Application.DocumentManager;
            // Handlers are removed before they are added, so a document activated more than once
            // still has each of them once.
            acDocMgr.MdiActiveDocument.CommandWillStart -= new CommandEventHandler(MdiActiveDocument_CommandWillStart);
            acDocMgr.MdiActiveDocument.CommandWillStart += new CommandEventHandler(MdiActiveDocument_CommandWillStart);
            acDocMgr.MdiActiveDocument.CommandEnded -= new CommandEventHandler(MdiActiveDocument_CommandEnded);
            acDocMgr.MdiActiveDocument.CommandEnded += new CommandEventHandler(MdiActiveDocument_CommandEnded);
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            ed.PointMonitor -= new PointMonitorEventHandler(ed_PointMonitor);
            ed.PointMonitor += new PointMonitorEventHandler(ed_PointMonitor);
        }

        public void MdiActiveDocument_CommandWillStart(object sender, CommandEventArgs e)
        {
            IsCommandStart = true;
            // The flag is set before this check, so it is set for every command; the name
            // comparison here ignores case.
            if (string.Equals(e.GlobalCommandName, Protection.ProtectionGuard.DecodeBase64Text("YwBsAG8AcwBlAA=="), System.StringComparison.OrdinalIgnoreCase) || string.Equals(e.GlobalCommandName, Protection.ProtectionGuard.DecodeBase64Text("XwBjAGwAbwBzAGUA"), System.StringComparison.OrdinalIgnoreCase))
            {
                LayerMapping.LayerMapper mapper = new LayerMapping.LayerMapper();
                mapper.ReplaceBlocks();
            }
        }

        public void MdiActiveDocument_CommandEnded(object sender, CommandEventArgs e)
        {
            // This comparison is exact and case-sensitive; for these three names the method
            // returns early, so IsCommandStart stays true.
            if (e.GlobalCommandName == Protection.ProtectionGuard.DecodeBase64Text("KwBEAFMARQBUAFQASQBOAEcAUwA=") || e.GlobalCommandName == Protection.ProtectionGuard.DecodeBase64Text("UABBAE4A") || e.GlobalCommandName == Protection.ProtectionGuard.DecodeBase64Text("WgBPAE8ATQA="))
                return;
            IsCommandStart = false;
        }

        public void ed_PointMonitor(object sender, PointMonitorEventArgs e)
        {
            // No tooltip is added while a command is treated as running.
            if (IsCommandStart) return;
            FullSubentityPath[] paths = e.Context.GetPickedEntities();
            if (paths.Length > 0)
            {
                ResultBuffer rb = null;
                try
                {
                    // Only the first object id of the first picked path is read; any exception
                    // here is swallowed and no tooltip is shown.
                    rb = CadTools.DrawingDatabase.GetExtensionRecord(paths[0].GetObjectIds()[0], Protection.ProtectionGuard.DecodeBase64Text("RQBuAHQAaQB0AHkATgBhAG0AZQA="));
                }
                catch
                {
                    return;
                }
                if (rb == null) return;                
                // The loop runs at most once and uses only the first value; an empty buffer adds
                // nothing, and existing tooltip text is left as it is.
                foreach (TypedValue value in rb)
                {
                    if (e.Context.ToolTipText != "")
                    {
                        break;
                    }
                    // The value is formatted into a decoded template string before it is appended.
                    e.AppendToolTipText(string.Format(Protection.ProtectionGuard.DecodeBase64Text("CgAwV2lye3wrUjoAewAwAH0A"), value.Value));
                    break;
                }
                rb.Dispose();
            }
        }
    }
}
