// Stand-in for AutoCAD: an in-memory drawing database with the members the plug-in calls. Not
// AutoCAD's code; written from the plug-in's calls. Transaction.GetObject returns the live object,
// so every change is made at once: Commit keeps it and there is no rollback. Drawings are saved
// and read in a plain text format of this stand-in's own (see DrawingFile), not as DWG.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// Each Database keeps its objects in one handle-keyed map; an ObjectId pairs a handle with its
    /// database, Register hands out handles and gives an entity without a layer the current one,
    /// and Lookup and Open resolve ids, so an id of another or a disposed database throws.
    /// </summary>
    public enum OpenMode { ForRead, ForWrite, ForNotify }
    public enum DwgVersion { Current, AC1021 }
    public enum DuplicateRecordCloning { Ignore, Replace }
    public enum FindFileHint { Default, XRefDrawing }
    public enum DxfCode { Start = 0, Text = 1, BlockName = 2 }

    public struct ObjectId
    {
        internal readonly long Handle;
        internal readonly Database Db;
        internal ObjectId(long handle, Database db) { Handle = handle; Db = db; }
        public static ObjectId Null { get { return new ObjectId(); } }
        public bool IsNull { get { return Handle == 0; } }
        public Database OriginalDatabase { get { return Db; } }
        public bool IsErased { get { return Db.Lookup(this).IsErased; } }
        /// <summary>
        /// The mode is ignored and no transaction is needed here, while AutoCAD's
        /// ObjectId.GetObject works only inside an open top transaction.
        /// </summary>
        public DBObject GetObject(OpenMode mode) { return Db.Open(this, false); }
        public static bool operator ==(ObjectId a, ObjectId b) { return a.Handle == b.Handle && a.Db == b.Db; }
        public static bool operator !=(ObjectId a, ObjectId b) { return !(a == b); }
        public override bool Equals(object o) { return o is ObjectId && (ObjectId)o == this; }
        public override int GetHashCode() { return Handle.GetHashCode(); }
        public override string ToString() { return "(" + Handle + ")"; }
    }

    public class ObjectIdCollection : IEnumerable
    {
        readonly List<ObjectId> ids = new List<ObjectId>();
        public ObjectIdCollection() { }
        public ObjectIdCollection(ObjectId[] ids) { this.ids.AddRange(ids); }
        public int Count { get { return ids.Count; } }
        public ObjectId this[int i] { get { return ids[i]; } }
        public int Add(ObjectId id) { ids.Add(id); return ids.Count - 1; }
        public IEnumerator GetEnumerator() { return ids.GetEnumerator(); }
    }

    public class DBObjectCollection : IEnumerable
    {
        readonly List<DBObject> items = new List<DBObject>();
        public int Count { get { return items.Count; } }
        public DBObject this[int i] { get { return items[i]; } }
        public int Add(DBObject o) { items.Add(o); return items.Count - 1; }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public class DBObject : IDisposable
    {
        public ObjectId ObjectId { get; internal set; }
        public Database Database { get { return ObjectId.Db; } }
        public bool IsErased { get; private set; }
        public ObjectId ExtensionDictionary { get; internal set; }
        /// <summary>
        /// Sets the flag whatever mode the object was opened in; AutoCAD throws eNotOpenForWrite
        /// for an object opened only for read.
        /// </summary>
        public void Erase() { IsErased = true; }
        public void CreateExtensionDictionary()
        {
            if (ExtensionDictionary.IsNull) ExtensionDictionary = Database.Register(new DBDictionary());
        }
        public virtual object Clone()
        {
            DBObject copy = (DBObject)MemberwiseClone();
            copy.ObjectId = ObjectId.Null;
            copy.ExtensionDictionary = ObjectId.Null;
            copy.IsErased = false;
            return copy;
        }
        /// <summary>Gives ids to objects this one owns, when it joins a database.</summary>
        internal virtual void OnRegister(Database db) { }
        /// <summary>
        /// Does nothing here; in AutoCAD, disposing an object that is not in a database deletes it.
        /// </summary>
        public void Dispose() { }
    }

    public class Xrecord : DBObject
    {
        public ResultBuffer Data { get; set; }
    }

    public class DBDictionary : DBObject
    {
        readonly Dictionary<string, ObjectId> entries = new Dictionary<string, ObjectId>();
        public ObjectId SetAt(string key, DBObject value) { return entries[key] = Database.Register(value); }
        public bool Contains(string key) { return entries.ContainsKey(key); }
        /// <summary>The id under the key; a key the dictionary lacks throws, as in AutoCAD.</summary>
        public ObjectId GetAt(string key)
        {
            if (!entries.ContainsKey(key)) throw new Autodesk.AutoCAD.Runtime.Exception("eKeyNotFound");
            return entries[key];
        }
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
        public short TypeCode { get; private set; }
        public object Value { get; private set; }
    }

    public class ResultBuffer : IEnumerable, IDisposable
    {
        readonly List<TypedValue> values = new List<TypedValue>();
        public ResultBuffer(params TypedValue[] values) { this.values.AddRange(values); }
        public IEnumerator GetEnumerator() { return values.GetEnumerator(); }
        public void Dispose() { }
    }

    public class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    public class LayerTableRecord : SymbolTableRecord { }
    public class LinetypeTableRecord : SymbolTableRecord { }
    public class TextStyleTableRecord : SymbolTableRecord { }

    public class SymbolTable : DBObject, IEnumerable
    {
        internal readonly Dictionary<string, ObjectId> Records = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);
        public bool Has(string name) { return name != null && Records.ContainsKey(name); }
        public bool Has(ObjectId id) { return Records.ContainsValue(id); }
        /// <summary>
        /// A missing name throws KeyNotFoundException here, not AutoCAD's eKeyNotFound exception.
        /// </summary>
        public ObjectId this[string name] { get { return Records[name]; } }
        /// <summary>
        /// A name already in the table has its entry replaced here, where AutoCAD throws
        /// eDuplicateRecordName.
        /// </summary>
        public ObjectId Add(SymbolTableRecord record)
        {
            ObjectId id = Database.Register(record);
            Records[record.Name] = id;
            return id;
        }
        public IEnumerator GetEnumerator() { return Records.Values.GetEnumerator(); }
    }

    public class BlockTable : SymbolTable { }
    public class LayerTable : SymbolTable { }
    public class LinetypeTable : SymbolTable { }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable
    {
        public static readonly string ModelSpace = "*Model_Space";
        internal readonly List<Entity> Entities = new List<Entity>();
        public Point3d Origin { get; set; }
        public ObjectId AppendEntity(Entity entity)
        {
            Entities.Add(entity);
            return Database == null ? ObjectId.Null : Database.Register(entity);
        }
        internal override void OnRegister(Database db) { foreach (Entity e in Entities) db.Register(e); }
        /// <summary>The ids of the entities that are not erased.</summary>
        public IEnumerator GetEnumerator() { return Entities.Where(e => !e.IsErased).Select(e => e.ObjectId).ToList().GetEnumerator(); }
    }

    public class Transaction : IDisposable
    {
        public DBObject GetObject(ObjectId id, OpenMode mode) { return id.Db == null ? Fail() : id.Db.Open(id, false); }
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) { return id.Db == null ? Fail() : id.Db.Open(id, openErased); }
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }
        public void Commit() { }
        public void Dispose() { }
        static DBObject Fail() { throw new Autodesk.AutoCAD.Runtime.Exception("eNullObjectId"); }
    }

    public class TransactionManager
    {
        public Transaction StartTransaction() { return new Transaction(); }
    }

    public class Database : IDisposable
    {
        readonly Dictionary<long, DBObject> objects = new Dictionary<long, DBObject>();
        long nextHandle = 1;
        bool disposed;

        public Database() : this(true, true) { }
        /// <summary>
        /// Both arguments are ignored and the default tables are always built; in AutoCAD new
        /// Database(false, true) is empty, so a file read afterwards here is added to these
        /// defaults.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            TransactionManager = new TransactionManager();
            BlockTableId = Register(new BlockTable());
            LayerTableId = Register(new LayerTable());
            LinetypeTableId = Register(new LinetypeTable());
            CurrentSpaceId = ((BlockTable)Lookup(BlockTableId)).Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            Clayer = ((LayerTable)Lookup(LayerTableId)).Add(new LayerTableRecord { Name = "0" });
            ((LinetypeTable)Lookup(LinetypeTableId)).Add(new LinetypeTableRecord { Name = "Continuous" });
            Textstyle = Register(new TextStyleTableRecord { Name = "Standard" });
        }

        public TransactionManager TransactionManager { get; private set; }
        public ObjectId BlockTableId { get; private set; }
        public ObjectId LayerTableId { get; private set; }
        public ObjectId LinetypeTableId { get; private set; }
        public ObjectId CurrentSpaceId { get; private set; }
        public ObjectId Clayer { get; set; }
        /// <summary>The current text style.</summary>
        public ObjectId Textstyle { get; private set; }
        /// <summary>The file this drawing was read from or saved to; "" for a new one.</summary>
        public string Filename { get; internal set; } = "";

        internal BlockTable Blocks { get { return (BlockTable)Lookup(BlockTableId); } }
        internal BlockTableRecord ModelSpace { get { return (BlockTableRecord)Lookup(CurrentSpaceId); } }
        internal LayerTable LayerTable { get { return (LayerTable)Lookup(LayerTableId); } }
        internal LinetypeTable LinetypeTable { get { return (LinetypeTable)Lookup(LinetypeTableId); } }
        internal IEnumerable<SymbolTableRecord> Layers { get { return LayerTable.Records.Values.Select(Lookup).Cast<SymbolTableRecord>(); } }
        internal IEnumerable<SymbolTableRecord> Linetypes { get { return LinetypeTable.Records.Values.Select(Lookup).Cast<SymbolTableRecord>(); } }
        internal string CurrentLayerName { get { return ((SymbolTableRecord)Lookup(Clayer)).Name; } }

        internal ObjectId Register(DBObject obj)
        {
            if (obj.ObjectId.IsNull)
            {
                obj.ObjectId = new ObjectId(nextHandle++, this);
                objects[obj.ObjectId.Handle] = obj;
                Entity e = obj as Entity;
                if (e != null && e.Layer == null) e.Layer = CurrentLayerName;
                obj.OnRegister(this);
            }
            return obj.ObjectId;
        }

        internal DBObject Lookup(ObjectId id)
        {
            DBObject obj;
            if (disposed) throw new ObjectDisposedException("Database");
            if (id.Db != this || !objects.TryGetValue(id.Handle, out obj))
                throw new Autodesk.AutoCAD.Runtime.Exception("eUnknownHandle");
            return obj;
        }

        internal DBObject Open(ObjectId id, bool openErased)
        {
            DBObject obj = Lookup(id);
            if (obj.IsErased && !openErased) throw new Autodesk.AutoCAD.Runtime.Exception("eWasErased");
            return obj;
        }

        /// <summary>Defines block name from the model space of source (a copy of each entity).</summary>
        public ObjectId Insert(string blockName, Database source, bool preserveSourceDatabase)
        {
            BlockTableRecord block = new BlockTableRecord { Name = blockName };
            foreach (Entity e in source.ModelSpace.Entities.Where(e => !e.IsErased))
                block.Entities.Add((Entity)e.Clone());
            foreach (BlockTableRecord def in source.Blocks.Records.Values.Select(source.Lookup).OfType<BlockTableRecord>())
                if (!Blocks.Has(def.Name)) Blocks.Add(DrawingFile.CopyBlock(def, def.Name));
            if (Blocks.Has(blockName)) Lookup(Blocks[blockName]).Erase();
            return Blocks.Add(block);
        }

        /// <summary>Copies the entities to the model space of target, moved so that basePoint is at the origin.</summary>
        public void Wblock(Database target, ObjectIdCollection ids, Point3d basePoint, DuplicateRecordCloning cloning)
        {
            Matrix3d move = Matrix3d.Displacement(Point3d.Origin - basePoint);
            foreach (ObjectId id in ids)
            {
                Entity copy = (Entity)((Entity)Open(id, false)).Clone();
                copy.TransformBy(move);
                BlockReference reference = copy as BlockReference;
                if (reference != null && !target.Blocks.Has(reference.Name))
                    target.Blocks.Add(DrawingFile.CopyBlock((BlockTableRecord)Lookup(reference.BlockTableRecord), reference.Name));
                target.ModelSpace.AppendEntity(copy);
            }
        }

        public void SaveAs(string fileName, DwgVersion version)
        {
            File.WriteAllText(fileName, DrawingFile.Write(this));
            Filename = fileName;
        }

        public void ReadDwgFile(string fileName, FileShare share, bool allowCPConversion, string password)
        {
            DrawingFile.Read(this, File.ReadAllLines(fileName));
            Filename = fileName;
        }

        public void CloseInput(bool closeFile) { }
        /// <summary>Ends the database's use: its objects can no longer be opened.</summary>
        public void Dispose() { disposed = true; }
    }

    public class HostApplicationServices
    {
        public static Database WorkingDatabase
        {
            // Always the active document's database, with no setter, while AutoCAD's
            // WorkingDatabase can be set to another database.
            get { return Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database; }
        }
        public static HostApplicationServices Current { get; } = new HostApplicationServices();
        /// <summary>The folder of the loaded plug-in; the host sets it.</summary>
        public static string PlugInFolder { get; set; } = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>Looks in the plug-in's folder, the current folder and the open drawing's folder; "" when absent.</summary>
        public string FindFile(string fileName, Database database, FindFileHint hint)
        {
            // Gives "" where AutoCAD throws eFileNotFound, and looks only in these three folders,
            // not AutoCAD's support search path.
            string drawingFolder = database.Filename == "" ? "" : Path.GetDirectoryName(Path.GetFullPath(database.Filename));
            foreach (string folder in new[] { PlugInFolder, Directory.GetCurrentDirectory(), drawingFolder })
            {
                string path = Path.Combine(folder, fileName);
                if (folder != "" && File.Exists(path)) return path;
            }
            return "";
        }
    }
}
