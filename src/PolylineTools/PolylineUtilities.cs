/*
 * Provides AutoCAD helpers for polyline editing and drawing settings: converting between 2D and
 * lightweight polylines, tagging an entity with a name record and prompting for linetype changes,
 * plane geometry (bearing, turning angles, point-in-polygon) and packed degree-minute-second
 * conversion. Drawing settings take one path: PromptAndStoreSettings asks the user and writes
 * system variables, and LoadDrawingSettings reads them back. Both fill
 * LayerMapping.LayerMapper.ScaleFactor, UnitFactor and BaseOffset, and ApplyWidthAndLayer later
 * uses UnitFactor. UnitFactor is derived from ScaleFactor, so the scale must be set before the
 * unit. Each database change runs in its own transaction on the working database.
 */
using System;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using ACAD = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.Runtime;
using System.Windows.Forms;

using CornerTypes;
using Protection;

namespace PolylineTools
{
    /// <summary>
    /// Mixes static helpers with instance methods; the instance methods keep no fields, so any
    /// instance serves.
    /// </summary>
    class PolylineUtilities
    {
        public PolylineUtilities() { }

        #region v3.2 Modify

        /// <summary>将二维多段线转换为轻量多段线，并删除原对象</summary>
        /// <param name="e">二维多段线Id</param>
        /// <returns>新的轻量多段线</returns>
        internal static Polyline ConvertToPolyline(ObjectId e)
        {
            // Created before the null check, so an id that is not a Polyline2d returns null
            // without anything being added to the drawing.
            Polyline pl = new Polyline();
            Polyline2d pl2 = OpenObject(e) as Polyline2d;

            if (pl2 == null) return null;

            switch (pl2.PolyType)
            {
                case Poly2dType.FitCurvePoly:
                    // The false argument asks ConvertFrom not to hand the old object id over, so
                    // the new polyline gets its own id when it is added below.
                    pl.ConvertFrom(pl2, false);
                    break;
                case Poly2dType.SimplePoly:
                case Poly2dType.CubicSplinePoly:
                case Poly2dType.QuadSplinePoly:
                    // i counts only the vertices kept, so AddVertexAt always appends at the next
                    // free index even when control vertices are skipped.
                    int i = 0;
                    foreach (ObjectId o in pl2)
                    {
                        Vertex2d vp2 = OpenObject(o) as Vertex2d;
                        if (vp2.VertexType != Vertex2dType.SplineControlVertex)//如果是计算点
                        {
                            // Bulge is passed as 0.0, so each kept vertex joins the next by a
                            // straight segment; per-vertex start and end widths carry over.
                            pl.AddVertexAt(i++, new Point2d(vp2.Position.X, vp2.Position.Y), 0.0, vp2.StartWidth, vp2.EndWidth);
                        }
                    }
                    // Closed flag, layer, elevation, linetype and colour are copied only in the
                    // vertex-by-vertex branch.
                    pl.Closed = pl2.Closed;
                    pl.LayerId = pl2.LayerId;
                    pl.Elevation = pl2.Elevation;
                    pl.LinetypeId = pl2.LinetypeId;
                    pl.ColorIndex = pl2.ColorIndex;
                    break;
            }
            // The new polyline is added before the source is erased, so the source stays readable
            // until the copy exists.
            CadTools.DrawingDatabase.AddEntityToCurrentSpace(pl);//加入到数据库

            //删除原多段线
            CadTools.DrawingDatabase.EraseEntity(e);
            return pl;
        }

        // 以只读方式打开对象
        internal static object OpenObject(ObjectId e)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            // A placeholder of type object rather than null, so a caller's "as" cast on a null id
            // yields null instead of a match.
            object obj = new object();
            if (!e.IsNull)
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    obj = tr.GetObject(e, OpenMode.ForRead);
                    tr.Commit();
                }
            }
            return obj;
        }

        //
        // 计算两点的相对于X轴的角度
        //
        internal static double GetBearing(Point3d BasePoint, Point3d RelativePoint)
        {
            // Returns the clockwise angle from the X axis, because the slope is negated before
            // Atan. Example: base (0,0), point (1,1) gives Atan(-1) = -π/4; point (-1,1) gives
            // Atan(1) + π = 5π/4. The result lies in -π/2 to 3π/2.
            double angle = 0.0;

            if (RelativePoint.X != BasePoint.X)
            {
                angle = -((RelativePoint.Y - BasePoint.Y) / (RelativePoint.X - BasePoint.X));
                angle = Math.Atan(angle);
            }

            // A vertical pair avoids the division: straight up gives -π/2, straight down π/2. Two
            // equal points also land here and give -π/2.
            if (RelativePoint.X == BasePoint.X) angle = -Math.PI / 2.0;
            if ((RelativePoint.X == BasePoint.X) && (RelativePoint.Y < BasePoint.Y)) angle = -angle;

            if ((RelativePoint.X - BasePoint.X) < 0) return angle + Math.PI;
            else return angle;
        }

        //求文本或图元边界
        internal static CornerPair GetBoundingBox(Point3dCollection pt)
        {
           // Needs at least one point, since pt[0] seeds all four limits. The else-if is enough
           // because a value above the current maximum cannot also be below the current minimum.
           double maxx, minx,maxy,miny;
           maxx=minx=pt[0].X;
           maxy=miny=pt[0].Y;
           foreach (Point3d point in pt)
           {
               if (point.X > maxx)
                   maxx = point.X;
               else if (point.X < minx)
                   minx = point.X;

               if (point.Y > maxy)
                   maxy = point.Y;
               else if (point.Y < miny)
                   miny = point.Y;
           }
           CornerPair rect = new CornerPair();
           // Z is dropped: both corners are placed at Z 0 whatever the input points' heights.
           rect.Min = new Point3d(minx, miny, 0);
           rect.Max = new Point3d(maxx, maxy, 0);
           return rect;
        }

        //弧度转度分秒（度.分分秒秒）
        internal static double ToPackedDegrees(double dStr)
        {
            double D, M, S;
            double degree = 0.0;

            // Example: π/6 radians is 30.5 degrees, so D = 30, M = 30, S = 0, packed as 30.30.
            // Truncate works toward zero, so negative angles give negative minutes and seconds and
            // pack symmetrically.
            dStr = dStr * 180 / Math.PI;
            D = Math.Truncate(dStr);
            M = Math.Truncate((dStr - D) * 60);
            S = ((dStr - D) * 60 - M) * 60;
            // S can be fractional, so seconds spill past the fourth decimal, e.g. 12.5 seconds
            // adds 0.00125.
            degree = D + M / 100.0 + S / 10000.0;
            return degree;
        }

        //度分秒（度.分分秒秒）转弧度
        internal static double FromPackedDegrees(double dStr)
        {
            double D, M, S;
            double degree = 0.0;
            // Reverses ToPackedDegrees: 30.30 splits into D = 30, M = 30, S ≈ 0, which is 30.5
            // degrees, then converted to radians.
            D = Math.Truncate(dStr);
            // Rounded first, so 30.15, held as 30.1499999..., still gives 15 minutes.
            M = Math.Truncate(Math.Round((dStr - D) * 100, 6));
            S = ((dStr - D) * 100 - M) * 100;
            degree = (D + M / 60.0 + S / 3600.0) * Math.PI / 180.0;
            return degree;
        }

        //在实体中增加名称
        internal void TagEntityName(Entity e, string strName)
        {
            ResultBuffer rb;
            TypedValue[] arrayTpVal = new TypedValue[1];
            // The record holds one text value, strName, stored under a fixed key on the entity;
            // calling again with the same entity writes through SetExtensionRecord under that same
            // key.
            arrayTpVal[0] = new TypedValue((int)DxfCode.Text, strName); //扩展数据
            rb = new ResultBuffer(arrayTpVal);
            CadTools.DrawingDatabase.SetExtensionRecord(e.ObjectId, ProtectionGuard.DecodeBase64Text("RQBuAHQAaQB0AHkATgBhAG0AZQA="), rb);//调用SetExtensionRecord实体附加扩展数据

        }

        // 将轻量多段线转换为二维多段线
        internal Polyline2d ConvertToPolyline2d(Polyline e)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            Polyline2d pl;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Reopened for write inside this transaction, because Erase needs write access.
                e = (Polyline)tr.GetObject(e.ObjectId, OpenMode.ForWrite);
                // ConvertTo(false) builds a new Polyline2d without taking over the source's object
                // id; the lightweight source is erased in the same transaction.
                pl = e.ConvertTo(false);
                e.Erase();
                tr.Commit();
            }

            // The new 2D polyline is added only after the source's erase is committed.
            CadTools.DrawingDatabase.AddEntityToCurrentSpace(pl);
            return pl;
        }

        #endregion

        #region v3.2 Add

        // 给实体加名称，并提示用户编辑线型及线型比例
        internal bool PromptAndApplyLinetype(Entity e, int nFlag, bool bEditLinetype, bool bEditLinetypescale, string sEdit)
        {
            // The entity is tagged first, before either prompt, so the name is stored even when
            // the user declines both edits.
            TagEntityName(e, sEdit);

            Editor ed = ACAD.DocumentManager.MdiActiveDocument.Editor;
            Database db = HostApplicationServices.WorkingDatabase;
            Transaction tr = db.TransactionManager.StartTransaction();


            if (bEditLinetype)
            {
                // 
                //编辑线形
                //
                PromptKeywordOptions pkoType = new PromptKeywordOptions(ProtectionGuard.DecodeBase64Text("CgC/fotXuWURVPlbF1Qf/9iepIsNTmJjEVRbAC9mKABZAGUAcwApAC8AJlQoAE4AbwApAF0APABZAD4A"), ProtectionGuard.DecodeBase64Text("WQAgAE4A"));
                pkoType.AllowNone = true;
                PromptResult pr = ed.GetKeywords(pkoType);
                if (pr.Status == PromptStatus.OK)
                {
                    // Only one keyword value leads to a linetype change; any other keyword, an
                    // empty reply or a cancel leaves the linetype as it is.
                    if (pr.StringResult == ProtectionGuard.DecodeBase64Text("TgA="))
                    {
                        tr.GetObject(e.ObjectId, OpenMode.ForWrite);
                        string strType = e.Linetype;
                        try
                        {
                            // Reads the two characters after the first in the current linetype
                            // name as a number, adds nFlag and puts the result after a fixed
                            // prefix. Example: characters "05" with nFlag 1 give 6, written as "6"
                            // without the leading zero. A name too short or not numeric there
                            // throws, and the empty catch keeps the old linetype.
                            e.Linetype = ProtectionGuard.DecodeBase64Text("eAA=") + (Convert.ToInt32(strType.Substring(1, 2)) + nFlag).ToString();
                        }
                        catch
                        {
                        }
                    }
                }
            }

            // Committed before the second prompt, so the linetype change is saved even if the
            // scale step is declined or cancelled.
            tr.Commit();
            tr.Dispose();

            if (bEditLinetypescale)
            {
                //
                // 线型比例
                //
                PromptKeywordOptions pkoScale = new PromptKeywordOptions(ProtectionGuard.DecodeBase64Text("CgAAl4GJ32IIVBdUH//YnqSLDU7fYghUWwAvZigAWQBlAHMAKQAvACZUKABOAG8AKQBdADwATgA+AA=="), ProtectionGuard.DecodeBase64Text("WQAgAE4A"));
                pkoScale.AllowNone = true;

                PromptResult pr = ed.GetKeywords(pkoScale);
                if (pr.Status == PromptStatus.OK)
                {
                    if (pr.StringResult == ProtectionGuard.DecodeBase64Text("WQA="))
                    {
                        //调用命令编辑实体
                        bool bEcho = false;
                        object[] args = new object[6];
                        args[0] = ProtectionGuard.DecodeBase64Text("cABlAGQAaQB0AA==");
                        args[1] = e.ObjectId;
                        args[2] = ProtectionGuard.DecodeBase64Text("ZgA=");
                        args[3] = ProtectionGuard.DecodeBase64Text("TAA=");
                        args[4] = ProtectionGuard.DecodeBase64Text("bwBuAA==");
                        args[5] = "";
                        // The entity's id goes in as the second of the six command arguments,
                        // after the command name, so the command acts on this entity.
                        PlotSettings.CommandRunner.RunCommand(bEcho, args);
                        // True is returned only when the command was run; a linetype change alone
                        // still ends with false.
                        return true;
                    }
                }

            }
            return false;
        }

        // 设置多段线宽度，并将指定图层设为当前图层
        internal void ApplyWidthAndLayer(Polyline e, double dScale, string strLayerName)
        {
            //取得与CAD交互的信息
            Database db = HostApplicationServices.WorkingDatabase;
            Transaction tr = db.TransactionManager.StartTransaction();
            //
            // 设置多线线的宽度
            //
            if (e != null)
            {
                e = (Polyline)tr.GetObject(e.ObjectId, OpenMode.ForWrite);
                // Width is scaled by UnitFactor, so LoadDrawingSettings or PromptAndStoreSettings
                // must have run first. Example: scale 500 with unit 2 gives UnitFactor 0.5, so
                // dScale 0.3 yields width 0.15.
                e.ConstantWidth = dScale * LayerMapping.LayerMapper.UnitFactor;
            }

            //
            // 设置图层
            //
            LayerTable lt = tr.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;//图层表
            // The layer step runs even when e is null; only the width step is skipped.
            ObjectId idLayer = ObjectId.Null;//每个CAD中的实体都有Id，id为空，不属于任何实体


            // A layer name not in the table leaves the current layer unchanged, without a message.
            if (lt.Has(strLayerName))
            {
                idLayer = lt[strLayerName];
                db.Clayer = idLayer;
            }

            tr.Commit();//提交交互
            tr.Dispose();//取消交互
        }

        //叉积的Z分量
        internal double CrossProductZ(Point3d point0, Point3d point1, Point3d point2)
        {
            Vector3d a = point0.GetVectorTo(point1);
            Vector3d b = point0.GetVectorTo(point2);
            // Equals the negated Z of a×b. Example: point0 (0,0), point1 (1,0), point2 (0,1) gives
            // -1, so a point to the left of the line point0→point1 is negative and a point to the
            // right positive.
            return (b.X * a.Y - a.X * b.Y);
        }
        //三点的夹角
        internal double AngleCounterClockwise(Point3d pointStart, Point3d pointEnd, Point3d pointRefer)
        {
            double df_LineStart_End = Distance(pointStart, pointEnd);
            double df_LineEnd_Refer = Distance(pointEnd, pointRefer);
            double df_LineStart_Refer = Distance(pointStart, pointRefer);
            // Law of cosines for the angle at pointEnd between the sides towards pointStart and
            // pointRefer, before Acos maps it to 0..π. pointEnd must differ from both other
            // points, or the division is by zero and the result is NaN.
            double df_Angle1 = (df_LineStart_End * df_LineStart_End + df_LineEnd_Refer * df_LineEnd_Refer - df_LineStart_Refer * df_LineStart_Refer) / (2 * df_LineStart_End * df_LineEnd_Refer);
            df_Angle1 = Math.Acos(df_Angle1);
            // The cross-product sign extends the result to 0..2π: a left turn gives less than π and
            // a right turn more, whichever way the line runs.
            if (CrossProductZ(pointStart, pointEnd, pointRefer) > 0) df_Angle1 = Math.PI * 2 - df_Angle1;
            // Example: start (0,0), end (1,0), refer (1,1): the sides are 1, 1 and √2, so the
            // cosine is 0 and Acos gives π/2. CrossProductZ is -1, so π/2 is returned here and
            // 3π/2 from AngleClockwise.
            return df_Angle1;
        }
        //三点的夹角
        internal double AngleClockwise(Point3d pointStart, Point3d pointEnd, Point3d pointRefer)
        {
            double df_LineStart_End = Distance(pointStart, pointEnd);
            double df_LineEnd_Refer = Distance(pointEnd, pointRefer);
            double df_LineStart_Refer = Distance(pointStart, pointRefer);
            double df_Angle1 = (df_LineStart_End * df_LineStart_End + df_LineEnd_Refer * df_LineEnd_Refer - df_LineStart_Refer * df_LineStart_Refer) / (2 * df_LineStart_End * df_LineEnd_Refer);
            df_Angle1 = Math.Acos(df_Angle1);
            // The opposite sign test to AngleCounterClockwise, so the two results for the same
            // points add to 2π.
            if (CrossProductZ(pointStart, pointEnd, pointRefer) < 0) df_Angle1 = Math.PI * 2 - df_Angle1;
            return df_Angle1;
        }
        //两点的距离
        internal double Distance(Point3d point1, Point3d point2)
        {
            // Only X and Y enter, so points at different heights are measured as if flattened onto
            // the XY plane.
            double temp = (point1.X - point2.X) * (point1.X - point2.X) + (point1.Y - point2.Y) * (point1.Y - point2.Y);
            return Math.Sqrt(temp);
        }
        //从系统变量读取绘图比例、单位及角度
        internal static void LoadDrawingSettings()
        {
            double lh;
            lh = (short)ACAD.GetSystemVariable(ProtectionGuard.DecodeBase64Text("VQBTAEUAUgBJADUA"));
            // Only these five scales are accepted; any other value shows a message and returns
            // before the unit and angle are read, leaving all three settings as they were.
            if (lh == 100 || lh == 200 || lh == 500 || lh == 1000 || lh == 2000)
                LayerMapping.LayerMapper.ScaleFactor = lh;
            else
            { MessageBox.Show(ProtectionGuard.DecodeBase64Text("94u+i25/2H7+VsJTcGUB/w=="), ProtectionGuard.DecodeBase64Text("wlNwZQ==")); return; }

            lh = (short)ACAD.GetSystemVariable(ProtectionGuard.DecodeBase64Text("VQBTAEUAUgBJADQA"));
            if (lh == 1 || lh == 2)
            {
                if (lh == 1) LayerMapping.LayerMapper.UnitFactor = 1;
                // Unit 2 ties UnitFactor to the scale just read. Example: scale 2000 gives 2.0,
                // scale 100 gives 0.1.
                if (lh == 2) LayerMapping.LayerMapper.UnitFactor = LayerMapping.LayerMapper.ScaleFactor / 1000.0;
            }
            else
            { MessageBox.Show(ProtectionGuard.DecodeBase64Text("94u+i25/2H7+VsJTcGUB/w=="), ProtectionGuard.DecodeBase64Text("wlNwZQ==")); return; }

            lh = (double)ACAD.GetSystemVariable(ProtectionGuard.DecodeBase64Text("VQBzAGUAcgByADQA"));
            // The angle variable is kept in packed degree-minute-second form and stored here in
            // radians.
            LayerMapping.LayerMapper.BaseOffset = FromPackedDegrees(lh);
        }
        //提示输入绘图比例、单位及角度并写入系统变量
        internal static void PromptAndStoreSettings()
        {
            double lh;
            lh = (short)ACAD.GetSystemVariable(ProtectionGuard.DecodeBase64Text("VQBTAEUAUgBJADUA"));

            // A current scale outside the accepted five is replaced by 1000 before being offered
            // as the default.
            if (lh != 100 && lh != 200 && lh != 500 && lh != 1000 && lh != 2000) lh = 1000;

            #region lh获取输入信息

            object[] oo = new object[2];
            oo[0] = ProtectionGuard.DecodeBase64Text("CgCTj2VR/lZiX9Rri086XCAAMQAa/zwAU19NUjpO") + lh.ToString();
            oo[1] = lh;
            // Tools.GetXX.Dcancer marks a cancelled prompt; a cancel here skips the unit and angle
            // prompts too.
            lh = Tools.GetXX.GetDouble(oo);
            // check for user input; a scale that is not a whole number ends here like a cancel,
            // before anything is stored
            if (lh == Tools.GetXX.Dcancer || lh != Math.Truncate(lh)) return;
           
            else
            {
                // int.Parse of the text of lh relies on the whole-number check above; the same
                // scale goes to two integer variables and two others are set to 100.
                ACAD.SetSystemVariable(ProtectionGuard.DecodeBase64Text("VQBTAEUAUgBJADUA"), int.Parse(lh.ToString()));
                ACAD.SetSystemVariable(ProtectionGuard.DecodeBase64Text("VQBTAEUAUgBSADEA"), int.Parse(lh.ToString()));
                ACAD.SetSystemVariable(ProtectionGuard.DecodeBase64Text("VQBTAEUAUgBSADIA"), 100);
                ACAD.SetSystemVariable(ProtectionGuard.DecodeBase64Text("VQBTAEUAUgBSADMA"), 100);
                LayerMapping.LayerMapper.ScaleFactor = lh;
            }
            #endregion

            lh = (short)ACAD.GetSystemVariable(ProtectionGuard.DecodeBase64Text("VQBTAEUAUgBJADQA"));
            // Any unit other than 1 or 2 is offered as 1 by default.
            if (lh != 1 && lh != 2) lh = 1;

            #region lh获取输入信息
            oo = new object[2];
            oo[0] = ProtectionGuard.DecodeBase64Text("CgAJkOli2H7+VoR2e3w8TyFqD18gADEAPQB7fDxPUwBDAFMAIWoPXyAAIAAyAD0Ae3w8T0MAQQBTAFMAIWoPXyAAIAA8AFNfTVI6Tg==") + lh.ToString();
            oo[1] = lh;
            lh = Tools.GetXX.GetDouble(oo);

            // check for user input; a unit that is not a whole number ends here like a cancel
            if (lh == Tools.GetXX.Dcancer || lh != Math.Truncate(lh)) return;
            
            else
            {
                // Any whole number is stored, but UnitFactor changes only for 1 or 2; other values
                // leave it as it was. It reads the ScaleFactor set just above, so the scale step
                // must come first.
                ACAD.SetSystemVariable(ProtectionGuard.DecodeBase64Text("VQBTAEUAUgBJADQA"), int.Parse(lh.ToString()));
               
                if (lh == 1) LayerMapping.LayerMapper.UnitFactor = 1;
                if (lh == 2) LayerMapping.LayerMapper.UnitFactor = LayerMapping.LayerMapper.ScaleFactor / 1000.0;
               
                
            }
            #endregion

            lh = (double)ACAD.GetSystemVariable(ProtectionGuard.DecodeBase64Text("VQBzAGUAcgByADQA"));

            oo = new object[2];
            oo[0] = ProtectionGuard.DecodeBase64Text("CgCTj2VRh2VXWyAA/lZXV0l7LHuEdtiepIvLZWyP0ommXhr/PABTX01SOk4=") + lh.ToString();
            oo[1] = lh;
            lh = Tools.GetXX.GetDouble(oo);

            // check for user input
            if (lh == Tools.GetXX.Dcancer) return;
           
            else
            {
                // The typed value is stored as it was entered, in packed form, and converted for
                // BaseOffset.
                ACAD.SetSystemVariable(ProtectionGuard.DecodeBase64Text("VQBzAGUAcgByADQA"), lh);
                
                LayerMapping.LayerMapper.BaseOffset = FromPackedDegrees(lh);
              
            }

        }
        //在状态栏显示当前设置 MODEMACRO
        internal static void SetModeMacro()
        {
            string strSetvar;

            double lh = (short)ACAD.GetSystemVariable(ProtectionGuard.DecodeBase64Text("VQBTAEUAUgBJADUA"));
           
            // Builds the status text from three parts in order: the scale, a label for unit 1 or 2
            // (none for other values) and the angle variable in its packed form.
            strSetvar = ProtectionGuard.DecodeBase64Text("MQAa/w==") + lh.ToString(ProtectionGuard.DecodeBase64Text("MAA="));
            lh = (short)ACAD.GetSystemVariable(ProtectionGuard.DecodeBase64Text("VQBTAEUAUgBJADQA"));
            if (lh == 1) strSetvar += ProtectionGuard.DecodeBase64Text("IAAhag9fOgBTAEMAUwA=");
            if (lh == 2) strSetvar += ProtectionGuard.DecodeBase64Text("IAAhag9fOgBDAEEAUwBTAA==");
            lh = (double)ACAD.GetSystemVariable(ProtectionGuard.DecodeBase64Text("VQBzAGUAcgByADQA"));
            strSetvar = strSetvar + ProtectionGuard.DecodeBase64Text("IAA=") + lh.ToString(ProtectionGuard.DecodeBase64Text("MAAuADAA"));
            // Writing this variable replaces whatever text the status bar showed before.
            ACAD.SetSystemVariable(ProtectionGuard.DecodeBase64Text("TQBvAGQAZQBNAGEAYwByAG8A"), strSetvar);
        }

        //点是否在图框中
        internal bool IsPointInPolygon(Point3d Pt, Polyline pline)
        {
            Point3d ptStart, ptEnd;//每条边的线段
            int total = 0;
            // Every edge is tested, including the closing edge from the last vertex back to the
            // first, whatever the Closed flag. Bulges are not read, so arc segments count as
            // straight chords.
            for (int i = 0; i < pline.NumberOfVertices; i++)
            {
                ptStart = pline.GetPoint3dAt(i);
                if ((i + 1) == pline.NumberOfVertices)//最后一个顶点--首地址
                    ptEnd = pline.GetPoint3dAt(0);
                else
                    ptEnd = pline.GetPoint3dAt(i + 1);


                if (CrossesVerticalRay(ptStart, ptEnd, Pt)) total++;
            }
            // An odd number of crossings means inside; total > 0 adds nothing beyond the odd test,
            // as an odd count is never zero.
            if ((total + 1) % 2 == 0 && total > 0)
                return true;//与图若焦点为偶数，则在外部
            else
                return false;
        }

        //线段AB与过点C且平行于Y轴的射线是否有交点
        private bool CrossesVerticalRay(Point3d tempA, Point3d tempB, Point3d tempC)
        {
            // Tests whether the edge passes strictly below point C at C's X, which is a ray from C
            // towards negative Y.
            double ld_Space, ld_Vert, ld_min_y,ld_min_x, ld_max_y, ld_max_x;

            ld_Space = tempA.X - tempB.X;
            ld_Vert=tempA.Y-tempB.Y;
           
            if (tempA.Y > tempB.Y)
            {
                ld_max_y = tempA.Y;
                ld_min_y = tempB.Y;
            }
            else
            {
                ld_max_y = tempB.Y;
                ld_min_y = tempA.Y;
            }

            if (tempA.X > tempB.X)
            {
                ld_max_x = tempA.X;
                ld_min_x = tempB.X;
            }
            else
            {
                ld_max_x = tempB.X;
                ld_min_x = tempA.X;
            }
            // If the point is beyond the two points' territory. The lower end is taken in and the
            // upper left out, so a ray through a vertex counts one of its two edges.
            if (tempC.X>= ld_max_x  || tempC.X < ld_min_x)   return false; 
            // C at or below the edge's lower end cannot have the edge beneath it.
            if (tempC.Y<=ld_min_y ) return false; 

            // Get the crossing of the line to see whether this point is above or below the line
            double ld_Y = (tempC.X - tempB.X) * ld_Vert / ld_Space + tempB.Y;

            // An edge exactly at C's height counts as not crossed, so a point lying on a sloped
            // edge is not counted for that edge.
            if (ld_Y >= tempC.Y)    return false;
          
            return true;
        }

        #endregion

    }
}
