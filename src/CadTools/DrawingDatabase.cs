/*
 * Static helpers that create, transform, copy, erase and group drawing entities, insert blocks and
 * keep keyed data records on entities. Most methods open their own transaction on the working
 * database, do their change and commit, so each call stands alone. Several helpers call
 * TransformEntity, EraseEntity or AddEntityToCurrentSpace while their own transaction is still
 * open. Those inner calls run as nested transactions, and their changes are kept only once the
 * outer transaction commits. Block insertion goes through LoadBlockFile, which defines a missing
 * block from a drawing file found on the search path before a reference to it is built.
 */
using System;
using System.Windows.Forms;
using System.IO;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Windows;

namespace CadTools
{
    static class DrawingDatabase
    {
        // 将图形添加到图形文件中
        internal static void AddEntityToCurrentSpace(Entity e)
        {
            // The entity must be new and not yet in any database. It goes into whichever space is
            // current (model or a paper layout), not necessarily model space. AppendEntity must
            // come before AddNewlyCreatedDBObject so that the transaction owns the new object and
            // closes it on commit.
            Database db = HostApplicationServices.WorkingDatabase;

            using (Transaction ts = db.TransactionManager.StartTransaction())
            {
                BlockTableRecord blkRcd;
                blkRcd = ts.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                blkRcd.AppendEntity(e);
                ts.AddNewlyCreatedDBObject(e, true);
                ts.Commit();
            }
        }

        internal static void AddEntitiesToCurrentSpace(Entity[] e)
        {
            // A null array returns at once, and an empty array commits a transaction that does
            // nothing. Every entity is added in a single transaction, so if any append throws,
            // none of them is kept.
            if (e == null)
                return;

            Database db = HostApplicationServices.WorkingDatabase;

            using (Transaction ts = db.TransactionManager.StartTransaction())
            {
                BlockTableRecord blkRcd;

                foreach (Entity i in e)
                {
                    // Asking for the same space inside one transaction gives back the same open
                    // object, so reopening it on each pass does not reopen the record.
                    blkRcd = ts.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                    blkRcd.AppendEntity(i);
                    ts.AddNewlyCreatedDBObject(i, true);
                }

                ts.Commit();
            }
        }

        // 添加多段线
        internal static Polyline CreatePolyline(Point3dCollection points, string layer, double width)
        {
            // With no points the method returns null before any object is created. Otherwise the
            // polyline goes into model space, whatever space is current.
            if (points.Count == 0)
                return null;

            Polyline po = new Polyline();
            po.Layer = layer;

            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction ts = db.TransactionManager.StartTransaction())
            {
                BlockTable blkTb = (BlockTable)ts.GetObject(db.BlockTableId, OpenMode.ForRead);
                BlockTableRecord blkTbRc = (BlockTableRecord)ts.GetObject(blkTb[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                blkTbRc.AppendEntity(po);
                ts.AddNewlyCreatedDBObject(po, true);

                // The new polyline is fetched again for write, so its vertices are added while the
                // transaction holds it open.
                po = ts.GetObject(po.ObjectId, OpenMode.ForWrite) as Polyline;

                // Z is dropped from each point, and every vertex gets bulge 0 and zero start and
                // end widths. Three points become vertices 0, 1 and 2 joined by straight segments.
                // ConstantWidth then sets one width over the whole line.
                int k = 0;
                foreach (Point3d p in points)
                {
                    po.AddVertexAt(k, new Point2d(p.X, p.Y), 0, 0, 0);
                    k++;
                }

                po.ConstantWidth = width;
                ts.Commit();
            }

            return po;
        }

        // 获取实体
        internal static Entity GetEntity(ObjectId id)
        {
            // The entity is opened for read, and the transaction is committed and disposed before
            // the entity is handed back.
            Database db = HostApplicationServices.WorkingDatabase;
            Transaction ts = db.TransactionManager.StartTransaction();
            Entity e = (Entity)ts.GetObject(id, OpenMode.ForRead);
            ts.Commit();
            ts.Dispose();
            return e;
        }


        // 比例缩放实体
        public static void ScaleEntities(ObjectId[] e, Point3d o, double f)
        {
            if (e == null)
                return;

            // The matrix scales about o by factor f. With f = 2 and o = (1,1), a point at (3,1)
            // moves to (1,1) + 2·(2,0) = (5,1). All entities change in one transaction.
            Matrix3d m = Matrix3d.Scaling(f, o);
            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction ts = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in e)
                {
                    Entity ent = (Entity)ts.GetObject(id, OpenMode.ForWrite);
                    ent.TransformBy(m);
                }

                ts.Commit();
            }
        }

        internal static void MoveEntity(ObjectId e, Point3d p1, Point3d p2)
        {
            // The displacement is p2 − p1. Picking p1 = (0,0) and p2 = (5,2) shifts the entity 5
            // units along X and 2 along Y.
            Vector3d v = p2 - p1;
            Matrix3d m = Matrix3d.Displacement(v);
            TransformEntity(e, m);
        }

        // 移动实体
        internal static void MoveEntities(ObjectId[] e, Point3d p1, Point3d p2)
        {
            if (e == null)
                return;

            // Each entity is moved in its own transaction through TransformEntity. If one fails
            // partway, the entities already moved stay moved.
            Vector3d v = p2 - p1;
            Matrix3d m = Matrix3d.Displacement(v);

            foreach (ObjectId id in e)
            {
                TransformEntity(id, m);
            }
        }


        // 旋转实体
        public static void RotateEntities(ObjectId[] e, Point3d o, double n)
        {
            // n is an angle in radians about the world Z axis through o, and positive values turn
            // counter‑clockwise seen from +Z. All entities turn in one transaction.
            Matrix3d m = Matrix3d.Rotation(n, Vector3d.ZAxis, o);
            Database db = HostApplicationServices.WorkingDatabase;
            using (Transaction ts = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in e)
                {
                    Entity ent = (Entity)ts.GetObject(id, OpenMode.ForWrite);
                    ent.TransformBy(m);
                }
                ts.Commit();
            }
        }

        /// <summary>
        /// The entity is read and then cloned in memory. The clone belongs to no space and no
        /// database, so it does not show until it is appended, for example with
        /// AddEntityToCurrentSpace.
        /// </summary>
        internal static Entity CloneEntity(ObjectId e)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            Transaction ts = db.TransactionManager.StartTransaction();
            BlockTable blkTb = (BlockTable)ts.GetObject(db.BlockTableId, OpenMode.ForRead, true);
            Entity ent = (Entity)ts.GetObject(e, OpenMode.ForRead);
            BlockTableRecord blkRcd = (BlockTableRecord)ts.GetObject(db.CurrentSpaceId, OpenMode.ForWrite, true);
            ts.Commit();
            ts.Dispose();
            return (Entity)(ent.Clone());
        }


        // 复制实体
        internal static void CopyEntityDisplaced(ObjectId e, Point3d p1, Point3d p2)
        {
            // The original stays in place. A clone is added to the current space and then
            // displaced by p2 − p1.
            Vector3d v = p2 - p1;
            Matrix3d m = Matrix3d.Displacement(v);

            CopyEntityTransformed(e, m);
        }


        // 阵列图形
        internal static void CopyEntitiesRotated(ObjectId[] e, Point3d p1, Point3d p2, double step, ObjectId id0)
        {
            // Each entity except id0 is cloned into the current space, shifted by p2 − p1 and then
            // turned by step radians about Z through p2. Take p1 = (0,0), p2 = (10,0) and step =
            // π/2: a point at (1,0) is first moved to (11,0) and then turned about (10,0) to
            // (10,1).
            if (e == null)
                return;

            Database db = HostApplicationServices.WorkingDatabase;

            Transaction ts = db.TransactionManager.StartTransaction();
            try
            {
                BlockTable blkTb = (BlockTable)ts.GetObject(db.BlockTableId, OpenMode.ForRead);
                BlockTableRecord blkRc = (BlockTableRecord)ts.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);

                foreach (ObjectId id in e)
                {
                    if (id == id0)
                        continue;

                    // Only the copies change; each source entity is opened for read.
                    Entity ent = (Entity)ts.GetObject(id, OpenMode.ForRead);
                    Entity newEnt = (Entity)ent.Clone();
                    blkRc.AppendEntity(newEnt);
                    ts.AddNewlyCreatedDBObject(newEnt, true);

                    Vector3d v = p2 - p1;
                    Matrix3d m = Matrix3d.Displacement(v);
                    // The clone has already been added in the outer transaction, so
                    // TransformEntity can open it by id in a nested transaction. The displacement
                    // must come before the rotation, because the rotation pivot p2 is where the
                    // displacement puts p1.
                    TransformEntity(newEnt.ObjectId, m);
                    v = new Vector3d(0, 0, 1);
                    Matrix3d m2 = Matrix3d.Rotation(step, v, p2);
                    TransformEntity(newEnt.ObjectId, m2);
                }

                ts.Commit();
            }
            finally
            {
                ts.Dispose();
            }
        }

        /// <summary>
        /// The database is taken from the active document, not from the working database. When the
        /// caller already has a transaction open on that database, this one nests inside it.
        /// </summary>
        private static void TransformEntity(ObjectId e, Matrix3d m)
        {
            Database db = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction ts = db.TransactionManager.StartTransaction())
            {
                Entity ent = (Entity)ts.GetObject(e, OpenMode.ForWrite);
                ent.TransformBy(m);
                ts.Commit();
            }
        }

        /// <summary>
        /// The clone is added to the current space and then moved with m through a nested
        /// TransformEntity call. Both are kept only when this method's transaction commits.
        /// </summary>
        private static void CopyEntityTransformed(ObjectId e, Matrix3d m)
        {
            Database db = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database;

            Transaction ts = db.TransactionManager.StartTransaction();
            try
            {
                BlockTable blkTb = (BlockTable)ts.GetObject(db.BlockTableId, OpenMode.ForRead, true);
                Entity ent = (Entity)ts.GetObject(e, OpenMode.ForRead);
                BlockTableRecord blkRcd = (BlockTableRecord)ts.GetObject(db.CurrentSpaceId, OpenMode.ForWrite, true);

                Entity newEnt = (Entity)(ent.Clone());
                blkRcd.AppendEntity(newEnt);
                ts.AddNewlyCreatedDBObject(newEnt, true);
                TransformEntity(newEnt.ObjectId, m);
                ts.Commit();
            }
            finally
            {
                ts.Dispose();
            }
        }

        // 删除实体
        internal static void EraseEntity(ObjectId e)
        {
            // The database comes from the id itself, so an entity outside the working drawing can
            // be erased too.
            Database db = e.OriginalDatabase;
            using (Transaction ts = db.TransactionManager.StartTransaction())
            {
                Entity ent = (Entity)ts.GetObject(e, OpenMode.ForWrite);
                ent.Erase();

                ts.Commit();
            }
        }

        // 删除实体
        internal static void EraseEntities(ObjectId[] id)
        {
            // The database of the first id is used for every id in the array. A null or empty
            // array returns without starting a transaction.
            if (id == null || id.Length == 0)
            {
                return;
            }

            Database db = id[0].OriginalDatabase;
            using (Transaction ts = db.TransactionManager.StartTransaction())
            {
                Entity ent;

                foreach (ObjectId i in id)
                {
                    ent = (Entity)ts.GetObject(i, OpenMode.ForWrite);
                    ent.Erase();
                }

                ts.Commit();
            }
        }

        // 存储块定义
        internal static ObjectId CreateBlockFromEntities(ObjectId[] members, string blkName, Point3d o, bool deleteMembers)
        {
            // 获取当前数据库
            Database db = HostApplicationServices.WorkingDatabase;
            // 输出信息对象
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;

            // A null member array gives ObjectId.Null, and no transaction is started.
            if (members == null) return ObjectId.Null; ;

            // 开启事务管理
            Transaction ts = db.TransactionManager.StartTransaction();
            try
            {
                // 定义块表、块表记录
                BlockTable blkTb = (BlockTable)ts.GetObject(db.BlockTableId, OpenMode.ForWrite);
                BlockTableRecord newBlkRcd;
                ObjectId id;
                Entity ent, newEnt;

                // 判断存在性
                if (blkTb.Has(blkName))
                {
                    // The message is filled with blkName. Returning here leaves the transaction
                    // uncommitted, so disposing it in finally aborts it and nothing changes.
                    ed.WriteMessage(Protection.ProtectionGuard.DecodeBase64Text("/lYNVDoAewAwAH0A8l3PflhbKFc="), blkName);
                    return ObjectId.Null;
                }
                else
                {
                    // 拷贝
                    newBlkRcd = new BlockTableRecord();
                    // o becomes the base point of the new block definition. References placed
                    // later line this point up with their insertion point.
                    newBlkRcd.Name = blkName;
                    newBlkRcd.Origin = o;

                    foreach (ObjectId i in members)
                    {
                        // Clones are appended to the record before it is added to the block table,
                        // so they enter the database together with the record.
                        ent = (Entity)ts.GetObject(i, OpenMode.ForRead);
                        newEnt = (Entity)ent.Clone();
                        newBlkRcd.AppendEntity(newEnt);

                        // When deleteMembers is true, each source entity is erased in a nested
                        // transaction right after it is cloned. The erasures are kept only when
                        // this method's transaction commits.
                        if (deleteMembers)
                            EraseEntity(i);
                    }

                    // 添加信息
                    blkTb.Add(newBlkRcd);

                    ts.AddNewlyCreatedDBObject(newBlkRcd, true);
                    ts.Commit();

                    // The id can be read here because the record was added and committed above.
                    return newBlkRcd.ObjectId;
                }
            }
            finally
            {
                if (ts != null)
                    ts.Dispose();
            }
        }

        /// <summary>
        /// id must be the id of a block definition in the block table, otherwise null is returned.
        /// The reference is appended through AddEntityToCurrentSpace, a nested transaction that
        /// commits before this one.
        /// </summary>
        public static BlockReference InsertBlockReference(ObjectId id, Point3d p)
        {
            // 获取当前数据库
            Database db = HostApplicationServices.WorkingDatabase;

            BlockReference blkRef;
            using (Transaction ts = db.TransactionManager.StartTransaction())
            {
                BlockTable blkTb = (BlockTable)ts.GetObject(db.BlockTableId, OpenMode.ForRead);
                if (!blkTb.Has(id))
                    return null;

                blkRef = new BlockReference(p, id);
                AddEntityToCurrentSpace(blkRef);
                ts.Commit();
            }

            return blkRef;
        }

        /// <summary>
        /// name is the block definition to insert. If it is missing, the method tries to load it
        /// from a drawing file and returns ObjectId.Null when that fails. The attribute is made
        /// here and is not taken from any attribute definition in the block.
        /// </summary>
        public static ObjectId InsertBlockWithAttribute(string layer, string name, Point3d p3d, Scale3d s3d, double angle, string tag, string blockName)
        {
            Database db = HostApplicationServices.WorkingDatabase;

            using (Transaction ts = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = ts.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;

                if (!bt.Has(name))
                {
                    if (!LoadBlockFile(name))
                    {
                        return ObjectId.Null;
                    }
                }

                BlockReference br = new BlockReference(p3d, bt[name]);
                br.ScaleFactors = s3d;
                br.Rotation = angle;
                br.Layer = layer;
                (ts.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord).AppendEntity(br);
                ts.AddNewlyCreatedDBObject(br, true);

                // By constructor order, blockName is the displayed text and tag is the attribute
                // tag. The text takes the drawing's current text style.
                AttributeReference att = new AttributeReference(p3d, blockName, tag, db.Textstyle);
                // The attribute sits 0.5 drawing units to the right of the insertion point, at Z
                // 0. Its height follows the Y scale, so s3d.Y = 1.5 gives a height of 3, and its
                // width factor is 0.8.
                att.Position = new Point3d(p3d.X + 0.5, p3d.Y, 0);
                att.WidthFactor = 0.8;
                att.Height = 2 * s3d.Y;
                att.Rotation = angle;
                att.Layer = layer;

                // The attribute belongs to the reference, so the reference must already be in the
                // database before the attribute is appended and registered.
                br.AttributeCollection.AppendAttribute(att);
                ts.AddNewlyCreatedDBObject(att, true);

                ts.Commit();

                return br.ObjectId;
            }
        }

        /// <summary>
        /// The file name is name with a suffix decoded from a stored string. The host search uses
        /// the xref-drawing hint, relative to the active document's database. An empty name or an
        /// empty search result gives false, and no file is read.
        /// </summary>
        public static bool LoadBlockFile(string name)
        {
            if (name == "")
                return false;

            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            string lwPath = HostApplicationServices.Current.FindFile(name + Protection.ProtectionGuard.DecodeBase64Text("LgBkAHcAZwA="), acDoc.Database, FindFileHint.XRefDrawing);
            if (lwPath == "")
                return false;

            // This is an empty side database with no document. It is only read from, and it is
            // released once the block is defined.
            using (Database destDb = new Database(false, true))
            {
                destDb.ReadDwgFile(lwPath, System.IO.FileShare.Read, true, null);
                // Insert defines a block called name in the working database from the whole side
                // drawing. If the file cannot be read or inserted, the exception reaches the
                // caller.
                HostApplicationServices.WorkingDatabase.Insert(name, destDb, false);
            }

            return true;
        }

        /// <summary>
        /// If blockName is not defined yet, it is loaded from a drawing file first, and null is
        /// returned when that fails.
        /// </summary>
        public static BlockReference InsertBlock(string blockName, string layer, double scale, double angle, Point3d p)
        {
            Database db = HostApplicationServices.WorkingDatabase;

            using (Transaction ts = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = ts.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                if (!bt.Has(blockName))
                {
                    if (!LoadBlockFile(blockName))
                        return null;
                }


                BlockReference br = new BlockReference(p, bt[blockName]);
                // The outer transaction commits before the reference is set up. The reference is
                // then appended in its own transaction through AddEntityToCurrentSpace.
                ts.Commit();

                br.Layer = layer;
                // The scale applies to X and Y only, and Z stays 1. A scale of 2 gives (2, 2, 1).
                // angle is in radians.
                br.ScaleFactors = new Scale3d(scale, scale, 1);
                br.Rotation = angle;
                AddEntityToCurrentSpace(br);

                return br;
            }
        }

        /// <summary>
        /// The visibility flag changes whether the entity is shown. The entity stays in the
        /// database.
        /// </summary>
        internal static void SetEntityVisible(ObjectId id, bool visible)
        {
            Database db = HostApplicationServices.WorkingDatabase;
            Transaction ts = db.TransactionManager.StartTransaction();
            Entity ent = ts.GetObject(id, OpenMode.ForWrite) as Entity;
            ent.Visible = visible;
            ts.Commit();
            ts.Dispose();
        }

        // 获取折线长度
        internal static double GetPolylineLength(Polyline pl)
        {
            // The length is the sum of straight distances between vertices that follow each other.
            // Vertices (0,0), (3,4) and (3,10) give 5 + 6 = 11. Bulges do not enter, and no
            // segment is added from the last vertex back to the first. Vertex 0 is read first, so
            // the polyline needs at least one vertex.
            double sum = 0;
            Point2d start = pl.GetPoint2dAt(0);
            Point2d end;
            for (int vertInx = 1; vertInx < pl.NumberOfVertices; vertInx++)
            {
                end = pl.GetPoint2dAt(vertInx);
                sum += Math.Sqrt(Math.Pow(end.X - start.X, 2) + Math.Pow(end.Y - start.Y, 2));
                start = end;
            }

            return sum;
        }

        // 添加XRecord至目标实体
        public static void SetExtensionRecord(ObjectId e, string key, ResultBuffer rb)
        {
            //获取文档
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

            //准备创建XRecord对象
            Xrecord xr = new Xrecord();
            // rb is set on the new Xrecord as it is.
            xr.Data = rb;       //设置XRecord的数据

            //开启事务
            using (Transaction tran = doc.TransactionManager.StartTransaction())
            {
                //打开实体
                Entity ent = tran.GetObject(e, OpenMode.ForWrite) as Entity;
                // If the id does not open as an Entity, nothing is written, and the empty
                // transaction is still committed.
                if (ent != null)
                {
                    // An extension dictionary the entity already has is reused, so a new key is
                    // added beside the others and a key already there gets the new record.
                    if (ent.ExtensionDictionary == ObjectId.Null)
                    {
                        //创建扩展字典
                        ent.CreateExtensionDictionary();
                    }
                    //获取扩展字典ID
                    ObjectId extID = ent.ExtensionDictionary;
                    //打开扩展字典
                    DBDictionary extDic = tran.GetObject(extID, OpenMode.ForWrite) as DBDictionary;
                    //在扩展字典内添加XRecord
                    extDic.SetAt(key, xr);
                    // The Xrecord is registered with the transaction after SetAt has given it an
                    // owner in the dictionary.
                    tran.AddNewlyCreatedDBObject(xr, true);
                }
                tran.Commit();
            }
        }


        // 获取目标实体的XRecord
        public static ResultBuffer GetExtensionRecord(ObjectId id, string key)
        {
            // null is returned when the id cannot be opened, when the entity has no extension
            // dictionary (opening a null id throws and is caught), when the key is missing, or
            // when the stored object is not an Xrecord. Otherwise the caller gets the record's
            // data.
            ResultBuffer xreRb = new ResultBuffer(); ;
            
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

            using (Transaction tran = doc.TransactionManager.StartTransaction())
            {
                Entity ent;
                try
                {
                    ent = tran.GetObject(id, OpenMode.ForRead) as Entity;
                }
                catch
                {
                    return null;
                }

                if (ent != null)
                {
                    DBDictionary extDic=null;
                    try
                    {
                        // An entity without an extension dictionary holds a null id here. Opening
                        // it throws, so the method returns null.
                        extDic = tran.GetObject(ent.ExtensionDictionary, OpenMode.ForRead) as DBDictionary;
                    }
                    catch
                    {
                        return null;
                    }



                    // GetAt throws for a key the dictionary lacks, so the key is looked up first.
                    if (extDic != null && extDic.Contains(key))
                    {
                        // 获取拓展字典下单个Xrecord
                        ObjectId XrecordId = extDic.GetAt(key);
                        if (XrecordId != ObjectId.Null)
                        {
                            Xrecord xr = tran.GetObject(XrecordId, OpenMode.ForRead) as Xrecord;
                            if (xr != null)
                            {
                                // 获取XRecord数据，并输出
                                xreRb = xr.Data;
                                // The transaction is committed before the data is returned, and it
                                // is also committed on the paths that return null below.
                                tran.Commit();
                                return xreRb;
                            }
                        }
                    }
                }
                tran.Commit();
            }

            return null;
        }
    }
}
