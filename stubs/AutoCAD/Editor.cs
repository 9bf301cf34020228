// Stand-in for AutoCAD: the editor's prompts, selections, jigs and cursor events, with the members
// the plug-in calls. Not AutoCAD's code; written from the plug-in's calls. Each prompt writes its
// message to Console.Out and reads one line of Console.In: "x,y" or "x,y,z" is a point, an empty
// line is Enter, a keyword of the prompt (or its shortening) is that keyword, "^C" or the end of
// input is Cancel.
// Picking an entity takes a point; a selection takes "all" or two corners "x1,y1 x2,y2".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    /// <summary>
    /// Each prompt reads through the static ReadLine, and picks and selections test the non-erased
    /// model-space entities of the editor's document with the entities' Points, Segments and
    /// DistanceFrom.
    /// </summary>
    public enum PromptStatus { None = 5000, Modeless = 5027, Other = 5028, OK = 5100, Keyword = -5005, Cancel = -5002, Error = -5001 }
    public enum SamplerStatus { OK, NoChange, Cancel }
    [Flags]
    public enum UserInputControls { Accept3dCoordinates = 128, NullResponseAccepted = 8, NoNegativeResponseAccepted = 4 }

    public class KeywordCollection : List<string>
    {
        public new void Add(string globalName) { base.Add(globalName); }
        /// <summary>The keyword typed in full or, as AutoCAD takes it, shortened to no less than its leading capitals.</summary>
        internal string Match(string input)
        {
            return this.FirstOrDefault(k => string.Equals(k, input, StringComparison.OrdinalIgnoreCase))
                ?? this.FirstOrDefault(k => k.StartsWith(input, StringComparison.OrdinalIgnoreCase) && input.Length >= k.TakeWhile(char.IsUpper).Count());
        }
    }

    public abstract class PromptOptions
    {
        protected PromptOptions(string message) { Message = message; Keywords = new KeywordCollection(); }
        protected PromptOptions(string message, string globalKeywords) : this(message) { SetMessageAndKeywords(message, globalKeywords); }
        public string Message { get; set; }
        public KeywordCollection Keywords { get; private set; }
        /// <summary>
        /// No prompt here reads it: an empty line gives None whatever its value, while AutoCAD
        /// accepts a bare Enter only when AllowNone is set.
        /// </summary>
        public bool AllowNone { get; set; }
        public void SetMessageAndKeywords(string messageAndKeywords, string globalKeywords)
        {
            Message = messageAndKeywords;
            Keywords.Clear();
            foreach (string k in globalKeywords.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) Keywords.Add(k);
        }
    }

    public class PromptPointOptions : PromptOptions
    {
        public PromptPointOptions(string message) : base(message) { }
        public PromptPointOptions(string message, string globalKeywords) : base(message, globalKeywords) { }
        public bool UseBasePoint { get; set; }
        public Point3d BasePoint { get; set; }
    }

    public class PromptDoubleOptions : PromptOptions
    {
        public PromptDoubleOptions(string message) : base(message) { }
    }

    public class PromptKeywordOptions : PromptOptions
    {
        public PromptKeywordOptions(string message, string globalKeywords) : base(message, globalKeywords) { }
    }

    public class PromptEntityOptions : PromptOptions
    {
        public PromptEntityOptions(string message) : base(message) { }
    }

    public class PromptSelectionOptions
    {
        public string MessageForAdding { get; set; } = "Select objects: ";
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string text) { Status = status; StringResult = text; }
        public PromptStatus Status { get; private set; }
        public string StringResult { get; private set; }
    }

    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, string text, Point3d value) : base(status, text) { Value = value; }
        public Point3d Value { get; private set; }
    }

    public class PromptDoubleResult : PromptResult
    {
        internal PromptDoubleResult(PromptStatus status, string text, double value) : base(status, text) { Value = value; }
        public double Value { get; private set; }
    }

    public class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus status, ObjectId id) : base(status, "") { ObjectId = id; }
        public ObjectId ObjectId { get; private set; }
    }

    public class SelectionSet
    {
        readonly ObjectId[] ids;
        internal SelectionSet(ObjectId[] ids) { this.ids = ids; }
        public int Count { get { return ids.Length; } }
        public ObjectId[] GetObjectIds() { return (ObjectId[])ids.Clone(); }
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(ObjectId[] ids, bool cancelled)
        {
            Status = cancelled ? PromptStatus.Cancel : ids.Length == 0 ? PromptStatus.Error : PromptStatus.OK;
            Value = ids.Length == 0 ? null : new SelectionSet(ids);
        }
        public PromptStatus Status { get; private set; }
        public SelectionSet Value { get; private set; }
    }

    /// <summary>DXF group 0 (entity names, comma lists) and 2 (block name), case-insensitive.</summary>
    public class SelectionFilter
    {
        readonly TypedValue[] values;
        public SelectionFilter(TypedValue[] values) { this.values = values; }

        /// <summary>
        /// Group codes other than 0 and 2 are passed over and names are compared whole, so
        /// AutoCAD's wildcards such as * and its logical operator groups are not honoured here.
        /// </summary>
        internal bool Accepts(Entity e)
        {
            foreach (TypedValue v in values)
            {
                string[] names = Convert.ToString(v.Value).Split(',').Select(n => n.Trim()).ToArray();
                if (v.TypeCode == (int)DxfCode.Start && !names.Contains(e.DxfName, StringComparer.OrdinalIgnoreCase)) return false;
                if (v.TypeCode == (int)DxfCode.BlockName && !(e is BlockReference && names.Contains(((BlockReference)e).Name, StringComparer.OrdinalIgnoreCase))) return false;
            }
            return true;
        }
    }

    public class FullSubentityPath
    {
        readonly ObjectId[] ids;
        internal FullSubentityPath(ObjectId[] ids) { this.ids = ids; }
        public ObjectId[] GetObjectIds() { return ids; }
    }

    public class InputPointContext
    {
        readonly FullSubentityPath[] picked;
        internal InputPointContext(FullSubentityPath[] picked) { this.picked = picked; ToolTipText = ""; }
        public string ToolTipText { get; internal set; }
        public FullSubentityPath[] GetPickedEntities() { return picked; }
    }

    public class PointMonitorEventArgs : EventArgs
    {
        internal PointMonitorEventArgs(InputPointContext context) { Context = context; }
        public InputPointContext Context { get; private set; }
        public void AppendToolTipText(string text) { Context.ToolTipText += text; }
    }
    public delegate void PointMonitorEventHandler(object sender, PointMonitorEventArgs e);

    public class JigPromptPointOptions : PromptOptions
    {
        public JigPromptPointOptions() : base("") { }
        public UserInputControls UserInputControls { get; set; }
    }

    public class JigPrompts
    {
        readonly Editor editor;
        internal JigPrompts(Editor editor) { this.editor = editor; }
        internal PromptPointResult Last { get; private set; }
        public PromptPointResult AcquirePoint(JigPromptPointOptions options)
        {
            Last = editor.ReadPoint(options);
            return Last;
        }
    }

    public abstract class Jig
    {
        protected internal abstract SamplerStatus Sampler(JigPrompts prompts);
    }

    public abstract class EntityJig : Jig
    {
        protected EntityJig(Entity entity) { Entity = entity; }
        protected Entity Entity { get; private set; }
        protected internal abstract bool Update();
    }

    public class Editor
    {
        /// <summary>Half the side of the square that a pick looks in, in drawing units.</summary>
        public const double PickBox = 1.0;
        readonly Document document;
        ObjectId[] implied = new ObjectId[0];

        internal Editor(Document document) { this.document = document; }

        /// <summary>
        /// Fixed at identity with no setter here, while AutoCAD gives, and lets you set, the
        /// current UCS.
        /// </summary>
        public Matrix3d CurrentUserCoordinateSystem { get { return Matrix3d.Identity; } }
        public event PointMonitorEventHandler PointMonitor;

        public void WriteMessage(string message, params object[] parameters)
        {
            Console.Write(parameters.Length == 0 ? message : string.Format(message, parameters));
        }

        /// <summary>Prints the command line it is given, points as x,y,z; the host's own commands are not rebuilt.</summary>
        public void Command(params object[] parameters)
        {
            Console.WriteLine("\nCommand: " + string.Join(" ", parameters.Select(p => Convert.ToString(p, CultureInfo.InvariantCulture))));
        }

        /// <summary>Reads one line of input; null for Cancel.</summary>
        static string ReadLine(string message)
        {
            Console.Write(message);
            string line = Console.ReadLine();
            if (line == null || line.Trim() == "^C") { Console.WriteLine("*Cancel*"); return null; }
            return line.Trim();
        }

        internal static bool TryParsePoint(string text, out Point3d point)
        {
            point = new Point3d();
            string[] parts = text.Split(',');
            double[] v = new double[3];
            if (parts.Length < 2 || parts.Length > 3) return false;
            for (int i = 0; i < parts.Length; i++)
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])) return false;
            point = new Point3d(v[0], v[1], v[2]);
            return true;
        }

        internal PromptPointResult ReadPoint(PromptOptions options)
        {
            while (true)
            {
                string line = ReadLine(options.Message);
                Point3d p;
                if (line == null) return new PromptPointResult(PromptStatus.Cancel, null, new Point3d());
                if (line == "") return new PromptPointResult(PromptStatus.None, "", new Point3d());
                string keyword = options.Keywords.Match(line);
                if (keyword != null) return new PromptPointResult(PromptStatus.Keyword, keyword, new Point3d());
                if (TryParsePoint(line, out p)) return new PromptPointResult(PromptStatus.OK, line, p);
                Console.WriteLine("Invalid point.");
            }
        }

        public PromptPointResult GetPoint(PromptPointOptions options) { return ReadPoint(options); }
        public PromptPointResult GetPoint(string message) { return GetPoint(new PromptPointOptions(message)); }

        public PromptDoubleResult GetDouble(PromptDoubleOptions options)
        {
            while (true)
            {
                string line = ReadLine(options.Message);
                double v;
                if (line == null) return new PromptDoubleResult(PromptStatus.Cancel, null, 0);
                if (line == "") return new PromptDoubleResult(PromptStatus.None, "", 0);
                string keyword = options.Keywords.Match(line);
                if (keyword != null) return new PromptDoubleResult(PromptStatus.Keyword, keyword, 0);
                if (double.TryParse(line, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) return new PromptDoubleResult(PromptStatus.OK, line, v);
                Console.WriteLine("Requires numeric value.");
            }
        }
        public PromptDoubleResult GetDouble(string message) { return GetDouble(new PromptDoubleOptions(message)); }

        /// <summary>
        /// Takes the whole trimmed line, spaces included; AutoCAD's GetString ends the input at a
        /// space unless spaces are allowed.
        /// </summary>
        public PromptResult GetString(string message)
        {
            string line = ReadLine(message);
            return line == null ? new PromptResult(PromptStatus.Cancel, "") : new PromptResult(PromptStatus.OK, line);
        }

        public PromptResult GetKeywords(PromptKeywordOptions options)
        {
            while (true)
            {
                string line = ReadLine(options.Message);
                if (line == null) return new PromptResult(PromptStatus.Cancel, "");
                if (line == "") return new PromptResult(PromptStatus.None, "");
                string keyword = options.Keywords.Match(line);
                if (keyword != null) return new PromptResult(PromptStatus.OK, keyword);
                Console.WriteLine("Invalid option keyword.");
            }
        }

        IEnumerable<Entity> ModelSpaceEntities
        {
            get
            {
                Database db = document.Database;
                return db.ModelSpace.Entities.Where(e => !e.IsErased);
            }
        }

        /// <summary>The entities within the pick box of point, nearest first.</summary>
        public ObjectId[] EntitiesAt(Point3d point)
        {
            return ModelSpaceEntities.Where(e => e.DistanceFrom(point) <= PickBox).OrderBy(e => e.DistanceFrom(point)).Select(e => e.ObjectId).ToArray();
        }

        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            while (true)
            {
                PromptPointResult r = ReadPoint(options);
                if (r.Status != PromptStatus.OK) return new PromptEntityResult(r.Status, ObjectId.Null);
                ObjectId[] ids = EntitiesAt(r.Value);
                if (ids.Length > 0) return new PromptEntityResult(PromptStatus.OK, ids[0]);
                Console.WriteLine("Nothing selected.");
            }
        }
        public PromptEntityResult GetEntity(string message) { return GetEntity(new PromptEntityOptions(message)); }

        PromptSelectionResult Select(IEnumerable<Entity> candidates, SelectionFilter filter)
        {
            return new PromptSelectionResult(candidates.Where(e => filter == null || filter.Accepts(e)).Select(e => e.ObjectId).ToArray(), false);
        }

        /// <summary>Reads "all" or two corners "x1,y1 x2,y2" (a crossing window).</summary>
        public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
        {
            while (true)
            {
                string line = ReadLine(options.MessageForAdding);
                if (line == null) return new PromptSelectionResult(new ObjectId[0], true);
                if (line.Equals("all", StringComparison.OrdinalIgnoreCase)) return SelectAll(filter);
                string[] corners = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                Point3d a, b;
                if (corners.Length == 2 && TryParsePoint(corners[0], out a) && TryParsePoint(corners[1], out b)) return SelectCrossingWindow(a, b, filter);
                if (line == "") return new PromptSelectionResult(new ObjectId[0], false);
                Console.WriteLine("Expects a point or all.");
            }
        }
        public PromptSelectionResult GetSelection(SelectionFilter filter) { return GetSelection(new PromptSelectionOptions(), filter); }
        public PromptSelectionResult GetSelection(PromptSelectionOptions options) { return GetSelection(options, null); }

        public PromptSelectionResult SelectAll() { return SelectAll(null); }
        public PromptSelectionResult SelectAll(SelectionFilter filter) { return Select(ModelSpaceEntities, filter); }

        public PromptSelectionResult SelectCrossingPolygon(Point3dCollection polygon) { return SelectCrossingPolygon(polygon, null); }
        public PromptSelectionResult SelectCrossingPolygon(Point3dCollection polygon, SelectionFilter filter)
        {
            return Select(ModelSpaceEntities.Where(e => Crosses(e, polygon.ToList())), filter);
        }

        public PromptSelectionResult SelectWindowPolygon(Point3dCollection polygon) { return SelectWindowPolygon(polygon, null); }
        public PromptSelectionResult SelectWindowPolygon(Point3dCollection polygon, SelectionFilter filter)
        {
            List<Point3d> p = polygon.ToList();
            return Select(ModelSpaceEntities.Where(e => e.Points.All(q => Geo.Inside(p, q)) && !Crosses(e, p, true)), filter);
        }

        public PromptSelectionResult SelectCrossingWindow(Point3d corner1, Point3d corner2) { return SelectCrossingWindow(corner1, corner2, null); }
        public PromptSelectionResult SelectCrossingWindow(Point3d corner1, Point3d corner2, SelectionFilter filter)
        {
            List<Point3d> box = new List<Point3d> { corner1, new Point3d(corner2.X, corner1.Y, 0), corner2, new Point3d(corner1.X, corner2.Y, 0) };
            return Select(ModelSpaceEntities.Where(e => Crosses(e, box)), filter);
        }

        /// <summary>Whether the entity lies (partly) inside the polygon or one of its segments cuts the polygon's edge.</summary>
        static bool Crosses(Entity e, List<Point3d> polygon, bool edgeOnly = false)
        {
            if (!edgeOnly && e.Points.Any(q => Geo.Inside(polygon, q))) return true;
            for (int i = 0; i < polygon.Count; i++)
            {
                Point3d a = polygon[i], b = polygon[(i + 1) % polygon.Count];
                if (e.Segments.Any(s => Geo.Cross(s[0], s[1], a, b))) return true;
            }
            return false;
        }

        /// <summary>The pickfirst set: what was selected before the command.</summary>
        public PromptSelectionResult SelectImplied() { return new PromptSelectionResult(implied.Where(id => !id.IsErased).ToArray(), false); }
        public void SetImpliedSelection(ObjectId[] ids) { implied = ids; }

        /// <summary>Reads one input through the jig's Sampler, calls Update when it takes it, and returns that input's status.</summary>
        public PromptResult Drag(Jig jig)
        {
            // AutoCAD keeps calling Sampler and Update as the cursor moves until input is
            // accepted; here Sampler runs once.
            JigPrompts prompts = new JigPrompts(this);
            SamplerStatus status = jig.Sampler(prompts);
            EntityJig entityJig = jig as EntityJig;
            if (status == SamplerStatus.OK && entityJig != null) entityJig.Update();
            return prompts.Last ?? new PromptResult(PromptStatus.Cancel, "");
        }

        /// <summary>Moves the cursor to point: raises PointMonitor with the entities under it; returns the tooltip text.</summary>
        public string MoveCursor(Point3d point)
        {
            InputPointContext context = new InputPointContext(EntitiesAt(point).Select(id => new FullSubentityPath(new[] { id })).ToArray());
            if (PointMonitor != null) PointMonitor(this, new PointMonitorEventArgs(context));
            return context.ToolTipText;
        }
    }
}
