/*
 * Registers the plugin's AutoCAD commands and hands each one to drawing, selection, export or
 * dialog helpers. When the class is created it shows a welcome dialog and runs a license check.
 * Without a license it only assigns fixed values to LayerMapper's static offset and unit factor;
 * with one it loads styles and drawing settings. Many commands pass two decoded strings to
 * ComInvoker. The drawing menus send a layer, linetype, width and type name to the private
 * drawpline or insertBlock, which draw a polyline or place a block or shape and then decorate it
 * by type. LayerMapper.UnitFactor and ScaleFactor are shared static state: ChangeDrawScale sets
 * them, and the text, block and measurement commands scale by them.
 */
using System;
using System.IO;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Protection;
using CadTools;
using PolylineTools;
using LayerMapping;
using PolylineMarking;
using PolylineDrawing;
using PolylineJigs;
using OffsetDrafting;
using TableExport;

using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using Line = Autodesk.AutoCAD.DatabaseServices.Line;

namespace cad
{
    /// <summary>
    /// Keeps no fields of its own. What the commands share lives in LayerMapper statics, in system
    /// variables and in the extension record that setname writes and the t command reads, so these
    /// are the only links between commands.
    /// </summary>
    public class MainClass
    {
        /// <summary>
        /// The welcome dialog is modal and comes before the license check, so it shows whether or
        /// not the check passes. On failure the two LayerMapper statics get fixed values and style
        /// loading is skipped. On success loadstyle runs, repeats the same check, and then the
        /// drawing settings are loaded.
        /// </summary>
        public MainClass()
        {

            wellcom wl = new wellcom();
            Application.ShowModalDialog(wl);
            if (!Tools.LicenseCheck.CanUse())
            {
                LayerMapper.BaseOffset = 3.2104;
                LayerMapper.UnitFactor = 0.001241;
                return;
            }


            loadstyle();
            PolylineUtilities.LoadDrawingSettings();
        }

       [CommandMethod("cut")] public void RunCutCommand()
        {
            // A new OffsetDrawer is made on each run, so nothing from an earlier cut carries over.
            OffsetDrawer c = new OffsetDrawer();
            c.ProcessSelectedEntity();
        }

       [CommandMethod("lz")] public void ShowLzDialog()
       {
           PlLiZhiForm l = new PlLiZhiForm();
           Application.ShowModalDialog(l);
       }
        //多段线拖动
        [CommandMethod("MYPOLY")]
        public void MyPolyJig()
        {
            // The current UCS matrix is read once, before dragging starts, and handed to the jig.
            // The loop below never reads it again.
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Editor acEd = acDoc.Editor;
            Matrix3d wcs2Ucs;
            wcs2Ucs = acEd.CurrentUserCoordinateSystem;
            PolylineDrawJig p = new PolylineDrawJig(wcs2Ucs);
            bool Continue = false;
            bool Finish = false;
            bool Keyword = false;
            // Each Drag call yields one status. OK stores the dragged point as a vertex and drags
            // again. A keyword answer loops without adding a vertex. None ends the loop and calls
            // UndoLastVertex. Any other status, such as a cancel, ends the loop with Finish false,
            // so nothing is drawn. Example: clicks at A, B and C and then None give three
            // AddVertex calls and one UndoLastVertex before the entity is taken.
            do
            {
                PromptResult pr = acEd.Drag(p);
                Continue = (pr.Status == PromptStatus.OK);
                if (Continue) p.AddVertex();
                Keyword = pr.Status == PromptStatus.Keyword;
                Finish = pr.Status == PromptStatus.None;
                if (Finish) p.UndoLastVertex();
            }
            while ((Continue || Keyword) && !Finish);

            //绘制多段线
            if (Finish)
            {
                Polyline pline = p.GetEntity() as Polyline;

                // Reached only after a None status. A result with one vertex or none is dropped
                // rather than added to the current space.
                if (pline.NumberOfVertices > 1) DrawingDatabase.AddEntityToCurrentSpace(pline);
            }
        }
        [CommandMethod("dcj")]
        public void PlaceBlockDcj()
        {
            // This command and the ones like it below only pass two decoded strings to
            // ComInvoker.InvokeComMethod. Commands that share the first string differ only in the
            // second.
            ComInterop.ComInvoker.InvokeComMethod(ProtectionGuard.DecodeBase64Text("ZABtAGgAegAuAGgAbQBhAGkAbgA="), ProtectionGuard.DecodeBase64Text("ZABjAGoA"));
        }
        [CommandMethod("DLZ")]
        public void PlaceBlockDlz()
        {
            ComInterop.ComInvoker.InvokeComMethod(ProtectionGuard.DecodeBase64Text("ZABtAGgAegAuAGgAbQBhAGkAbgA="), ProtectionGuard.DecodeBase64Text("TABaAEgASQA="));
        }
        [CommandMethod("dtk")]
        public void PlaceBlockDtk()
        {
            ComInterop.ComInvoker.InvokeComMethod(ProtectionGuard.DecodeBase64Text("bAB4AC4AbAB4AHgA"), ProtectionGuard.DecodeBase64Text("QwB0AGsA"));
        }
        [CommandMethod("BGC")]
        public void RunBgcTool()
        {
            PolylineMarker marker = new PolylineMarker();
            // BGC is handled entirely by InsertRandomPoints on a new PolylineMarker.
            marker.InsertRandomPoints();
        }
        [CommandMethod("WZBR")]
        public void PlaceBlockWzbr()
        {
            // Shares its first decoded string with pzj and dxdq and differs from them only in the
            // second.
            ComInterop.ComInvoker.InvokeComMethod(ProtectionGuard.DecodeBase64Text("YQBkAGQAdABvAG8AbAAuAGEAdAA="), ProtectionGuard.DecodeBase64Text("VwBaAEIAUgA="));
        }
        [CommandMethod("pzj")]
        public void pldim()
        {
            ComInterop.ComInvoker.InvokeComMethod(ProtectionGuard.DecodeBase64Text("YQBkAGQAdABvAG8AbAAuAGEAdAA="), ProtectionGuard.DecodeBase64Text("cABsAGQAaQBtAA=="));
        }
        [CommandMethod("TGC")]
        public void PlaceBlockTgc()
        {
          
            ComInterop.ComInvoker.InvokeComMethod(ProtectionGuard.DecodeBase64Text("bAB4AC4AdABlAHgAdABDAGEAbABzAHMA"), ProtectionGuard.DecodeBase64Text("VABHAEMA"));
        }
        [CommandMethod("DWZ")]
        public void DrawDwzTextBlock()
        {
            ComInterop.ComInvoker.InvokeComMethod(ProtectionGuard.DecodeBase64Text("bAB4AC4AdABlAHgAdABDAGEAbABzAHMA"), ProtectionGuard.DecodeBase64Text("WgBKAFgARwA="));
        }
        [CommandMethod("DSE")]
        public void PlaceBlockDse()
        {
            ComInterop.ComInvoker.InvokeComMethod(ProtectionGuard.DecodeBase64Text("bAB4AC4AbAB4AHgA"), ProtectionGuard.DecodeBase64Text("RABTAEUA"));
        }
        [CommandMethod("DHJ")]
        public void PlaceBlockDhj()
        {
            ComInterop.ComInvoker.InvokeComMethod(ProtectionGuard.DecodeBase64Text("bAB4AC4AbAB4AHgA"), ProtectionGuard.DecodeBase64Text("RABIAEoA"));
        }
        [CommandMethod("BZB")]
        public void PlaceBlockBzb()
        {

            ComInterop.ComInvoker.InvokeComMethod(ProtectionGuard.DecodeBase64Text("bAB4AC4AbAB4AHgA"), ProtectionGuard.DecodeBase64Text("QgBaAEIA"));
        }
        [CommandMethod("CME")]
        public void PlaceBlockCme()
        {
            ComInterop.ComInvoker.InvokeComMethod(ProtectionGuard.DecodeBase64Text("bAB4AC4AbAB4AHgA"), ProtectionGuard.DecodeBase64Text("QwBNAEUA"));
        }
        [CommandMethod("CDIS")]
        public void CDIS()
        {
            ComInterop.ComInvoker.InvokeComMethod(ProtectionGuard.DecodeBase64Text("bAB4AC4AbAB4AHgA"), ProtectionGuard.DecodeBase64Text("QwBEAEkAUwA="));
        }

        [CommandMethod("dxdq")]
        public void PlaceBlockDxdq()
        {
            ComInterop.ComInvoker.InvokeComMethod(ProtectionGuard.DecodeBase64Text("YQBkAGQAdABvAG8AbAAuAGEAdAA="), ProtectionGuard.DecodeBase64Text("ZAB4AGQAcQA="));
        }
        [CommandMethod("dmtool")]
        public void dmtool()
        {
            ComInterop.ComInvoker.InvokeComMethod(ProtectionGuard.DecodeBase64Text("dgBiAGEAbQBhAGkAbgAuAG0AYQBpAG4A"), ProtectionGuard.DecodeBase64Text("ZABtAHQAbwBvAGwA"));
        }
        [CommandMethod("hToz")]
        public void PlaceBlockHtoz()
        {
          
            ComInterop.ComInvoker.InvokeComMethod(ProtectionGuard.DecodeBase64Text("bAB4AC4AdABlAHgAdABDAGEAbABzAHMA"), ProtectionGuard.DecodeBase64Text("aABUAG8AegA="));
        }
        
        [CommandMethod("odgx")]
        public void PlaceBlockOdgx()
        {
          
            ComInterop.ComInvoker.InvokeComMethod(ProtectionGuard.DecodeBase64Text("bAB4AC4AbAB4AHgA"), ProtectionGuard.DecodeBase64Text("bwBkAGcAeAA="));
        }
        [CommandMethod("bp")]
        public void PlaceBlockBp()
        {
          
            ComInterop.ComInvoker.InvokeComMethod(ProtectionGuard.DecodeBase64Text("bAB4AC4AbAB4AHgA"), ProtectionGuard.DecodeBase64Text("YgBwAA=="));
        }
        
        [CommandMethod("ltq")]
        public void PlaceBlockLtq()
        {
            
            ComInterop.ComInvoker.InvokeComMethod(ProtectionGuard.DecodeBase64Text("bAB4AC4AbAB4AHgA"), ProtectionGuard.DecodeBase64Text("bAB0AHEA"));
        }
        [CommandMethod("dgs")]
        public void PlaceBlockDgs()
        {
            ComInterop.ComInvoker.InvokeComMethod(ProtectionGuard.DecodeBase64Text("ZABnAHgALgBoAG0AYQBpAG4A"), ProtectionGuard.DecodeBase64Text("ZABnAHMA"));
        }
        [CommandMethod("sjw")]
        public void PlaceBlockSjw()
        {
            ComInterop.ComInvoker.InvokeComMethod(ProtectionGuard.DecodeBase64Text("ZABnAHgALgBoAG0AYQBpAG4A"), ProtectionGuard.DecodeBase64Text("cwBqAHcA"));
            
        }
        [CommandMethod("vbazd")]
        public void PlaceBlockVbazd()
        {
          
            ComInterop.ComInvoker.InvokeComMethod(ProtectionGuard.DecodeBase64Text("ZABnAHgALgBoAG0AYQBpAG4A"), ProtectionGuard.DecodeBase64Text("dgBiAGEAegBkAA=="));
        }
        [CommandMethod("zjdgx")]
        public void PlaceBlockZjdgx()
        {
          
            ComInterop.ComInvoker.InvokeComMethod(ProtectionGuard.DecodeBase64Text("ZABnAHgALgBoAG0AYQBpAG4A"), ProtectionGuard.DecodeBase64Text("egBqAGQAZwB4AA=="));
        }

        [CommandMethod("spx")]
        public void PlaceBlockSpx()
        {
           
            ComInterop.ComInvoker.InvokeComMethod(ProtectionGuard.DecodeBase64Text("ZABnAHgALgBoAG0AYQBpAG4A"), ProtectionGuard.DecodeBase64Text("cwBwAHgA"));
        }
        [CommandMethod("odel")]
        public void PlaceBlockOdel()
        {
          
            ComInterop.ComInvoker.InvokeComMethod(ProtectionGuard.DecodeBase64Text("ZABnAHgALgBoAG0AYQBpAG4A"), ProtectionGuard.DecodeBase64Text("bwBkAGUAbAA="));
        }
        //绘制多段线
        [CommandMethod("drawpline")]
        public void drawpline()
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            PromptResult pStrRes;
            string str;

            // The answer is one line of four fields separated by '|': layer, linetype, width and
            // type, in the order the private drawpline takes them. Example: the answer L|C|0.5|T
            // calls drawpline with "L", "C", 0.5 and "T".
            pStrRes = ed.GetString(ProtectionGuard.DecodeBase64Text("CgBCXA1UfAC/fmJfDVR8AL9+vVt8AESWoFI8UA=="));
            str = pStrRes.StringResult;

            // An empty answer ends the command before any split.
            if (str == "")
                return;

            string[] strs = str.Split('|');
            try
            {
                drawpline(strs[0], strs[1], Convert.ToDouble(strs[2]), strs[3]);
            }
            catch
            {
            }
        }


        [CommandMethod("insblock")]
        public void insertBlock()
        {


            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            PromptResult pStrRes;
            string str;

            // Same '|' format as drawpline, with three fields: layer, block or shape name, and
            // type. As there, a short answer or any exception ends silently in the catch below.
            pStrRes = ed.GetString(ProtectionGuard.DecodeBase64Text("CgBCXA1UfABXVw1UfABElqBSPFA="));
            str = pStrRes.StringResult;

            if (str == "")
                return;

            string[] strs = str.Split('|');
            try
            {
                insertBlock(strs[0], strs[1], strs[2]);
            }
            catch
            {
            }
        }
        [CommandMethod("t")]
        public void drawSame()
        {
            var entity = Tools.GetXX.PickEntity(ProtectionGuard.DecodeBase64Text("CZDpYoGJDFQBeNh+NlKEdjBXaXI6AA=="), null, null);
            if (entity == null) return;
            // The record is read under the same decoded key that setname writes. When it holds
            // several values, the loop keeps only the last one's text. With no record the type
            // stays the empty string set above.
            var rb = DrawingDatabase.GetExtensionRecord(entity.ObjectId, ProtectionGuard.DecodeBase64Text("RQBuAHQAaQB0AHkATgBhAG0AZQA="));
            string typeval = "";
            if (rb != null)
            {
                foreach (TypedValue tv in rb)
                    typeval = tv.Value.ToString();
            }

            // The branches compare the runtime class name with decoded names instead of testing
            // with `is`. Each branch then casts to the matching class. An entity whose class name
            // matches none of them leaves the command without drawing anything.
            var ename = entity.GetType().Name;
            if (ename == ProtectionGuard.DecodeBase64Text("TABpAG4AZQA="))
            {
                // This branch and the Polyline3d one pass width 0. The polyline branches carry over
                // ConstantWidth, divided by UnitFactor because drawpline scales it again.
                drawpline(entity.Layer, entity.Linetype, 0, typeval);
            }
            else if (ename == ProtectionGuard.DecodeBase64Text("UABvAGwAeQBsAGkAbgBlAA=="))
            {
                var pl = entity as Polyline;
                // Example: a ConstantWidth of 0.6 with UnitFactor 2 passes 0.3, which drawpline's
                // scaling turns back into 0.6.
                drawpline(entity.Layer, entity.Linetype, pl.ConstantWidth / LayerMapper.UnitFactor, typeval);
            }
            else if (ename == ProtectionGuard.DecodeBase64Text("UABvAGwAeQBsAGkAbgBlADIAZAA="))
            {
                var pl2d = entity as Polyline2d;
                drawpline(entity.Layer, entity.Linetype, pl2d.ConstantWidth / LayerMapper.UnitFactor, typeval);
            }
            else if (ename == ProtectionGuard.DecodeBase64Text("UABvAGwAeQBsAGkAbgBlADMAZAA="))
            {
                drawpline(entity.Layer, entity.Linetype, 0, typeval);
            }
            else if (ename == ProtectionGuard.DecodeBase64Text("QgBsAG8AYwBrAFIAZQBmAGUAcgBlAG4AYwBlAA=="))
            {
                // Block references and shapes go to insertBlock with their own layer and Name. The
                // copy lands on the picked entity's layer whenever that layer is in the layer
                // table.
                var bl = entity as BlockReference;
                insertBlock(bl.Layer, bl.Name, typeval);
            }
            else if (ename == ProtectionGuard.DecodeBase64Text("UwBoAGEAcABlAA=="))
            {
                var s = entity as Shape;
                insertBlock(s.Layer, s.Name, typeval);
            }
        }

        /// <summary>
        /// Draws one polyline interactively with the given layer and linetype and applies the width
        /// and layer. Then type picks the decoration. Some types print a hint first. One group is
        /// finished by the offset branch or by one PolylineMarker call and returns. The shape and
        /// block loops fall through, and everything that reaches the end gets a linetype through
        /// PromptAndApplyLinetype.
        /// </summary>
        private void drawpline(string layer, string linetype, double Linewidth, string type)
        {
            
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            // The hints depend only on type and are printed before the user starts drawing. Each
            // hinted type is also handled by its own branch further down; the hint itself changes
            // nothing that is drawn.
            if (type == ProtectionGuard.DecodeBase64Text("2mg/Yg==") || type == ProtectionGuard.DecodeBase64Text("VQDwUzaW")) ed.WriteMessage(ProtectionGuard.DecodeBase64Text("CgAJY3qY9mWIlLllEVSTj2VRuXA="));
            if (type == ProtectionGuard.DecodeBase64Text("SADwUzaW")) ed.WriteMessage(ProtectionGuard.DecodeBase64Text("CgAJY3qY9mWIlLllEVSTj2VRuXAsAE1SMgC5cAlnKHU="));
            if (type == ProtectionGuard.DecodeBase64Text("+l5Re2lyC04akMpe") || type == ProtectionGuard.DecodeBase64Text("bFHvjRZiwZTvjWVo")) ed.WriteMessage(ProtectionGuard.DecodeBase64Text("CgC5ZRFUOk56mPZliJQsAOpTCWdNUjQAuXAJZ0hlLAAyALlwjFQzALlwDP80ALlwjFQxALlwS070lTpOuY+/fg=="));
            if (type == ProtectionGuard.DecodeBase64Text("nU/Ua4tPtW0ebQ==")) ed.WriteMessage(ProtectionGuard.DecodeBase64Text("CgC5ZRFUOk56mPZliJQsAOpTCWdNUjQAuXAJZ0hlDP8xALlwjFQyALlw9JU6TuiN743okAZSWoa/fgz/MgC5cIxUMwC5cDpOZWi5j79+nlu/fg=="));
            if (type == ProtectionGuard.DecodeBase64Text("J1mcZWFX")) ed.WriteMessage(ProtectionGuard.DecodeBase64Text("CgCWmUhR2H42UmFXdpi/fi4ALgAuAC4ALgAuAC4A"));

            PolylineDrawer drawer = new PolylineDrawer();
            Polyline pl = drawer.DrawPolyline(layer, linetype);
            // A null polyline, as when drawing is cancelled, ends here with no width, layer or
            // decoration applied.
            if (pl == null) return;
            PolylineUtilities utilities = new PolylineUtilities();
            utilities.ApplyWidthAndLayer(pl, Linewidth, layer);
            double w = 0;
            string numstring = "";
            // end starts at the default point and is overwritten by every loop pass. After a loop
            // it holds the last segment's end vertex, which the inserts after the loops use.
            Point3d start, end = default(Point3d);
            PolylineMarker marker = new PolylineMarker();
            PolylineUtilities linetypeTool = new PolylineUtilities();
            // The command names and the rotation suffix are decoded once and reused by every
            // RunCommand call below. du takes UnitFactor as it is now, so a later change to the
            // static does not affect this drawing.
            string shapeCommand = ProtectionGuard.DecodeBase64Text("cwBoAGEAcABlAA==");
            string insertCommand = ProtectionGuard.DecodeBase64Text("LQBpAG4AcwBlAHIAdAA=");
            string radians = ProtectionGuard.DecodeBase64Text("cgA=");
            double du = LayerMapper.UnitFactor;

            // The offset branch asks for a distance and offsets the polyline by it. The first
            // curve from GetOffsetCurves is added with its linetype set to a decoded name. The
            // original then gets its linetype through MatchDirection. Positive and negative
            // distances put the copy on opposite sides, as GetOffsetCurves does.
            if (type == ProtectionGuard.DecodeBase64Text("nU/Ua4tP9FaZWA=="))
            {
                object[] prompts = { ProtectionGuard.DecodeBase64Text("CgCTj2VR9FaZWL1bpl4oAP5WYpdVU01PKQAM/+ZdLQAgAPNTKwA6AA==") };
                w = Tools.GetXX.GetDouble(prompts);
                Polyline newpl = pl.GetOffsetCurves(w)[0] as Polyline;
                newpl.Linetype = ProtectionGuard.DecodeBase64Text("YwBvAG4AdABpAG4AdQBvAHUAcwA=");
                DrawingDatabase.AddEntityToCurrentSpace(newpl);
                linetypeTool.PromptAndApplyLinetype(pl, new LayerMapper().MatchDirection, true, false, type);
                return;
            }
            else if (type == ProtectionGuard.DecodeBase64Text("TZE1db9+") || type == ProtectionGuard.DecodeBase64Text("k481db9+") || type == ProtectionGuard.DecodeBase64Text("nU/Ua4tPNXW/flRYv37vjQ=="))
            {
                if (type == ProtectionGuard.DecodeBase64Text("TZE1db9+")) numstring = ProtectionGuard.DecodeBase64Text("RwAxAEoAVAA=");
                if (type == ProtectionGuard.DecodeBase64Text("k481db9+")) numstring = ProtectionGuard.DecodeBase64Text("RwAyAEoAVAA=");
                if (type == ProtectionGuard.DecodeBase64Text("nU/Ua4tPNXW/flRYv37vjQ==")) numstring = ProtectionGuard.DecodeBase64Text("RwAyAEoAVAA=");
                // Each segment gets one shape at its start, rotated by the negated bearing, and
                // one at its end, turned a further π. The rotation reaches the command as text,
                // the number followed by the decoded suffix, because a double plus a string
                // concatenates. For two of the three types a block also goes at every segment
                // start, and the insert after the loop covers the last vertex. Example: three
                // vertices give two segments, four shapes and blocks at vertices 0, 1 and 2.
                for (int i = 0; i < pl.NumberOfVertices - 1; i++)
                {
                    start = pl.GetPoint3dAt(i);
                    end = pl.GetPoint3dAt(i + 1);
                    w = PolylineUtilities.GetBearing(start, end);
                    PlotSettings.CommandRunner.RunCommand(false, new object[] { shapeCommand, numstring, start, du, -w + radians });
                    PlotSettings.CommandRunner.RunCommand(false, new object[] { shapeCommand, numstring, end, du, -w + Math.PI + radians });
                    if (type != ProtectionGuard.DecodeBase64Text("nU/Ua4tPNXW/flRYv37vjQ=="))
                        PlotSettings.CommandRunner.RunCommand(false, new object[] { insertCommand, ProtectionGuard.DecodeBase64Text("dwBwAHkAdQBhAG4A"), start, du, du, "" });
                }
                if (type != ProtectionGuard.DecodeBase64Text("nU/Ua4tPNXW/flRYv37vjQ=="))
                    PlotSettings.CommandRunner.RunCommand(false, new object[] { insertCommand, ProtectionGuard.DecodeBase64Text("dwBwAHkAdQBhAG4A"), end, du, du, "" });
            }
            else if (type == ProtectionGuard.DecodeBase64Text("GpCvi79+") || type == ProtectionGuard.DecodeBase64Text("tmd6eqF7v34="))
            {
                if (type == ProtectionGuard.DecodeBase64Text("GpCvi79+")) numstring = ProtectionGuard.DecodeBase64Text("dwBwAHgAdQBuAGcAYQBuAA==");
                if (type == ProtectionGuard.DecodeBase64Text("tmd6eqF7v34=")) numstring = ProtectionGuard.DecodeBase64Text("RwBDADAAMAAyAA==");
                // For the first type each segment gets a block at both ends, the end one turned a
                // further π. For the second type a block goes only at each segment start, and the
                // insert after the loop puts one at the last vertex with the last segment's
                // bearing. Example: three vertices give four blocks for the first type and three
                // for the second.
                for (int i = 0; i < pl.NumberOfVertices - 1; i++)
                {
                    start = pl.GetPoint3dAt(i);
                    end = pl.GetPoint3dAt(i + 1);
                    w = PolylineUtilities.GetBearing(start, end);
                    PlotSettings.CommandRunner.RunCommand(false, new object[] { insertCommand, numstring, start, du, du, -w + radians });
                    if (type == ProtectionGuard.DecodeBase64Text("GpCvi79+"))
                        PlotSettings.CommandRunner.RunCommand(false, new object[] { insertCommand, numstring, end, du, du, -w + Math.PI + radians });
                }
                if (type != ProtectionGuard.DecodeBase64Text("GpCvi79+"))
                    PlotSettings.CommandRunner.RunCommand(false, new object[] { insertCommand, numstring, end, du, du, -w + radians });
            }
            else if (type == ProtectionGuard.DecodeBase64Text("DU6dT9Rri081db9+VFg="))
            {
                numstring = ProtectionGuard.DecodeBase64Text("RwAyAEoAVAA=");
                // Each segment gets a block at its start and shapes at both ends. The insert after
                // the loop adds the block at the last vertex, using the last bearing still held in
                // w.
                for (int i = 0; i < pl.NumberOfVertices - 1; i++)
                {
                    start = pl.GetPoint3dAt(i);
                    end = pl.GetPoint3dAt(i + 1);
                    w = PolylineUtilities.GetBearing(start, end);
                    PlotSettings.CommandRunner.RunCommand(false, new object[] { insertCommand, ProtectionGuard.DecodeBase64Text("RwBDADAAMAAyAA=="), start, du, du, -w + radians });
                    PlotSettings.CommandRunner.RunCommand(false, new object[] { shapeCommand, numstring, start, du, -w + radians });
                    PlotSettings.CommandRunner.RunCommand(false, new object[] { shapeCommand, numstring, end, du, -w + Math.PI + radians });
                }
                PlotSettings.CommandRunner.RunCommand(false, new object[] { insertCommand, ProtectionGuard.DecodeBase64Text("RwBDADAAMAAyAA=="), end, du, du, -w + radians });
            }
            else if (type == ProtectionGuard.DecodeBase64Text("2mg/Yg=="))
            {
                // The types from here down are finished by one PolylineMarker method each and
                // return, so they skip the final linetype step.
                marker.MarkSegmentsWithXData(pl, ProtectionGuard.DecodeBase64Text("2mg/Yg=="));
                return;
            }
            else if (type == ProtectionGuard.DecodeBase64Text("VQDwUzaW"))
            {
                // The two offset-copy types call DrawOffsetCopies with the same count of 1 and
                // differ only in the two decoded strings.
                marker.DrawOffsetCopies(pl, 1, ProtectionGuard.DecodeBase64Text("VQA="), ProtectionGuard.DecodeBase64Text("VQDwUzaW"));
                return;
            }
            else if (type == ProtectionGuard.DecodeBase64Text("SADwUzaW"))
            {
                marker.DrawOffsetCopies(pl, 1, ProtectionGuard.DecodeBase64Text("SAA="), ProtectionGuard.DecodeBase64Text("SADwUzaW"));
                return;
            }
            else if (type == ProtectionGuard.DecodeBase64Text("+l5Re2lyC04akMpe"))
            {
                // The three rectangle-side types share DrawRectangleSides and differ in the type
                // string and the flag. Only the middle one passes true.
                marker.DrawRectangleSides(pl, ProtectionGuard.DecodeBase64Text("+l5Re2lyC04akMpe"), false);
                return;
            }
            else if (type == ProtectionGuard.DecodeBase64Text("nU/Ua4tPtW0ebQ=="))
            {
                marker.DrawRectangleSides(pl, ProtectionGuard.DecodeBase64Text("nU/Ua4tPtW0ebQ=="), true);
                return;
            }
            else if (type == ProtectionGuard.DecodeBase64Text("bFHvjRZiwZTvjWVo"))
            {
                marker.DrawRectangleSides(pl, ProtectionGuard.DecodeBase64Text("bFHvjRZiwZTvjWVo"), false);
                return;
            }
            else if (type == ProtectionGuard.DecodeBase64Text("nU/Ua4tPwZTvjQ=="))
            {
                marker.DrawArrowheads(pl, ProtectionGuard.DecodeBase64Text("nU/Ua4tPwZTvjQ=="));
                return;
            }
            else if (type == ProtectionGuard.DecodeBase64Text("J1mcZWFX"))
            {
                marker.DrawWavePattern(pl, ProtectionGuard.DecodeBase64Text("J1mcZWFX"));
                return;
            }

            // Reached by the three shape and block loop types and by any type that matched no
            // branch above. When IsGridLabel accepts the linetype name, MatchDirection is used
            // with the first flag true. Otherwise direction 0 and false are passed. Both calls
            // pass true as the second flag.
            LayerMapper mapper = new LayerMapper();
            if (mapper.IsGridLabel(linetype))
                linetypeTool.PromptAndApplyLinetype(pl, mapper.MatchDirection, true, true, type);
            else linetypeTool.PromptAndApplyLinetype(pl, 0, false, true, type);
        }

        /// <summary>
        /// IsSkipName chooses the last command argument: a fixed decoded value for names it
        /// accepts, or BaseOffset joined with the decoded suffix for the rest. IsSourceName chooses
        /// the command itself: an insert for names it rejects, a shape command for names it
        /// accepts.
        /// </summary>
        private void insertBlock(string layer, string name, string type)
        {
            LayerMapper mapper = new LayerMapper();
            bool skip = mapper.IsSkipName(name);
            Database db = HostApplicationServices.WorkingDatabase;
            // The transaction only switches the current layer when the layer table has the name;
            // otherwise the current layer stays as it was. It is committed before any command
            // runs, so the inserted item lands on that layer.
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                LayerTable lt = trans.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
                ObjectId layerId = ObjectId.Null;
                if (lt.Has(layer))
                {
                    layerId = lt[layer];
                    db.Clayer = layerId;
                }
                trans.Commit();
                trans.Dispose();
                if (!mapper.IsSourceName(name))
                {
                    if (skip)
                        PlotSettings.CommandRunner.RunCommand(false, new object[] { ProtectionGuard.DecodeBase64Text("LQBpAG4AcwBlAHIAdAA="), name, ProtectionGuard.DecodeBase64Text("XAA="), LayerMapper.UnitFactor, LayerMapper.UnitFactor, ProtectionGuard.DecodeBase64Text("XAA=") });
                    if (!skip)
                        PlotSettings.CommandRunner.RunCommand(false, new object[] { ProtectionGuard.DecodeBase64Text("LQBpAG4AcwBlAHIAdAA="), name, ProtectionGuard.DecodeBase64Text("XAA="), LayerMapper.UnitFactor, LayerMapper.UnitFactor, LayerMapper.BaseOffset + ProtectionGuard.DecodeBase64Text("cgA=") });
                }
                else
                {
                    if (skip)
                        PlotSettings.CommandRunner.RunCommand(false, new object[] { ProtectionGuard.DecodeBase64Text("cwBoAGEAcABlAA=="), name, ProtectionGuard.DecodeBase64Text("XAA="), LayerMapper.UnitFactor, ProtectionGuard.DecodeBase64Text("XAA=") });
                    if (!skip)
                        PlotSettings.CommandRunner.RunCommand(false, new object[] { ProtectionGuard.DecodeBase64Text("cwBoAGEAcABlAA=="), name, ProtectionGuard.DecodeBase64Text("XAA="), LayerMapper.UnitFactor, LayerMapper.BaseOffset + ProtectionGuard.DecodeBase64Text("cgA=") });
                }
            }
        }


       [CommandMethod("WQ")]
        public void DrawWqPattern()
        {
            double ps;
            object[] strs = {
                                ProtectionGuard.DecodeBase64Text("CgAJkOlie3yLVxr/MQA9AA1OnU/Ua4tPFnjzdxZiH1f0VplYG/8yAD0AnU/Ua4tP9FaZWBv/MwA9AMGUBWgPaBv/NAA9AMGUHU5Rfxv/NQA9APF7Bns=")
                            };

            // The menu text is one decoded prompt. Convert.ToInt32 rounds halves to even, so 2.5
            // selects 2 and 3.5 selects 4.
            ps = Tools.GetXX.GetDouble(strs);
            // Zero is treated as 1. Answers that round outside 1 to 5 match no case and draw
            // nothing. Every case uses the same layer and differs only in linetype, width and
            // type.
            if (ps == 0) ps = 1;
            switch (Convert.ToInt32(ps))
            {
                case 1:
                    drawpline(ProtectionGuard.DecodeBase64Text("SgBNAEQA"), ProtectionGuard.DecodeBase64Text("eAAxADcA"), 0.3, ProtectionGuard.DecodeBase64Text("9FaZWA=="));
                    break;
                case 2:
                    drawpline(ProtectionGuard.DecodeBase64Text("SgBNAEQA"), ProtectionGuard.DecodeBase64Text("eAA1ADkA"), 0, ProtectionGuard.DecodeBase64Text("nU/Ua4tP9FaZWA=="));
                    break;
                case 3:
                    drawpline(ProtectionGuard.DecodeBase64Text("SgBNAEQA"), ProtectionGuard.DecodeBase64Text("eAAxADkA"), 0, ProtectionGuard.DecodeBase64Text("wZQFaA9o"));
                    break;
                case 4:
                    drawpline(ProtectionGuard.DecodeBase64Text("SgBNAEQA"), ProtectionGuard.DecodeBase64Text("eAAyADMA"), 0, ProtectionGuard.DecodeBase64Text("wZQdTlF/"));
                    break;
                case 5:
                    drawpline(ProtectionGuard.DecodeBase64Text("SgBNAEQA"), ProtectionGuard.DecodeBase64Text("eAAyADEA"), 0, ProtectionGuard.DecodeBase64Text("8XsGew=="));
                    break;

            }
        }


        [CommandMethod("fw")]
        public void DrawFW()
        {
            double ps;
            object[] strs = {
                                ProtectionGuard.DecodeBase64Text("CgAJkOlie3yLVxr/MQA9AABOLII/YktcG/8yAD0ANHhPVz9iS1wb/zMAPQAoV/peP2JLXBv/NAA9ANpoP2Ib/zUAPQBahr9+M5bwUzsANgA9AFUA8FM2ljsANwA9AEgA8FM2ljsAOAA9APpeUXtpcgtOGpDKXg==")
                            };
            // Same menu pattern as WQ with eight choices, all on one layer with width 0. Cases 4,
            // 6, 7 and 8 use types that drawpline finishes through PolylineMarker or prints hints
            // for.
            ps = Tools.GetXX.GetDouble(strs);
            if (ps == 0) ps = 1;
            switch (Convert.ToInt32(ps))
            {
                case 1:
                    drawpline(ProtectionGuard.DecodeBase64Text("SgBNAEQA"), ProtectionGuard.DecodeBase64Text("MAA="), 0, ProtectionGuard.DecodeBase64Text("AE4sgj9iS1w="));
                    break;
                case 2:
                    drawpline(ProtectionGuard.DecodeBase64Text("SgBNAEQA"), ProtectionGuard.DecodeBase64Text("eAA1AA=="), 0, ProtectionGuard.DecodeBase64Text("NHhPVz9iS1w="));
                    break;
                case 3:
                    drawpline(ProtectionGuard.DecodeBase64Text("SgBNAEQA"), ProtectionGuard.DecodeBase64Text("MAA="), 0, ProtectionGuard.DecodeBase64Text("KFf6Xj9iS1w="));
                    break;
                case 4:
                    drawpline(ProtectionGuard.DecodeBase64Text("SgBNAEQA"), ProtectionGuard.DecodeBase64Text("MAA="), 0, ProtectionGuard.DecodeBase64Text("2mg/Yg=="));
                    break;
                case 5:
                    drawpline(ProtectionGuard.DecodeBase64Text("SgBNAEQA"), ProtectionGuard.DecodeBase64Text("eAA1AA=="), 0, ProtectionGuard.DecodeBase64Text("Woa/fjOW8FM="));
                    break;
                case 6:
                    drawpline(ProtectionGuard.DecodeBase64Text("SgBNAEQA"), ProtectionGuard.DecodeBase64Text("MAA="), 0, ProtectionGuard.DecodeBase64Text("VQDwUzaW"));
                    break;
                case 7:
                    drawpline(ProtectionGuard.DecodeBase64Text("SgBNAEQA"), ProtectionGuard.DecodeBase64Text("MAA="), 0, ProtectionGuard.DecodeBase64Text("SADwUzaW"));
                    break;
                case 8:
                    drawpline(ProtectionGuard.DecodeBase64Text("SgBNAEQA"), ProtectionGuard.DecodeBase64Text("MAA="), 0, ProtectionGuard.DecodeBase64Text("+l5Re2lyC04akMpe"));
                    break;
            }
        }
        [CommandMethod("dl")]
        public void DrawDLSS()
        {
            double ps;
            object[] strs = {
                                ProtectionGuard.DecodeBase64Text("CgAJkOlie3yLVxr/MQA9AE2RNXW/fjsAMgA9AJOPNXW/fjsAMwA9ABqQr4u/fjsANAA9ADBXCk6he79+OwA1AD0Atmd6eqF7v347ADYAPQAwVwtOTZE1db9+OwA3AD0AMFcLTpOPNXW/fhv/OAA9ADBXC04akK+Lv34b/zkAPQAwVwtOoXu/fjsAMQAwAD0ADU6dT9Rri081db9+VFgb/zEAMQA9AJ1P1GuLTzV1v35UWL9+740=")
                            };
            // Eleven choices on one layer with width 0. Cases 1, 2 and 11 use the types of
            // drawpline's first shape loop, cases 3 and 5 those of its block loop, and case 10 the
            // mixed block-and-shape loop. The other cases reach the linetype step directly.
            ps = Tools.GetXX.GetDouble(strs);
            if (ps == 0) ps = 1;
            switch (Convert.ToInt32(ps))
            {
                case 1:
                    drawpline(ProtectionGuard.DecodeBase64Text("RwBYAFkAWgA="), ProtectionGuard.DecodeBase64Text("MAA="), 0, ProtectionGuard.DecodeBase64Text("TZE1db9+"));
                    break;
                case 2:
                    drawpline(ProtectionGuard.DecodeBase64Text("RwBYAFkAWgA="), ProtectionGuard.DecodeBase64Text("MAA="), 0, ProtectionGuard.DecodeBase64Text("k481db9+"));
                    break;
                case 3:
                    drawpline(ProtectionGuard.DecodeBase64Text("RwBYAFkAWgA="), ProtectionGuard.DecodeBase64Text("MAA="), 0, ProtectionGuard.DecodeBase64Text("GpCvi79+"));
                    break;
                case 4:
                    drawpline(ProtectionGuard.DecodeBase64Text("RwBYAFkAWgA="), ProtectionGuard.DecodeBase64Text("WAAzADAA"), 0, ProtectionGuard.DecodeBase64Text("MFcKTqF7v34="));
                    break;
                case 5:
                    drawpline(ProtectionGuard.DecodeBase64Text("RwBYAFkAWgA="), ProtectionGuard.DecodeBase64Text("MAA="), 0, ProtectionGuard.DecodeBase64Text("tmd6eqF7v34="));
                    break;
                case 6:
                    drawpline(ProtectionGuard.DecodeBase64Text("RwBYAFkAWgA="), ProtectionGuard.DecodeBase64Text("eAAyADgA"), 0, ProtectionGuard.DecodeBase64Text("MFcLTk2RNXW/fg=="));
                    break;
                case 7:
                    drawpline(ProtectionGuard.DecodeBase64Text("RwBYAFkAWgA="), ProtectionGuard.DecodeBase64Text("eAAyADcA"), 0, ProtectionGuard.DecodeBase64Text("MFcLTpOPNXW/fg=="));
                    break;
                case 8:
                    drawpline(ProtectionGuard.DecodeBase64Text("RwBYAFkAWgA="), ProtectionGuard.DecodeBase64Text("eAAyADkA"), 0, ProtectionGuard.DecodeBase64Text("MFcLThqQr4u/fg=="));
                    break;
                case 9:
                    drawpline(ProtectionGuard.DecodeBase64Text("RwBYAFkAWgA="), ProtectionGuard.DecodeBase64Text("eAAzAA=="), 0, ProtectionGuard.DecodeBase64Text("MFcLTqF7v34="));
                    break;
                case 10:
                    drawpline(ProtectionGuard.DecodeBase64Text("RwBYAFkAWgA="), ProtectionGuard.DecodeBase64Text("MAA="), 0, ProtectionGuard.DecodeBase64Text("DU6dT9Rri081db9+VFg="));
                    break;
                case 11:
                    drawpline(ProtectionGuard.DecodeBase64Text("RwBYAFkAWgA="), ProtectionGuard.DecodeBase64Text("MAA="), 0, ProtectionGuard.DecodeBase64Text("nU/Ua4tPNXW/flRYv37vjQ=="));
                    break;
              
            }
        }

        [CommandMethod("sdg")]
        public void ShuangGan()
        {
            double width;
            Point3d first, second;
            Polyline pl;
            PolylineUtilities utilities;
            object[] strs = { ProtectionGuard.DecodeBase64Text("LU70lb9+vVumXg==") };
            // The width has no cancel check; whatever GetDouble returns is used as the width.
            width = Tools.GetXX.GetDouble(strs);
            first = Tools.GetXX.PickPoint(ProtectionGuard.DecodeBase64Text("LHsATrlwOgA="));
            // Each pick is compared with Pcancer, and the command stops before anything is
            // created.
            if (first == Tools.GetXX.Pcancer) return;
            second = Tools.GetXX.PickPoint(ProtectionGuard.DecodeBase64Text("LHuMTrlwOgA="));
            if (second == Tools.GetXX.Pcancer) return;
            pl = new Polyline();
            // Both vertices are inserted at index 0, so the second pick becomes vertex 0 and the
            // polyline runs from the second point to the first.
            pl.AddVertexAt(0, new Point2d(first.X, first.Y), 0, 0, 0);
            pl.AddVertexAt(0, new Point2d(second.X, second.Y), 0, 0, 0);
            pl.Layer = ProtectionGuard.DecodeBase64Text("ZwB4AHkAegA=");
            // The polyline is added to the drawing first, and ApplyWidthAndLayer then sets its
            // width and layer on the stored entity.
            DrawingDatabase.AddEntityToCurrentSpace(pl);
            utilities = new PolylineUtilities();
            utilities.ApplyWidthAndLayer(pl, width, ProtectionGuard.DecodeBase64Text("ZwB4AHkAegA="));
            // A block is inserted at each pick with scale UnitFactor and rotation 0, so the blocks
            // do not follow the line's direction.
            PlotSettings.CommandRunner.RunCommand(false, new object[] { ProtectionGuard.DecodeBase64Text("LQBpAG4AcwBlAHIAdAA="), ProtectionGuard.DecodeBase64Text("dwBwAHkAdQBhAG4A"), first, LayerMapper.UnitFactor, LayerMapper.UnitFactor, 0 });
            PlotSettings.CommandRunner.RunCommand(false, new object[] { ProtectionGuard.DecodeBase64Text("LQBpAG4AcwBlAHIAdAA="), ProtectionGuard.DecodeBase64Text("dwBwAHkAdQBhAG4A"), second, LayerMapper.UnitFactor, LayerMapper.UnitFactor, 0 });
        }

        [CommandMethod("GL")]
        public void DrawGongLu()
        {
            double ps;
            object[] strs = {
                                ProtectionGuard.DecodeBase64Text("CgAJkOlie3yLVxr/MQA9ANiaH5BsUe+NOwAyAD0A/VZTkDsAMwA9AAF3U5A7ADQAPQC/U1OQOwA1AD0AE04ode+NOwA2AD0AhVHokO+NOwA3AD0AVVO/fg9c740b/zgAPQBhTlFn741ahr9+uY8b/zkAPQDvjamAv347ADEAMQA9AJ1P1GuLT7VtHm07ADEAMgA9AGxR740WYsGU741laDsAMQAzAD0AnU/Ua4tPwZTvjQ==")
                            };
            // Choices 1 to 9 and 11 to 13 are handled; 10 has no case and draws nothing. Cases 11
            // and 12 use the rectangle-side types and case 13 the arrowhead type, so they return
            // from drawpline without the linetype step.
            ps = Tools.GetXX.GetDouble(strs);
            if (ps == 0) ps = 1;
            switch (Convert.ToInt32(ps))
            {
                case 1:
                    drawpline(ProtectionGuard.DecodeBase64Text("RABMAFMAUwA="), ProtectionGuard.DecodeBase64Text("MAA="), 0.4, ProtectionGuard.DecodeBase64Text("2JofkGxR740="));
                    break;
                case 2:
                    drawpline(ProtectionGuard.DecodeBase64Text("RABMAFMAUwA="), ProtectionGuard.DecodeBase64Text("MAA="), 0.3, ProtectionGuard.DecodeBase64Text("/VZTkA=="));
                    break;
                case 3:
                    drawpline(ProtectionGuard.DecodeBase64Text("RABMAFMAUwA="), ProtectionGuard.DecodeBase64Text("MAA="), 0.3, ProtectionGuard.DecodeBase64Text("AXdTkA=="));
                    break;
                case 4:
                    drawpline(ProtectionGuard.DecodeBase64Text("RABMAFMAUwA="), ProtectionGuard.DecodeBase64Text("MAA="), 0.2, ProtectionGuard.DecodeBase64Text("v1NTkA=="));
                    break;
                case 5:
                    drawpline(ProtectionGuard.DecodeBase64Text("RABMAFMAUwA="), ProtectionGuard.DecodeBase64Text("MAA="), 0.3, ProtectionGuard.DecodeBase64Text("E04ode+N"));
                    break;
                case 6:
                    drawpline(ProtectionGuard.DecodeBase64Text("RABMAFMAUwA="), ProtectionGuard.DecodeBase64Text("WAA2AA=="), 0, ProtectionGuard.DecodeBase64Text("hVHokO+N"));
                    break;
                case 7:
                    drawpline(ProtectionGuard.DecodeBase64Text("RABMAFMAUwA="), ProtectionGuard.DecodeBase64Text("eAAzAA=="), 0.3, ProtectionGuard.DecodeBase64Text("VVO/fg9c740="));
                    break;
                case 8:
                    drawpline(ProtectionGuard.DecodeBase64Text("RABMAFMAUwA="), ProtectionGuard.DecodeBase64Text("eAAzAA=="), 0.2, ProtectionGuard.DecodeBase64Text("nU/Ua4tPYU5RZ++N"));
                    break;
                case 9:
                    drawpline(ProtectionGuard.DecodeBase64Text("RABMAFMAUwA="), ProtectionGuard.DecodeBase64Text("MAA="), 0, ProtectionGuard.DecodeBase64Text("742pgL9+"));
                    break;
                case 11:
                    drawpline(ProtectionGuard.DecodeBase64Text("RABMAFMAUwA="), ProtectionGuard.DecodeBase64Text("MAA="), 0, ProtectionGuard.DecodeBase64Text("nU/Ua4tPtW0ebQ=="));
                    break;
                case 12:
                    drawpline(ProtectionGuard.DecodeBase64Text("RABMAFMAUwA="), ProtectionGuard.DecodeBase64Text("MAA="), 0, ProtectionGuard.DecodeBase64Text("bFHvjRZiwZTvjWVo"));
                    break;
                case 13:
                    drawpline(ProtectionGuard.DecodeBase64Text("RABMAFMAUwA="), ProtectionGuard.DecodeBase64Text("MAA="), 0.2, ProtectionGuard.DecodeBase64Text("nU/Ua4tPwZTvjQ=="));
                    break;
            }
        }

        [CommandMethod("k")]
        public void DrawK()
        {
            double ps;
            object[] strs = {
                            ProtectionGuard.DecodeBase64Text("CgAJkOlie3yLVxr/MQA9AB9XKI1hlk5XOwAyAD0AoFL6VmGWTlc7ADMAPQCcZWFXOwA0AD0AoFL6VpxlYVc7ADUAPQBVU79+JFg7ADYAPQDzd4RXOwA3AD0AVVO/fnJen2wb/zgAPQDMU79+cl6fbDsAOQA9APN3KI1hlk5XOwAxADEAPQAnWZxlYVc=")
                            };
            // Cases 1 to 9 and 11 are handled and 10 is not. Cases 7 and 8 use another layer and
            // repeat the s command's cases 7 and 8 argument for argument. Case 11 uses the wave
            // type, which prints a hint before drawing.
            ps = Tools.GetXX.GetDouble(strs);
            if (ps == 0) ps = 1;
            switch (Convert.ToInt32(ps))
            {
                case 1:
                    drawpline(ProtectionGuard.DecodeBase64Text("RABNAFQAWgA="), ProtectionGuard.DecodeBase64Text("eAAzADMA"), 0, ProtectionGuard.DecodeBase64Text("H1cojWGWTlc="));
                    break;
                case 2:
                    drawpline(ProtectionGuard.DecodeBase64Text("RABNAFQAWgA="), ProtectionGuard.DecodeBase64Text("eAAzADUA"), 0, ProtectionGuard.DecodeBase64Text("oFL6VmGWTlc="));
                    break;
                case 3:
                    drawpline(ProtectionGuard.DecodeBase64Text("RABNAFQAWgA="), ProtectionGuard.DecodeBase64Text("eAAzADkA"), 0, ProtectionGuard.DecodeBase64Text("nGVhVw=="));
                    break;
                case 4:
                    drawpline(ProtectionGuard.DecodeBase64Text("RABNAFQAWgA="), ProtectionGuard.DecodeBase64Text("eAA0ADEA"), 0, ProtectionGuard.DecodeBase64Text("oFL6VpxlYVc="));
                    break;
                case 9:
                    drawpline(ProtectionGuard.DecodeBase64Text("RABNAFQAWgA="), ProtectionGuard.DecodeBase64Text("eAAzADEA"), 0, ProtectionGuard.DecodeBase64Text("83cojWGWTlc="));
                    break;
                case 5:
                    drawpline(ProtectionGuard.DecodeBase64Text("RABNAFQAWgA="), ProtectionGuard.DecodeBase64Text("eAAzADgA"), 0.2, ProtectionGuard.DecodeBase64Text("VVO/fiRY"));
                    break;
                case 6:
                    drawpline(ProtectionGuard.DecodeBase64Text("RABNAFQAWgA="), ProtectionGuard.DecodeBase64Text("eAAzADcA"), 0, ProtectionGuard.DecodeBase64Text("83eEVw=="));
                    break;
                case 7:
                    drawpline(ProtectionGuard.DecodeBase64Text("UwBYAFMAUwA="), ProtectionGuard.DecodeBase64Text("eAA0ADcA"), 0.3, ProtectionGuard.DecodeBase64Text("VVO/fnJen2w="));
                    break;
                case 8:
                    drawpline(ProtectionGuard.DecodeBase64Text("UwBYAFMAUwA="), ProtectionGuard.DecodeBase64Text("eAA0ADUA"), 0, ProtectionGuard.DecodeBase64Text("zFO/fnJen2w="));
                    break;
                case 11:
                    drawpline(ProtectionGuard.DecodeBase64Text("RABNAFQAWgA="), ProtectionGuard.DecodeBase64Text("MAA="), 0, ProtectionGuard.DecodeBase64Text("J1mcZWFX"));
                    break;
            }
        }
        [CommandMethod("s")]
        public void DrawS()
        {
            double ps;
            object[] strs = {
                                ProtectionGuard.DecodeBase64Text("CgAJkOlie3yLVxr/MQAwAD0ANGxBbRFUOwAxAD0AH1cojbNsYZZOVzsAMgA9AKBS+lazbGGWTlc7ADMAPQA0bE1Pv347ADQAPQD2ZeROs2w7ADUAPQBVU79+JFg7ADYAPQBVU79+n2wgbjsANwA9AFVTv35yXp9sG/84AD0AzFO/fnJen2w7ADkAPQDzdyiNYZZOVw==")
                            };
            // Cases 1 to 10 are handled. Cases 5, 7 and 8 use the same types as the k command.
            // Case 10 is the only one that places an item through insertBlock instead of drawing a
            // polyline.
            ps = Tools.GetXX.GetDouble(strs);
            if (ps == 0) ps = 1;
            switch (Convert.ToInt32(ps))
            {
                case 1:
                    drawpline(ProtectionGuard.DecodeBase64Text("UwBYAFMAUwA="), ProtectionGuard.DecodeBase64Text("eAAzADMA"), 0, ProtectionGuard.DecodeBase64Text("H1cojbNsYZZOVw=="));
                    break;
                case 2:
                    drawpline(ProtectionGuard.DecodeBase64Text("UwBYAFMAUwA="), ProtectionGuard.DecodeBase64Text("eAAzADUA"), 0, ProtectionGuard.DecodeBase64Text("oFL6VrNsYZZOVw=="));
                    break;
                case 3:
                    drawpline(ProtectionGuard.DecodeBase64Text("UwBYAFMAUwA="), ProtectionGuard.DecodeBase64Text("MAA="), 0, ProtectionGuard.DecodeBase64Text("NGxNT79+"));
                    break;
                case 4:
                    drawpline(ProtectionGuard.DecodeBase64Text("UwBYAFMAUwA="), ProtectionGuard.DecodeBase64Text("eAAwAA=="), 0, ProtectionGuard.DecodeBase64Text("9mXkTrNs"));
                    break;
                case 9:
                    drawpline(ProtectionGuard.DecodeBase64Text("UwBYAFMAUwA="), ProtectionGuard.DecodeBase64Text("eAAzADEA"), 0, ProtectionGuard.DecodeBase64Text("83cojbNsYZZOVw=="));
                    break;
                case 5:
                    drawpline(ProtectionGuard.DecodeBase64Text("UwBYAFMAUwA="), ProtectionGuard.DecodeBase64Text("eAAzADgA"), 0.2, ProtectionGuard.DecodeBase64Text("VVO/fiRY"));
                    break;
                case 6:
                    drawpline(ProtectionGuard.DecodeBase64Text("UwBYAFMAUwA="), ProtectionGuard.DecodeBase64Text("MAA="), 0.3, ProtectionGuard.DecodeBase64Text("VVO/fp9sIG4="));
                    break;
                case 7:
                    drawpline(ProtectionGuard.DecodeBase64Text("UwBYAFMAUwA="), ProtectionGuard.DecodeBase64Text("eAA0ADcA"), 0.3, ProtectionGuard.DecodeBase64Text("VVO/fnJen2w="));
                    break;
                case 8:
                    drawpline(ProtectionGuard.DecodeBase64Text("UwBYAFMAUwA="), ProtectionGuard.DecodeBase64Text("eAA0ADUA"), 0, ProtectionGuard.DecodeBase64Text("zFO/fnJen2w="));
                    break;
                case 10:
                    insertBlock(ProtectionGuard.DecodeBase64Text("UwBYAFMAUwA="), ProtectionGuard.DecodeBase64Text("cwBzAGgAbAA="), ProtectionGuard.DecodeBase64Text("NGxBbRFU"));
                    break;
            }
        }
        //就位置注写
        [CommandMethod("wzzj")]
        public void InsertTextAtPoint()
        {
            string str = Tools.GetXX.GetString(ProtectionGuard.DecodeBase64Text("k49lUYdlV1s="));
            // An empty answer ends the command before the point prompt.
            if (str == "") return;

            var position = Tools.GetXX.PickPoint(ProtectionGuard.DecodeBase64Text("PmVuf7lwOgA="));
            if (position == Tools.GetXX.Pcancer) return;
            DBText text = new DBText();
            text.TextString = str;
            text.Layer = ProtectionGuard.DecodeBase64Text("WgBKAA==");
            // DBText.Rotation is in radians, so BaseOffset is used as a radian angle here, as
            // insertBlock does through the rotation suffix.
            text.Rotation = LayerMapper.BaseOffset;
            // Example: with UnitFactor 0.5 the text is 1.5 units high.
            text.Height = 3 * LayerMapper.UnitFactor;
            text.Position = position;
            // With middle-centre alignment AutoCAD places the text by AlignmentPoint, so it is set
            // to the picked point as well as Position.
            text.VerticalMode = TextVerticalMode.TextVerticalMid;
            text.HorizontalMode = TextHorizontalMode.TextCenter;
            text.AlignmentPoint = position;
            DrawingDatabase.AddEntityToCurrentSpace(text);
        }

        [CommandMethod("tcblock")]
        public void TcBlock()
        {
            string layerName = Tools.GetXX.GetString(ProtectionGuard.DecodeBase64Text("CgCTj2VRQlwNVDoA"));
            if (layerName == "") return;
            string blockName = Tools.GetXX.GetString(ProtectionGuard.DecodeBase64Text("CgCTj2VRV1cNVDoA"));
            if (blockName == "") return;
            object[] strs = { ProtectionGuard.DecodeBase64Text("CZDpYrmPTHXYjy9m2H42UrmPTHUf/zEAPQAJkOliuY9MdRv/MgA9ANh+NlK5j0x1OwAzAD0A2H42UlVTKk6EdjsANAA9AKBSQVNQWzxoUX8oAACX2H42UrmPTHUpACAAIAA8ADIAPgA="), 2 };
            double ke = Tools.GetXX.GetDouble(strs);
            // The prompt offers 2 as its default. Any answer other than 1 to 4 ends here.
            if (ke != 1 && ke != 2 && ke != 3 && ke != 4) return;
            PolylineMarker marker = new PolylineMarker();
            // Mode 3 places markers at picked points with the entered names and needs no boundary.
            if (ke == 3)
            {
                marker.InsertMarkersAtPicks(layerName, blockName);
                return;
            }
            Polyline boundary = null;
            // Mode 1 uses an existing boundary. A Polyline2d is first converted to a Polyline.
            if (ke == 1)
            {
                var entity= Tools.GetXX.PickEntity(ProtectionGuard.DecodeBase64Text("CZDpYrmPTHU6AA=="), typeof(Polyline), typeof(Polyline2d));
                if (entity == null) return;
                if (entity is Polyline)
                    boundary = entity as Polyline;
                if (entity is Polyline2d)
                    boundary = PolylineUtilities.ConvertToPolyline(entity.ObjectId);
            }
            // Modes 2 and 4 draw a new boundary on the entered layer; a cancelled drawing ends the
            // command.
            if (ke == 2 || ke == 4)
            {
                PolylineDrawer drawer = new PolylineDrawer();
                boundary = drawer.DrawPolyline(layerName, ProtectionGuard.DecodeBase64Text("MAA="));
                if (boundary == null) return;
            }
            // Mode 4 ignores the entered layer and block name and uses fixed decoded ones. It
            // passes false and 100, 100 where the other modes pass true and 10, 10, and it erases
            // the drawn boundary afterwards. Modes 1 and 2 keep the boundary.
            if (ke == 4)
            {
                marker.InsertBlockGrid(false, ProtectionGuard.DecodeBase64Text("dABrAA=="), ProtectionGuard.DecodeBase64Text("YQBjAGYAZwB3AA=="), boundary, 100, 100, ProtectionGuard.DecodeBase64Text("eAA0AA=="));
                DrawingDatabase.EraseEntity(boundary.ObjectId);
            }
            else marker.InsertBlockGrid(true, layerName, blockName, boundary, 10, 10, ProtectionGuard.DecodeBase64Text("eAA0AA=="));

        }

        [CommandMethod("DrawKZD")]
        public void DrawKzdBlock()
        {
            var blockName = Tools.GetXX.GetString(ProtectionGuard.DecodeBase64Text("V1cNVA=="));
            var label = Tools.GetXX.GetString(ProtectionGuard.DecodeBase64Text("uXANVA=="));
            object[] strs = { ProtectionGuard.DecodeBase64Text("2JoLeg==") };
            // Only the position has a cancel check. The block name, label and elevation go to
            // InsertLabeledBlock as entered.
            double elevation = Tools.GetXX.GetDouble(strs);
            var position = Tools.GetXX.PickPoint(ProtectionGuard.DecodeBase64Text("CZDpYj5lbn+5cDoA"));
            if (position == Tools.GetXX.Pcancer) return;
            PolylineMarker marker = new PolylineMarker();
            // The layer is a fixed decoded name, and 3 is passed along with the entered values.
            marker.InsertLabeledBlock(ProtectionGuard.DecodeBase64Text("awB6AGQA"), blockName, position, 3, label, elevation);
        }

        [CommandMethod("SETMAPSTYLE")]
        public void SetMapStyle()
        {
            // Uses the same fallback as the constructor, except that BaseOffset gets 3.2104012
            // instead of 3.2104.
            if (!Tools.LicenseCheck.CanUse())
            {
                LayerMapper.BaseOffset = 3.2104012;
                LayerMapper.UnitFactor = 0.001241;
                return;
            }
            // The settings are prompted and stored before SetModeMacro runs.
            PolylineUtilities.PromptAndStoreSettings();
            PolylineUtilities.SetModeMacro();
        }
        [CommandMethod("LoadStyle")]
        public void loadstyle()
        {
            if (!Tools.LicenseCheck.CanUse())
            {
                LayerMapper.BaseOffset = 3.2104;
                LayerMapper.UnitFactor = 0.001241;
                return;
            }
            bool t = false;
            // Two commands run in order with false as the first RunCommand argument: one loads a
            // decoded file and one inserts a decoded item at the origin with scale 1 and rotation
            // 0. A system variable is set afterwards. Because the constructor calls this method,
            // it runs at load when licensed and again each time the command is typed.
            PlotSettings.CommandRunner.RunCommand(t, new object[] { ProtectionGuard.DecodeBase64Text("bABvAGEAZAA="), ProtectionGuard.DecodeBase64Text("RABNAHMAaABhAHAAZQAuAHMAaAB4AA==") });
            bool isok = false;
            PlotSettings.CommandRunner.RunCommand(isok, new object[] { ProtectionGuard.DecodeBase64Text("LQBpAG4AcwBlAHIAdAA="), ProtectionGuard.DecodeBase64Text("KgBkAHIAYQB3AG0AYQBwAA=="), new Point3d(0, 0, 0), 1, 0 });
            Application.SetSystemVariable(ProtectionGuard.DecodeBase64Text("VABFAFgAVABTAFQAWQBMAEUA"), ProtectionGuard.DecodeBase64Text("ZgBzAA=="));
        }

        //改变图签比例
        [CommandMethod("ChangeDrawScale")]
        public void ChangeDrawScale()
        {
            // Reads the canuse member instead of calling CanUse(). When it is false the command
            // returns with the statics unchanged.
            if (!Tools.LicenseCheck.canuse) return;
            // The scale system variable must hold one of 100, 200, 500, 1000 or 2000. Any other
            // value prints a message and stops.
            double n = (short)Application.GetSystemVariable(ProtectionGuard.DecodeBase64Text("VQBTAEUAUgBJADUA"));
            if (n != 100 && n != 200 && n != 500 && n != 1000 && n != 2000)
            {
                Tools.GetXX.WriteMessage(ProtectionGuard.DecodeBase64Text("94tIUb6Lbn99WVNfTVIwV/5W2H42UsJTcGUB/w=="));
                return;
            }
            // The mode variable must be 1 or 2 and fails with the same message otherwise.
            double m = (short)Application.GetSystemVariable(ProtectionGuard.DecodeBase64Text("VQBTAEUAUgBJADQA"));
            if (m != 1 && m != 2)
            {
                Tools.GetXX.WriteMessage(ProtectionGuard.DecodeBase64Text("94tIUb6Lbn99WVNfTVIwV/5W2H42UsJTcGUB/w=="));
                return;
            }
            object[] strs =
                {
                    ProtectionGuard.DecodeBase64Text("U19NUtRri086Tg==") + n.ToString(ProtectionGuard.DecodeBase64Text("MAA=")) + ProtectionGuard.DecodeBase64Text("LACTj2VRsGWEdtRri086XDoA")
                };
            // The prompt shows the current scale. The new value must come from the same five
            // values; a cancel or any other value ends with nothing changed.
            double n1 = Tools.GetXX.GetDouble(strs);
            if (n1 == Tools.GetXX.Dcancer) return;
            if (n1 != 100 && n1 != 200 && n1 != 500 && n1 != 1000 && n1 != 2000) return;
            LayerMapper.ScaleFactor = n1;
            // n1 is a whole number here, so int.Parse of its text succeeds and the system variable
            // gets the new scale.
            Application.SetSystemVariable(ProtectionGuard.DecodeBase64Text("VQBTAEUAUgBJADUA"), int.Parse(n1.ToString()));
            object[] strs1 =
                {
                    ProtectionGuard.DecodeBase64Text("94sJkOli2FNiYwOD9FYa/zEAPQBoUeiQATAyAD0A6oHxXQmQ6WIDg/RWIAA8ADEAPgA="),
                    1
                };
            // Answer 1 takes every object and 2 prompts for a selection. The default shown is 1.
            double a = Tools.GetXX.GetDouble(strs1);
            if (a == Tools.GetXX.Dcancer) return;

            ObjectId[] lines = null;
            var selector = new Selection2.EntitySelector();
            if (a == 1) lines = selector.SelectAllObjectIds(null);
            if (a == 2) lines = Tools.GetXX.SelectByFilter(ProtectionGuard.DecodeBase64Text("CZDpYgOD9FY6AA=="), null);
            var marker = new PolylineMarker();
            // Mode 1 sets UnitFactor to 1. Mode 2 sets it to ScaleFactor / 1000, so a new scale of
            // 500 gives 0.5. ScaleEntities gets the old scale n and a decoded name for each mode.
            // Example: changing from 1000 to 500 passes 1000 while ScaleFactor is already 500.
            if (m == 1)
            {
                LayerMapper.UnitFactor = 1;
                marker.ScaleEntities(lines, ProtectionGuard.DecodeBase64Text("UwBDAFMA"), n);
            }
            if (m == 2)
            {
                LayerMapper.UnitFactor = LayerMapper.ScaleFactor / 1000;
                marker.ScaleEntities(lines, ProtectionGuard.DecodeBase64Text("QwBBAFMAUwA="), n);
            }
            // Runs last, after both statics have their new values.
            PolylineUtilities.SetModeMacro();
        }
        [CommandMethod("zd")]
        public void ZhanDian()
        {
            FormDrawPoint zd = new FormDrawPoint();
            Application.ShowModalDialog(zd);
        }
        //修改高程
        [CommandMethod("EditHeight")]
        public void EditHeight()
        {
            var br = Tools.GetXX.PickEntity(ProtectionGuard.DecodeBase64Text("CgAJkOli2JoLerlw"), typeof(BlockReference), null) as BlockReference;
            if (br == null) return;
            // The name is lower-cased before the comparison, and only the first attribute is
            // edited.
            if (br.Name.ToLower() != ProtectionGuard.DecodeBase64Text("ZwBjADIAMAAwAA==")) return;
            var attr = DrawingDatabase.GetEntity(br.AttributeCollection[0]) as AttributeReference;
            if (attr == null) return;
            // Highlighting marks the picked block while the prompt is open. Both exit paths below
            // remove it.
            br.Highlight();
            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                trans.GetObject(attr.ObjectId, OpenMode.ForWrite);
                // The prompt shows the attribute's current text and offers the block's current Z
                // as its default.
                object[] strs = { ProtectionGuard.DecodeBase64Text("CgBTX01S2JoLejpO") + attr.TextString + ProtectionGuard.DecodeBase64Text("LACTj2VR2JoLejxQOgA="), br.Position.Z };
                var d = Tools.GetXX.GetDouble(strs);
                // A cancel removes the highlight and commits with nothing changed.
                if (d == Tools.GetXX.Dcancer)
                {
                    br.Unhighlight();
                    trans.Commit();
                    trans.Dispose();
                    return;
                }
                // The attribute text and the block's Z get the same value d, so the label and the
                // elevation stay in step. The text is formatted with a decoded format string.
                attr.TextString = d.ToString(ProtectionGuard.DecodeBase64Text("MAAuADAAMAA="));
                trans.GetObject(br.ObjectId, OpenMode.ForWrite);
                br.Position = new Point3d(br.Position.X, br.Position.Y, d);
                br.Unhighlight();
                trans.Commit();
                trans.Dispose();
            }
        }
        //撤销高程注记
        [CommandMethod("EH",CommandFlags.UsePickSet)]
        public void EaseHeight()
        {
            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                // When SelectImpliedByType returns null, the single-pick path below runs instead.
                ObjectIdCollection brs = Tools.GetXX.SelectImpliedByType(false, typeof(BlockReference));
                if (brs != null)
                    foreach (ObjectId id in brs)
                    {
                        BlockReference br = DrawingDatabase.GetEntity(id) as BlockReference;
                        // The name is compared ignoring case, as block names are. Only the
                        // first attribute is erased, and the block itself remains.
                        if (string.Equals(br.Name, ProtectionGuard.DecodeBase64Text("RwBDADIAMAAwAA=="), StringComparison.OrdinalIgnoreCase)) br.AttributeCollection[0].GetObject(OpenMode.ForWrite).Erase();
                    }
                if (brs == null)
                {
                    var br = Tools.GetXX.PickEntity(ProtectionGuard.DecodeBase64Text("CgAJkOli2JoLerlwLgAuAA=="), typeof(BlockReference), null) as BlockReference;
                    // Returning here disposes the transaction without a commit, which aborts it;
                    // nothing has been changed at that point.
                    if (br == null) return;
                    if (string.Equals(br.Name, ProtectionGuard.DecodeBase64Text("RwBDADIAMAAwAA=="), StringComparison.OrdinalIgnoreCase)) br.AttributeCollection[0].GetObject(OpenMode.ForWrite).Erase();
                }
                // The commit makes the attribute erasures permanent.
                trans.Commit();
            }
        }
        [CommandMethod("setname")]

        public void setname()
        {

            var entity = Tools.GetXX.PickEntity(ProtectionGuard.DecodeBase64Text("CZDpYjBXaXI6AA=="), null, null);
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // The reply is taken as it comes; its StringResult is stored even when it is empty.
            var reply = ed.GetString(ProtectionGuard.DecodeBase64Text("k49lUV5cJ2A8UDoA"));


            // The reply is stored as text. The "t" command reads it back from the same key.
            var data = new ResultBuffer(new TypedValue((int)DxfCode.Text, reply.StringResult));

            // Failures, including a cancelled pick that leaves entity null, end quietly here.
            try
            {
                DrawingDatabase.SetExtensionRecord(entity.ObjectId, ProtectionGuard.DecodeBase64Text("RQBuAHQAaQB0AHkATgBhAG0AZQA="), data);

            }
            catch { }


        }

        [CommandMethod("shapetoblock")]

        public void ShapeToBlock()
        {
            
            LayerMapper mapper = new LayerMapper();
            // The whole job is done by ReplaceBlocks on a new LayerMapper.
            mapper.ReplaceBlocks();
        }

        [CommandMethod("makexyz")]
     
        public void MakeXYZS()
        {
            object[] prompts = { ProtectionGuard.DecodeBase64Text("CgAJkOli+l7LehBinGdoiLllD18a/zEAPQD+VmKXCZC5cBv/MgA9AAmQ6WJQAEwAaQBuAGUAv34b/zMAPQAJkOlicGVuY4dl9k4gADwAMQA+AA=="), 1 };
            // Mode 1 records picked points, 2 takes a polyline's vertices and 3 reads an existing
            // file. The default is 1.
            double kz = Tools.GetXX.GetDouble(prompts);
            if (kz == Tools.GetXX.Dcancer) return;

            int i = 0;
            double xs = 1;
            // When the system variable is 1, X and Y are multiplied by ScaleFactor / 1000. With a
            // scale of 500 a point at X 2000 is written as 1000 before formatting. Z is never
            // scaled.
            if((short)Application.GetSystemVariable(ProtectionGuard.DecodeBase64Text("VQBTAEUAUgBJADQA")) == 1) xs=LayerMapper.ScaleFactor / 1000;
            // Modes 1 and 2 write to this fixed path and build the table from it. Mode 3 replaces
            // it with the chosen file.
            string fn = ProtectionGuard.DecodeBase64Text("YwA6AFwAaABhAG8ALgB0AHgAdAA=");
            if (kz == 1)
            {
                StreamWriter writer = new StreamWriter(ProtectionGuard.DecodeBase64Text("YwA6AFwAaABhAG8ALgB0AHgAdAA="));
                // After the name, each line puts Y before X, then Z, all separated by the decoded
                // separator.
                writer.WriteLine(ProtectionGuard.DecodeBase64Text("uXANVCwAWAAsAFkALABIAA=="));
                Point3d p = Tools.GetXX.PickPoint(ProtectionGuard.DecodeBase64Text("CgC5cAmQOgA="));
                string name = "";
                // Points are recorded until a pick is cancelled. The name is written as entered
                // with no cancel check.
                while (p!=Tools.GetXX.Pcancer)
                {

                    name = Tools.GetXX.GetString(ProtectionGuard.DecodeBase64Text("k49lUblwDVQ6AA=="));
                    writer.WriteLine(name + ProtectionGuard.DecodeBase64Text("LAA=") + (p.Y * xs).ToString(ProtectionGuard.DecodeBase64Text("MAAuADAAMAAwAA==")) + ProtectionGuard.DecodeBase64Text("LAA=") + (p.X * xs).ToString(ProtectionGuard.DecodeBase64Text("MAAuADAAMAAwAA==")) + ProtectionGuard.DecodeBase64Text("LAA=") + p.Z.ToString(ProtectionGuard.DecodeBase64Text("MAAuADAAMAAwAA==")));
                    i = i + 1;
                    p = Tools.GetXX.PickPoint(ProtectionGuard.DecodeBase64Text("CgC5cAmQOgA="));
                }
                // i counts one line per pick plus the header. Example: three picks leave i at 3
                // after the loop and 4 here.
                i = i + 1;
                writer.Close();
            }
            if (kz == 2)
            {
                Polyline polyline = null;
                Entity entity = Tools.GetXX.PickEntity(ProtectionGuard.DecodeBase64Text("CgAJkOliUABsAGkAbgBlADoA"), typeof(Polyline), typeof(Polyline2d));
                if (entity == null) return;
                if (entity is Polyline2d) polyline = PolylineUtilities.ConvertToPolyline(entity.ObjectId);
                if (entity is Polyline) polyline = entity as Polyline;
                StreamWriter writer = new StreamWriter(ProtectionGuard.DecodeBase64Text("YwA6AFwAaABhAG8ALgB0AHgAdAA="));
                writer.WriteLine(ProtectionGuard.DecodeBase64Text("j173UywAWAAsAFkALABIAA=="));
                // i is raised before each line is written, so vertices are numbered from 1.
                // Example: three vertices are written as 1, 2 and 3.
                for (int a = 0; a < polyline.NumberOfVertices; a++)
                {
                    Point3d p = polyline.GetPoint3dAt(a);
                    i = i + 1;
                    writer.WriteLine(i + ProtectionGuard.DecodeBase64Text("LAA=") + (p.Y * xs).ToString(ProtectionGuard.DecodeBase64Text("MAAuADAAMAAwAA==")) + ProtectionGuard.DecodeBase64Text("LAA=") + (p.X * xs).ToString(ProtectionGuard.DecodeBase64Text("MAAuADAAMAAwAA==")) + ProtectionGuard.DecodeBase64Text("LAA=") + p.Z.ToString(ProtectionGuard.DecodeBase64Text("MAAuADAAMAAwAA==")));
                }
                // As in mode 1, one more for the header line, so i matches the lines in the file.
                i = i + 1;
                writer.Close();
            }
            // Modes 1 and 2 keep the comma. Mode 3 uses the first character of the entered text,
            // or the comma when the answer is empty or null.
            char splits = ',';
            if (kz == 3)
            {
                FileDialogHelper dialog = new FileDialogHelper();
                fn = dialog.PromptForFilePath(ProtectionGuard.DecodeBase64Text("TwBwAGUAbgA="), ProtectionGuard.DecodeBase64Text("dAB4AHQAOwBkAGEAdAA7ACoA"));
                if (fn == "") return;
                char[] ccc = (Tools.GetXX.GetString(ProtectionGuard.DecodeBase64Text("k49lUQZSlJYmew==")) ?? "").ToCharArray();
                if (ccc.Length > 0) splits = ccc[0];
                try
                {
                    // Every line of the file, including a header, is counted. A file that cannot
                    // be read ends the command without a message.
                    StreamReader sr = new StreamReader(fn);
                    while (sr.ReadLine() != null) i = i + 1;
                    sr.Close();
                }
                catch { return; }

            }
            
            if (kz==1||kz==2)
            {
                // Modes 1 and 2 offer to copy the written file elsewhere; the default is 2.
                // File.Copy with true overwrites an existing target.
                object[] savePrompts = { ProtectionGuard.DecodeBase64Text("L2YmVACXgYndT1hbh2X2TjBSB2OaWzBXuWUf/zEAPQAvZhv/MgA9ACZUIAA8ADIAPgA="), 2 };
                double a = Tools.GetXX.GetDouble(savePrompts);
                if (a == 1)
                {
                    FileDialogHelper dialog = new FileDialogHelper();
                    string fnn = dialog.PromptForFilePath(ProtectionGuard.DecodeBase64Text("UwBhAHYAZQA="), ProtectionGuard.DecodeBase64Text("dAB4AHQAOwBkAGEAdAA7ACoA"));
                    if (fnn != "")
                        System.IO.File.Copy(ProtectionGuard.DecodeBase64Text("YwA6AFwAaABhAG8ALgB0AHgAdAA="), fnn, true);
                }
            }            
            var position = Tools.GetXX.PickPoint(ProtectionGuard.DecodeBase64Text("aIg8aIGJPmWEdk1Pbn86AA=="));
            if (position == Tools.GetXX.Pcancer) return;
            FileDialogHelper helper = new FileDialogHelper();
          
            // The table is built from fn with the line count i, the chosen position, the delimiter
            // and 4. Any mode other than 1 to 3 reaches here with i at 0 and the fixed path.
            helper.CreateTableFromCsv(i, position, fn, splits,4d);


        }
        [CommandMethod("bzzb")]

        public void DrawDimensionText()
        {
            object[] prompts = { ProtectionGuard.DecodeBase64Text("CgAJkOliGv8xAD0AB2jobFBXB2gBMDIAPQBBU1BbPGhRfwdo6GwgADwAMQA+AA=="), 1 };
            // Mode 1 draws a leader with coordinate text and mode 2 labels grid crossings. The
            // default is 1.
            var ke = Tools.GetXX.GetDouble(prompts);
            if (ke == Tools.GetXX.Dcancer) return;
            // The unit mode is read once. Both branches use it to decide whether the shown values
            // are scaled by ScaleFactor / 1000.
            var unitMode = (short)Application.GetSystemVariable(ProtectionGuard.DecodeBase64Text("VQBTAEUAUgBJADQA"));
            if (ke == 2)
            {
                var a = Tools.GetXX.PickPoint(ProtectionGuard.DecodeBase64Text("CgAJkOliQVNQW7lwOgA="));
                // Labels are placed one pair per pick until a pick is cancelled.
                while (a != Tools.GetXX.Pcancer)
                {
                    var t1 = new DBText();
                    var t2 = new DBText();
                    t1.Layer = t2.Layer = ProtectionGuard.DecodeBase64Text("dABrAA==");
                    t1.Height = t2.Height = 2.5* LayerMapper.UnitFactor;
                    t1.WidthFactor = t2.WidthFactor = 0.8;
                    // Each coordinate is rounded to a multiple of 10. Adding 0.25 before the int
                    // cast rounds up only when the digit part is 7.5 or more. Example: Y 4561
                    // gives 456.35, then 456, then 4560, and X 1238 gives 124.05, then 124, then
                    // 1240. The cast truncates toward zero, so negative coordinates round the
                    // other way.
                    t1.TextString = ((int)(a.Y / 10 + 0.25) * 10).ToString(ProtectionGuard.DecodeBase64Text("MAA="));
                    t2.TextString = ((int)(a.X / 10 + 0.25) * 10).ToString(ProtectionGuard.DecodeBase64Text("MAA="));
                    // The positions come from the rounded values parsed back from the text, before
                    // any scaling. t1, with the Y value, goes at (Xr + 6u, Yr - 1.5u) and t2 at
                    // (Xr - 5u, Yr + 6u), with u the UnitFactor. Example: u 1 and rounded (1240,
                    // 4560) give t1 at (1246, 4558.5) and t2 at (1235, 4566).
                    t1.Position = new Point3d(double.Parse(t2.TextString) + 6 * LayerMapper.UnitFactor, double.Parse(t1.TextString) - 3 * LayerMapper.UnitFactor / 2, 0);
                    t2.Position = new Point3d(double.Parse(t2.TextString) - 5 * LayerMapper.UnitFactor, double.Parse(t1.TextString) + 6 * LayerMapper.UnitFactor, 0);
                    if(unitMode==1)
                    {
                        // Only the shown numbers are scaled here. The positions were fixed above
                        // in drawing units, so this order must stay.
                        t1.TextString=(double.Parse(t1.TextString)*LayerMapper.ScaleFactor/1000).ToString(ProtectionGuard.DecodeBase64Text("MAA="));
                        t2.TextString=(double.Parse(t2.TextString)*LayerMapper.ScaleFactor/1000).ToString(ProtectionGuard.DecodeBase64Text("MAA="));


                    }
                    // Prefixes are added last so the parses above see plain numbers.
                    t1.TextString = ProtectionGuard.DecodeBase64Text("WAA9AA==") + t1.TextString;
                    t2.TextString = ProtectionGuard.DecodeBase64Text("WQA9AA==") + t2.TextString;
                    DrawingDatabase.AddEntityToCurrentSpace(t1);
                    DrawingDatabase.AddEntityToCurrentSpace(t2);
                    a = Tools.GetXX.PickPoint(ProtectionGuard.DecodeBase64Text("CgAJkOliQVNQW7lwOgA="));
                }

            }
            if (ke == 1)
            {
                var point = Tools.GetXX.PickPoint(ProtectionGuard.DecodeBase64Text("CgAJkOliuXA="));
                if (point == Tools.GetXX.Pcancer) return;
                // The end point is picked with a rubber band from the first point. Either pick
                // being cancelled draws nothing.
                var elbow = Tools.GetXX.PickPointFromBase(ProtectionGuard.DecodeBase64Text("CgA+ZW5/uXA6AA=="), point);
                if (elbow == Tools.GetXX.Pcancer) return;
                var t1 = new DBText();
                var t2 = new DBText();
                t1.Layer = t2.Layer = ProtectionGuard.DecodeBase64Text("egBqAA==");
                t1.Height = t2.Height = 2.5 * LayerMapper.UnitFactor;
                t1.WidthFactor = t2.WidthFactor = 0.8;
                if(unitMode==1)
                {
                 // In unit mode 1 the texts show the coordinates scaled by ScaleFactor / 1000.
                 // Otherwise they show the raw values, each with a decoded format string.
                 t1.TextString = ProtectionGuard.DecodeBase64Text("WAA9AA==") + (point.Y* LayerMapper.ScaleFactor / 1000).ToString(ProtectionGuard.DecodeBase64Text("MAAuADAAMAAwADsA"));
                 t2.TextString = ProtectionGuard.DecodeBase64Text("WQA9AA==") + (point.X* LayerMapper.ScaleFactor / 1000).ToString(ProtectionGuard.DecodeBase64Text("MAAuADAAMAAwADsA"));
                }
                else
                {
                 t1.TextString = ProtectionGuard.DecodeBase64Text("WAA9AA==") + point.Y.ToString(ProtectionGuard.DecodeBase64Text("MAAuADAAMAAwAA=="));
                 t2.TextString = ProtectionGuard.DecodeBase64Text("WQA9AA==") + point.X.ToString(ProtectionGuard.DecodeBase64Text("MAAuADAAMAAwAA=="));
                }
                
                // Estimates the text width as characters × height 2.5u × width factor 0.8, from
                // t1's text only. Example: 12 characters with UnitFactor 1 give a tail of 24.
                var tailLength=t1.TextString.Length*2.5*LayerMapper.UnitFactor*0.8;
 
                var line1=new Line();
                var line2 = new Line();
                // The two leader lines go on a layer of their own, apart from the layer of the two
                // texts.
                line1.Layer = line2.Layer = ProtectionGuard.DecodeBase64Text("WgBKAA==");
                line1.StartPoint = point;
                line1.EndPoint = elbow;
                DrawingDatabase.AddEntityToCurrentSpace(line1);
                line2.StartPoint = elbow;
                // If the end point is right of or level with the start point, the tail and text go
                // to the right. Otherwise they go left, and the text starts at elbow.X - tailLength so
                // that it ends at the elbow. The +1 and -1 offsets are plain drawing units and are not
                // scaled by UnitFactor.
                if(elbow.X>=point.X)
                {
                    line2.EndPoint = new Point3d(elbow.X+tailLength, elbow.Y,0);
                    t1.Position = new Point3d(elbow.X , elbow.Y +1, 0);
                    t2.Position = new Point3d(elbow.X, elbow.Y - 3* LayerMapper.UnitFactor-1, 0);
                                    
                    DrawingDatabase.AddEntityToCurrentSpace(line2);
                    DrawingDatabase.AddEntityToCurrentSpace(t1);
                    DrawingDatabase.AddEntityToCurrentSpace(t2);
                } 
                else if (elbow.X < point.X)
                {
                    line2.EndPoint = new Point3d(elbow.X-tailLength, elbow.Y, 0);
                    t1.Position = new Point3d(elbow.X - tailLength , elbow.Y +1, 0);
                    t2.Position = new Point3d(elbow.X - tailLength, elbow.Y - 3*LayerMapper.UnitFactor -1, 0);

                    DrawingDatabase.AddEntityToCurrentSpace(line2);
                    DrawingDatabase.AddEntityToCurrentSpace(t1);
                    DrawingDatabase.AddEntityToCurrentSpace(t2);
                }
                
            }




        }

        [CommandMethod("liangsuan")]

        public void LiangSuan()
        {
            // Mode 1 measures a distance and mode 2 an area. The default is 1.
            object[] prompts = { ProtectionGuard.DecodeBase64Text("CZDpYs+Rl3t7fItXGv8xAD0A3Y27eRv/MgA9AGKX73kgADwAMQA+AA=="), 1 };
            var ke = Tools.GetXX.GetDouble(prompts);
            if (ke == Tools.GetXX.Dcancer) return;
            if (ke == 1)
            {
                var start = Tools.GetXX.PickPoint(ProtectionGuard.DecodeBase64Text("CgAsewBOuXAa/w=="));
                if (start == Tools.GetXX.Pcancer) return;
                var end = Tools.GetXX.PickPointFromBase(ProtectionGuard.DecodeBase64Text("CgAse4xOuXA6AA=="), start);
                if (end == Tools.GetXX.Pcancer) return;
                var utilities = new PolylineUtilities();

                var distance = utilities.Distance(start, end);
                // With the system variable at 1 the distance is scaled by ScaleFactor / 1000.
                // Example: scale 500 turns 200 into 100.
                if ((short)Application.GetSystemVariable(ProtectionGuard.DecodeBase64Text("VQBTAEUAUgBJADQA")) == 1) distance = distance* LayerMapper.ScaleFactor / 1000;
                Tools.GetXX.WriteMessage(ProtectionGuard.DecodeBase64Text("2Y8kTrlw9JWEdp5bMFfdjbt5Ok4gAA==") + distance.ToString(ProtectionGuard.DecodeBase64Text("MAAuADAAMAAwAA==")));
            }
            if (ke == 2)
            {
                var drawer = new PolylineDrawer();
                // The area comes from a polyline drawn on the spot with decoded layer and linetype
                // names. A cancelled drawing ends the command.
                var polyline = drawer.DrawPolyline(ProtectionGuard.DecodeBase64Text("MAA="), ProtectionGuard.DecodeBase64Text("MAA="));
                if (polyline == null) return;
                var area = polyline.Area;
                // Area scales by the square of the factor. Example: scale 500 gives 0.5 × 0.5, so
                // an area of 400 is reported as 100.
                if ((short)Application.GetSystemVariable(ProtectionGuard.DecodeBase64Text("VQBTAEUAUgBJADQA")) == 1)area = area*(LayerMapper.ScaleFactor/1000)*(LayerMapper.ScaleFactor/1000);
                Tools.GetXX.WriteMessage(ProtectionGuard.DecodeBase64Text("nltFlmKX73k6TiAA") + area.ToString(ProtectionGuard.DecodeBase64Text("MAAuADAAMAAwAA==")) + ProtectionGuard.DecodeBase64Text("IABzXrllc3w="));
            }
        }

        [CommandMethod("baimigongli")]
        public void BaiMiGongLi()
        {
            // Mode 1 spaces marks by 100 and mode 2 by 1000, before the unit factor. The default
            // is 2.
            object[] prompts = { ProtectionGuard.DecodeBase64Text("CZDpYhr/MQA9AAdofnZzfBv/MgA9AAdobFHMkSAAPAAyAD4A"), 2 };
            var xz = Tools.GetXX.GetDouble(prompts);
            if (xz == Tools.GetXX.Dcancer) return;
            var route = new Polyline2d();
            var entity = Tools.GetXX.PickEntity(ProtectionGuard.DecodeBase64Text("CZDpYi1Ov34I/1AAbABpAG4AZQAJ/zoA"), typeof(Polyline), typeof(Polyline2d));
            if (entity == null) return;
            var utilities = new PolylineUtilities();
            // A Polyline is converted to a Polyline2d, so GetPointAtDist and Length work on one
            // route type below.
            if (entity is Polyline) route = utilities.ConvertToPolyline2d(entity as Polyline);
            if (entity is Polyline2d) route = entity as Polyline2d;
            double ds = 0;
            double x = 0;
            double xin = 1;
            double tickCount = 0;
            // xin is 1000 / ScaleFactor in unit mode 1. Example: scale 500 gives xin 2, so mode 1
            // marks every 200 units and mode 2 every 2000.
            if ((short)Application.GetSystemVariable(ProtectionGuard.DecodeBase64Text("VQBTAEUAUgBJADQA")) == 1) xin = 1000 / LayerMapper.ScaleFactor;
            // The tick end is the closest point on a copy offset by 15 unscaled units, so on
            // straight parts the tick lies square to the route.
            var offsetCurve = route.GetOffsetCurves(15)[0] as Polyline2d;
            if (xz == 1) x = 100 * xin;
            if (xz == 2) x = 1000 * xin;
            ds = x;
            
            
            // A mode other than 1 or 2 leaves the spacing at 0. Returning here keeps the loop
            // below from never advancing.
            if (ds == 0) return;
            utilities.ApplyWidthAndLayer(null, 0, ProtectionGuard.DecodeBase64Text("egBqAA=="));
             // Stations start at one spacing, not at 0, and the last one lies at or before the
             // route's end.
             while (ds <= route.Length)
             {
                 var station = route.GetPointAtDist(ds);
                 var tickEnd = offsetCurve.GetClosestPointTo(station, true);
                 // The rotation is π/2 minus the bearing from station to tick end, as GetBearing
                 // returns it; the block and the tick text both use it.
                 var rotation = Math.PI / 2 - PolylineUtilities.GetBearing(station, tickEnd);
               
                 // In mode 2 a station whose distance is an exact multiple of 1000 gets a block
                 // whose attribute is ds / (1000 × xin). Example: xin 1 and ds 3000 give 3. Other
                 // stations get a tick.
                 if (ds % 1000 == 0 && xz == 2)
                 {
                     PlotSettings.CommandRunner.RunCommand(false, new object[] { ProtectionGuard.DecodeBase64Text("LQBpAG4AcwBlAHIAdAA="), ProtectionGuard.DecodeBase64Text("bFHMkWlo"), station, LayerMapper.UnitFactor, LayerMapper.UnitFactor, rotation + ProtectionGuard.DecodeBase64Text("cgA="), (ds / (1000 * xin)).ToString(ProtectionGuard.DecodeBase64Text("MAA=")) });
                 }
                 else
                 {
                     // Ticks are numbered 1 to 9 and the tenth resets to 0, so the labels run 1 to
                     // 9, 0, 1 and on. Each label sits at its tick end, 3 × UnitFactor high.
                     tickCount++;
                     Line line1 = new Line();
                     line1.StartPoint = station;
                     line1.EndPoint = tickEnd;
                     DrawingDatabase.AddEntityToCurrentSpace(line1);
                     if (tickCount == 10) tickCount = 0;
                     DBText td = new DBText();
                     td.TextString = tickCount.ToString(ProtectionGuard.DecodeBase64Text("MAA="));
                     td.Height = 3 * LayerMapper.UnitFactor;
                     td.Rotation = rotation;
                     td.Position = tickEnd;
                     DrawingDatabase.AddEntityToCurrentSpace(td);                    
                 }
                 
                 
                 ds = ds + x;
             }
            
        }



        [CommandMethod("dmhz")]
        public void ShowDmtDialog()
        {
            FormDMT zd = new FormDMT();
            Application.ShowModalDialog(zd);
        }

       [CommandMethod("plselectdo")]
       public void plselectmove()
        {
             Polyline boundary = new Polyline();
            var entity = Tools.GetXX.PickEntity(ProtectionGuard.DecodeBase64Text("CZDpYrmPTHUDg/RWv36/fgj/UABsAGkAbgBlAAn/OgA="), typeof(Polyline), typeof(Polyline2d));
            if (entity == null) return;
            // The cancel check for the base point comes only after the target pick. That pick uses
            // the base point as its rubber-band origin.
            var basePoint = Tools.GetXX.PickPoint(ProtectionGuard.DecodeBase64Text("CgAJkOli+le5cDoA"));

            var targetPoint = Tools.GetXX.PickPointFromBase(ProtectionGuard.DecodeBase64Text("CgAJkOligYk+ZW5/hHa5cBr/"), basePoint);
            if (basePoint == Tools.GetXX.Pcancer || targetPoint == Tools.GetXX.Pcancer) return;
            // A Polyline2d is converted so that its vertices can be read with GetPoint3dAt.
            if (entity is Polyline2d) boundary = PolylineUtilities.ConvertToPolyline(entity.ObjectId);
            if (entity is Polyline) boundary = entity as Polyline;
            Point3dCollection p3c = new Point3dCollection();
            for (int i = 0; i < boundary.NumberOfVertices; i++) p3c.Add(boundary.GetPoint3dAt(i));

            object[] prompts = { ProtectionGuard.DecodeBase64Text("CgD3iwmQ6WKTj2VRMQAWYgWAMgAa/zEAPQBIUQlj+le5cA1ZNlKNUft5qFIM/zIAPQD0dqVj+3moUigA6lMJkOlihVHokIR2QGIJZykAIAA8ADEAPgA="), 1 };
            var mode = Tools.GetXX.GetDouble(prompts);
            if (mode == Tools.GetXX.Dcancer) return;
            var bounds = PolylineUtilities.GetBoundingBox(p3c);
            // Polygon selection only finds objects shown on screen, so the view is zoomed to the
            // boundary's extents first.
            PlotSettings.CommandRunner.ZoomWindow(bounds.Min, bounds.Max);
            Selection2.EntitySelector selector = new Selection2.EntitySelector();
            ObjectId[] ids = null;
            // Mode 1 takes objects crossing the boundary and copies them. Mode 2 takes objects
            // fully inside and moves them. The default is 1.
            if (mode == 1) ids = selector.SelectCrossingPolygonObjectIds(p3c, null);
            if (mode == 2) ids = selector.SelectWindowPolygonObjectIds(p3c, null);
            // No selection, or a mode other than 1 or 2, restores the view and ends.
            if (ids == null)
            {
                PlotSettings.CommandRunner.ZoomPrevious();
                return;
            }
            if (mode == 1)
            {
                foreach (ObjectId id in ids)
                {
                    // Each object is copied by the displacement from the base point to the target
                    // point, and the original stays.
                    DrawingDatabase.CopyEntityDisplaced(id, basePoint, targetPoint);
                }

            }
            if (mode == 2)
            {
                DrawingDatabase.MoveEntities(ids, basePoint, targetPoint);
            }
            // Restores the view that was zoomed away from above, after a copy or a move.
            PlotSettings.CommandRunner.ZoomPrevious();
            
        }
       //线转复合线多段线
       [CommandMethod("linetopl")]
       public void LineToPl()
       {      
            object[] prompts = { ProtectionGuard.DecodeBase64Text("CgDqgfFdCZDpYh//2I8vZmhR6JAf/yAAMQA9AOqB8V0JkOliOwAgADIAPQBoUeiQIAA8ADEAPgA="), 1 };
            // Mode 1 asks for a selection and mode 2 takes every match in the drawing. The default
            // is 1.
            double mode = Tools.GetXX.GetDouble(prompts);
            if (mode == Tools.GetXX.Dcancer) return;
            ObjectId[] ids = null;
            // The filter keeps only entities whose DXF start name equals the decoded string.
            TypedValue[] filterList = { new TypedValue((int)DxfCode.Start, ProtectionGuard.DecodeBase64Text("bABpAG4AZQA=")) };
            SelectionFilter filter = new SelectionFilter(filterList);
            var selector = new Selection2.EntitySelector();
            if (mode == 2) ids = selector.SelectAllObjectIds(filter);
            if (mode == 1) ids = Tools.GetXX.SelectByFilter(ProtectionGuard.DecodeBase64Text("CZDpYvR2v346AA=="), filter);

            var editor = new PolylineEditing.PolylineEditor();
            editor.ConvertLinesToPolylines(ids);


       }

       [CommandMethod("pladdpoint")]
       public void PlAddPoint()
       {
           Polyline polyline=null;
           var entity = Tools.GetXX.PickEntity(ProtectionGuard.DecodeBase64Text("CZDpYlAAbABpAG4AZQA6AA=="), typeof(Polyline), typeof(Polyline2d));
           if (entity == null) return;
           // A Polyline2d is converted first, so InsertVertexAtPoint always gets a Polyline.
           if (entity is Polyline2d) polyline = PolylineUtilities.ConvertToPolyline(entity.ObjectId);
           if (entity is Polyline) polyline = entity as Polyline;
           PolylineEditing.PolylineEditor editor = new PolylineEditing.PolylineEditor();
           editor.InsertVertexAtPoint(polyline);

       }

       //先选主后选拼
       [CommandMethod("joinpl")]
       public void JoinPl()
       {
           Polyline pl1 = null;
           Polyline pl2 = null;
           var entity = Tools.GetXX.PickEntity(ProtectionGuard.DecodeBase64Text("CZDpYpBuUABsAGkAbgBlADoA"), typeof(Polyline), typeof(Polyline2d));
           if (entity == null) return;
           if (entity is Polyline2d) pl1 = PolylineUtilities.ConvertToPolyline(entity.ObjectId);
           if (entity is Polyline) pl1 = entity as Polyline;
           // The first pick is the main polyline and the second is joined to it. Either cancel
           // ends the command.
           entity = Tools.GetXX.PickEntity(ProtectionGuard.DecodeBase64Text("CZDpYu52B2hQAGwAaQBuAGUAOgA="), typeof(Polyline), typeof(Polyline2d));            
           if (entity == null) return;
           if (entity is Polyline2d) pl2 = PolylineUtilities.ConvertToPolyline(entity.ObjectId);
           if (entity is Polyline) pl2 = entity as Polyline;
           object[] prompts = { ProtectionGuard.DecodeBase64Text("k49lUe+L7l0Dg/RWOgA8ADIAbQBtAD4A"), 2 };
           double ow = Tools.GetXX.GetDouble(prompts);
           if (ow == Tools.GetXX.Dcancer) return;
           // The gap asked for has a default of 2, and its sign is dropped, so -3 is used as 3.
           ow = Math.Abs(ow);           
           PolylineEditing.PolylineEditor editor = new PolylineEditing.PolylineEditor();
           editor.JoinPolylines(pl1, pl2, ow);
           

       }
       //保存动态窗口
       [CommandMethod("savewindow")]
       public void SaveWindow()
       {
           Polyline boundary = new Polyline();
           Entity entity = Tools.GetXX.PickEntity(ProtectionGuard.DecodeBase64Text("CgAJkOliuY9MdQOD9Fa/fgj/UABsAGkAbgBlAAn/OgA="), typeof(Polyline), typeof(Polyline2d));
           if (entity == null) return;
           FileDialogHelper dialog = new FileDialogHelper();
           // The file is chosen before the boundary is converted, so cancelling the dialog leaves
           // a Polyline2d untouched.
           string fileName=dialog.PromptForFilePath(ProtectionGuard.DecodeBase64Text("UwBhAHYAZQA="), ProtectionGuard.DecodeBase64Text("ZAB3AGcA"));
           if (fileName == "") return; 
           if (entity is Polyline2d) boundary = PolylineUtilities.ConvertToPolyline(entity.ObjectId);
           if (entity is Polyline) boundary = entity as Polyline;
           Point3dCollection p3c = new Point3dCollection();
           for (int i = 0; i < boundary.NumberOfVertices; i++) p3c.Add(boundary.GetPoint3dAt(i));         
           // The boundary's vertices go to ExportEntitiesToDrawing with the chosen file name and
           // null.
           dialog.ExportEntitiesToDrawing(p3c, fileName,null);
           


       }

       [CommandMethod("zp")]
       public void DrawZpLine()
       {

           ObjectId[] ids = Tools.GetXX.SelectByFilter(ProtectionGuard.DecodeBase64Text("CgAJkOli/lZiXzoA"), null);
           if (ids == null) return;
           var basePoint = Tools.GetXX.PickPoint(ProtectionGuard.DecodeBase64Text("CgAJkOlid425cA=="));
           var targetPoint = Tools.GetXX.PickPointFromBase(ProtectionGuard.DecodeBase64Text("CgAJkOliyH65cA=="), basePoint);
           // Either cancelled pick ends the command before anything is rotated.
           if (basePoint == Tools.GetXX.Pcancer || targetPoint == Tools.GetXX.Pcancer) return;
           var angle=PolylineUtilities.GetBearing(basePoint, targetPoint);
           // The selection rotates about the base point by the bearing from base to target, as
           // GetBearing returns it.
           DrawingDatabase.RotateEntities(ids, basePoint, angle);
       }
    }
}
