/*
 * Edits AutoCAD polylines in the working database: it inserts a picked point as a new vertex,
 * replaces Line entities with two-vertex polylines, and joins two polylines whose endpoints lie
 * within a tolerance. Each editing method returns at once when LicenseCheck.canuse is false. Each
 * one writes inside its own transaction, commits it, and then prints a status message.
 * JoinPolylines only decides which pair of endpoints touch. It hands the work to
 * MergePolylineEnds, which copies the second polyline's vertices onto the matched end of the first
 * and erases the second.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Protection;
using Tools;

namespace PolylineEditing
{
    class PolylineEditor
    {
        public PolylineEditor()
        {
        }

        public void InsertVertexAtPoint(Polyline e)
        {
            if(!LicenseCheck.canuse) return;
            // The picked point is compared with GetXX.Pcancer to detect a cancelled pick, in which
            // case nothing is changed.
            Point3d x = GetXX.PickPoint(ProtectionGuard.DecodeBase64Text("CgAoV79+Ck65cNZTgYmgUtN+uXCEdk1Pbn8="));
            if (x == GetXX.Pcancer)
                return;
            // n stays 0 if no segment matches. The new vertex would then go in at index 1.
            int n = 0;
            int i = 0;
            // The point only has to fall inside a segment's axis-aligned bounding box, not on the
            // line itself. For vertices (0,0),(10,0),(10,10) and pick (10,5), segment 0 spans y
            // 0..0 and fails, while segment 1 spans x 10..10 and y 0..10 and matches, so n is 1.
            // The first matching segment wins.
            for (i = 0; i < e.NumberOfVertices; i++)
            {
                try
                {
                    // On the last vertex, i + 1 is past the end. If that read throws, the catch
                    // returns without inserting anything. The closing segment of a closed polyline
                    // is never tested.
                    double xmin = Math.Min(e.GetPoint3dAt(i).X, e.GetPoint3dAt(i + 1).X);
                    double xmax = Math.Max(e.GetPoint3dAt(i).X, e.GetPoint3dAt(i + 1).X);
                    double ymin = Math.Min(e.GetPoint3dAt(i).Y, e.GetPoint3dAt(i + 1).Y);
                    double ymax = Math.Max(e.GetPoint3dAt(i).Y, e.GetPoint3dAt(i + 1).Y);
                    if (xmin <= x.X && x.X <= xmax && ymin <= x.Y && x.Y <= ymax)
                    {   //--目标点在两点连线上
                        n = i;
                        break;
                    }
                }
                catch
                {
                    return;
                }
            }
            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction ts = db.TransactionManager.StartTransaction())
            {
                ts.GetObject(e.ObjectId, OpenMode.ForWrite);
                // The vertex goes after vertex n, which puts it inside the matched segment. Z is
                // dropped, and a zero bulge and zero widths keep both halves straight.
                e.AddVertexAt(n + 1, new Point2d(x.X, x.Y), 0, 0, 0);
                ts.Commit();
            }
            GetXX.WriteMessage(ProtectionGuard.DecodeBase64Text("CgDyXRBin1L7baBSuXAgAA=="));
        }

        public void ConvertLinesToPolylines(ObjectId[] v)
        {
            if(!LicenseCheck.canuse) return;
            // A null selection does nothing. Every id must refer to a Line, because the cast
            // result is used without a check.
            if (v == null)
                return;
            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction ts = db.TransactionManager.StartTransaction())
            {
                // All lines are converted in one transaction, so nothing is kept unless the whole
                // loop finishes and reaches the commit.
                foreach (ObjectId _p in v)
                {
                    Line _l = ts.GetObject(_p, OpenMode.ForWrite) as Line;
                    Point2d _p0 = new Point2d(_l.StartPoint.X, _l.StartPoint.Y);
                    Point2d _p1 = new Point2d(_l.EndPoint.X, _l.EndPoint.Y);
                    Polyline pl = new Polyline();
                    pl.Layer = _l.Layer;
                    pl.ColorIndex = _l.ColorIndex;
                    pl.Linetype = _l.Linetype;//--图层 颜色 线型都不变
                    // Only the start and end points are copied, without Z, so the result is a
                    // single straight segment.
                    pl.AddVertexAt(0, _p0, 0, 0, 0);
                    pl.AddVertexAt(1, _p1, 0, 0, 0);
                    BlockTableRecord btr = ts.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                    btr.AppendEntity(pl);
                    ts.AddNewlyCreatedDBObject(pl, true);
                    // The source Line is erased once its replacement has been appended to the
                    // current space.
                    _l.Erase();
                }
                ts.Commit();
            }
            // The reported count is the length of the input array.
            GetXX.WriteMessage(ProtectionGuard.DecodeBase64Text("CgDyXRBin1Jsj2JjIAA=") + v.Length.ToString());
        }

        //--FJMergeVx--Merge顶点
        public void JoinPolylines(Polyline pl1, Polyline pl2, double mind)
        {
            if(!LicenseCheck.canuse) return;
            // Joining a polyline to itself is refused.
            if (pl1.ObjectId == pl2.ObjectId)
                return;
            Point3d p10 = pl1.StartPoint;
            Point3d p11 = pl1.EndPoint;
            Point3d p20 = pl2.StartPoint;
            Point3d p21 = pl2.EndPoint;//--4个定点
            // The four endpoint pairs are tested in a fixed order against mind, and only the first
            // pair within range is merged. With mind 0.5, pl1 end (10,0) and pl2 start (10.2,0)
            // match in the third test if the first two fail. If no pair is close enough, nothing
            // happens.
            PolylineTools.PolylineUtilities t = new PolylineTools.PolylineUtilities();
            //--直接上两两判断
            if (t.Distance(p10, p20) <= mind)
                MergePolylineEnds(pl1, ProtectionGuard.DecodeBase64Text("UwA="), pl2, ProtectionGuard.DecodeBase64Text("UwA="));
            else if (t.Distance(p10, p21) <= mind)
                MergePolylineEnds(pl1, ProtectionGuard.DecodeBase64Text("UwA="), pl2, ProtectionGuard.DecodeBase64Text("RQA="));
            else if (t.Distance(p11, p20) <= mind)
                MergePolylineEnds(pl1, ProtectionGuard.DecodeBase64Text("RQA="), pl2, ProtectionGuard.DecodeBase64Text("UwA="));
            else if (t.Distance(p11, p21) <= mind)
                MergePolylineEnds(pl1, ProtectionGuard.DecodeBase64Text("RQA="), pl2, ProtectionGuard.DecodeBase64Text("RQA="));
        }
        //--2个pl并线
        private void MergePolylineEnds(Polyline pl1, string m1, Polyline pl2, string m2)
        {
            if(!LicenseCheck.canuse) return;
            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction ts = db.TransactionManager.StartTransaction())
            {
                // Both polylines are reopened for write in this transaction before any vertex is
                // added or erased.
                pl1 = ts.GetObject(pl1.ObjectId, OpenMode.ForWrite) as Polyline;
                pl2 = ts.GetObject(pl2.ObjectId, OpenMode.ForWrite) as Polyline;
                // _n is the insertion index just past pl1's last vertex. It grows with each
                // appended vertex, so copied points keep their order.
                int _n = pl1.NumberOfVertices;
                if (m2 == ProtectionGuard.DecodeBase64Text("UwA="))
                {
                    // When pl2's start touched pl1, vertex 0 is skipped because it coincides with
                    // pl1's endpoint. For pl1 (0,0),(5,0) and pl2 (5,0),(5,5),(8,5) joined end to
                    // start, the result is (0,0),(5,0),(5,5),(8,5). Inserting each point at index
                    // 0 instead lays pl2 down in reverse in front of pl1's start.
                    for (int i = 1; i < pl2.NumberOfVertices; i++)
                    {
                        if (m1 == ProtectionGuard.DecodeBase64Text("UwA="))
                            pl1.AddVertexAt(0, pl2.GetPoint2dAt(i), 0, 0, 0);
                        if (m1 == ProtectionGuard.DecodeBase64Text("RQA="))
                            pl1.AddVertexAt(_n, pl2.GetPoint2dAt(i), 0, 0, 0);
                        _n++;
                    }
                }
                if (m2 == ProtectionGuard.DecodeBase64Text("RQA="))
                {
                    // When pl2's end touched pl1, the walk runs backwards from the second-to-last
                    // vertex, which skips the shared endpoint. Copied vertices get zero bulge and
                    // width.
                    for (int i = pl2.NumberOfVertices - 2; i >= 0; i--)
                    {
                        if (m1 == ProtectionGuard.DecodeBase64Text("UwA="))
                            pl1.AddVertexAt(0, pl2.GetPoint2dAt(i), 0, 0, 0);
                        if (m1 == ProtectionGuard.DecodeBase64Text("RQA="))
                            pl1.AddVertexAt(_n, pl2.GetPoint2dAt(i), 0, 0, 0);
                        _n++;
                    }
                }
                // pl2 is erased after its points have been copied into pl1.
                pl2.Erase();
                ts.Commit();
            }
            GetXX.WriteMessage(ProtectionGuard.DecodeBase64Text("CgDyXRBin1Lej6VjIAA="));
        }
    }
}
