// Stand-in for AutoCAD: the stand-in's own drawing file format (plain text, not DWG). Lines:
//   LAYER <tab> name            a layer
//   LTYPE <tab> name            a linetype
//   BLOCK <tab> name <tab> x,y,z   a block definition with its base point; its entities follow,
//   ENDBLOCK                       up to this line
//   <Type> <tab> layer <tab> linetype <tab> fields...   an entity (of model space outside a block)
// The fields of each entity type are those Fields() writes, in the same order. The host's list
// command prints the entity lines of model space.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// Write puts out the layers, then the linetypes, then each block but model space, then the
    /// model-space entities, leaving out erased ones. Read walks the lines in order and adds to the
    /// given database, keeping any layer or linetype it already has; a block reference parses only
    /// once its block's ENDBLOCK line has been read, since Parse looks the name up in the block
    /// table. Describe and Parse must keep the same field order for each type, and the objects read
    /// back get new ObjectIds.
    /// </summary>
    public static class DrawingFile
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        static string N(double v) { return v.ToString("R", Inv); }
        static string P(Point3d p) { return N(p.X) + "," + N(p.Y) + "," + N(p.Z); }
        static double D(string s) { return double.Parse(s, Inv); }
        static Point3d Pt(string s) { Point3d p; Autodesk.AutoCAD.EditorInput.Editor.TryParsePoint(s, out p); return p; }

        /// <summary>The entity as one line of the file: type, layer, linetype and geometry.</summary>
        public static string Describe(Entity e)
        {
            return string.Join("\t", new[] { e.GetType().Name, e.Layer, e.Linetype }.Concat(Fields(e)));
        }

        static IEnumerable<string> Fields(Entity e)
        {
            if (e is Line) return new[] { P(((Line)e).StartPoint), P(((Line)e).EndPoint) };
            if (e is Xline) return new[] { P(((Xline)e).BasePoint), P(((Xline)e).SecondPoint) };
            Polyline pl = e as Polyline;
            if (pl != null)
                return new[] { pl.Closed ? "closed" : "open", N(pl.Elevation) }.Concat(Enumerable.Range(0, pl.NumberOfVertices).Select(i =>
                    string.Join(",", N(pl.Vertices[i].X), N(pl.Vertices[i].Y), N(pl.Bulges[i]), N(pl.StartWidths[i]), N(pl.EndWidths[i]))));
            Polyline2d p2 = e as Polyline2d;
            if (p2 != null)
                return new[] { p2.Closed ? "closed" : "open" }.Concat(p2.VertexList.Select(v => string.Join(",", P(v.Position), N(v.Bulge), N(v.StartWidth), N(v.EndWidth))));
            Polyline3d p3 = e as Polyline3d;
            if (p3 != null) return new[] { p3.Closed ? "closed" : "open" }.Concat(p3.Vertices.Select(P));
            DBText t = e as DBText;
            if (t != null)
                return new[] { P(t.Position), N(t.Height), N(t.Rotation), N(t.WidthFactor), ((int)t.HorizontalMode).ToString(), ((int)t.VerticalMode).ToString(), P(t.AlignmentPoint), t.TextString };
            MText m = e as MText;
            if (m != null) return new[] { P(m.Location), N(m.TextHeight), m.Contents };
            Shape s = e as Shape;
            if (s != null) return new[] { s.Name, P(s.Position), N(s.Rotation), N(s.Size) };
            BlockReference b = e as BlockReference;
            if (b != null)
                return new[] { b.Name, P(b.Position), N(b.Rotation), N(b.ScaleFactors.X) + "," + N(b.ScaleFactors.Y) + "," + N(b.ScaleFactors.Z) }
                    .Concat(b.AttributeCollection.Attributes.Where(a => !a.IsErased).Select(a => a.Tag + "|" + P(a.Position) + "|" + N(a.Height) + "|" + N(a.Rotation) + "|" + a.TextString));
            Table tb = e as Table;
            return new[] { P(tb.Position), tb.NumRows.ToString(), tb.NumColumns.ToString() }.Concat(tb.Cells.Cast<string>().Select(c => c ?? ""));
        }

        static Entity Parse(string[] f, Database db)
        {
            Entity e;
            switch (f[0])
            {
                case "Line": e = new Line(Pt(f[3]), Pt(f[4])); break;
                case "Xline": e = new Xline { BasePoint = Pt(f[3]), SecondPoint = Pt(f[4]) }; break;
                case "Polyline":
                    Polyline pl = new Polyline { Closed = f[3] == "closed", Elevation = D(f[4]) };
                    foreach (string v in f.Skip(5))
                    {
                        double[] n = v.Split(',').Select(D).ToArray();
                        pl.AddVertexAt(pl.NumberOfVertices, new Point2d(n[0], n[1]), n[2], n[3], n[4]);
                    }
                    e = pl; break;
                case "Polyline2d":
                    Polyline2d p2 = new Polyline2d { Closed = f[3] == "closed" };
                    foreach (string v in f.Skip(4))
                    {
                        double[] n = v.Split(',').Select(D).ToArray();
                        p2.VertexList.Add(new Vertex2d(new Point3d(n[0], n[1], n[2]), n[3], n[4], n[5], 0));
                    }
                    e = p2; break;
                case "Polyline3d": e = new Polyline3d { Closed = f[3] == "closed", Vertices = f.Skip(4).Select(Pt).ToList() }; break;
                case "DBText":
                    e = new DBText { Position = Pt(f[3]), Height = D(f[4]), Rotation = D(f[5]), WidthFactor = D(f[6]),
                        HorizontalMode = (TextHorizontalMode)int.Parse(f[7]), VerticalMode = (TextVerticalMode)int.Parse(f[8]), AlignmentPoint = Pt(f[9]), TextString = f[10] };
                    break;
                case "MText": e = new MText { Location = Pt(f[3]), TextHeight = D(f[4]), Contents = f[5] }; break;
                case "Shape": e = new Shape { Name = f[3], Position = Pt(f[4]), Rotation = D(f[5]), Size = D(f[6]) }; break;
                case "BlockReference":
                    double[] sc = f[6].Split(',').Select(D).ToArray();
                    BlockReference b = new BlockReference(Pt(f[4]), db.Blocks[f[3]]) { Rotation = D(f[5]), ScaleFactors = new Scale3d(sc[0], sc[1], sc[2]) };
                    foreach (string a in f.Skip(7))
                    {
                        string[] at = a.Split(new[] { '|' }, 5);
                        b.AttributeCollection.Attributes.Add(new AttributeReference(Pt(at[1]), at[4], at[0], ObjectId.Null) { Height = D(at[2]), Rotation = D(at[3]), Layer = f[1] });
                    }
                    e = b; break;
                case "Table":
                    Table tb = new Table { Position = Pt(f[3]), NumRows = int.Parse(f[4]), NumColumns = int.Parse(f[5]) };
                    for (int i = 0; i < tb.NumRows * tb.NumColumns; i++) tb.Cells[i / tb.NumColumns, i % tb.NumColumns] = f[6 + i];
                    e = tb; break;
                default: throw new FormatException("Unknown entity: " + f[0]);
            }
            e.Layer = f[1];
            e.Linetype = f[2];
            return e;
        }

        public static string Write(Database db)
        {
            StringBuilder sb = new StringBuilder();
            foreach (SymbolTableRecord r in db.Layers) sb.Append("LAYER\t" + r.Name + "\n");
            foreach (SymbolTableRecord r in db.Linetypes) sb.Append("LTYPE\t" + r.Name + "\n");
            foreach (BlockTableRecord block in db.Blocks.Records.Values.Select(db.Lookup).Cast<BlockTableRecord>().Where(b => !b.IsErased && b.Name != BlockTableRecord.ModelSpace))
            {
                sb.Append("BLOCK\t" + block.Name + "\t" + P(block.Origin) + "\n");
                foreach (Entity e in block.Entities.Where(x => !x.IsErased)) sb.Append(Describe(e) + "\n");
                sb.Append("ENDBLOCK\n");
            }
            foreach (Entity e in db.ModelSpace.Entities.Where(x => !x.IsErased)) sb.Append(Describe(e) + "\n");
            return sb.ToString();
        }

        public static void Read(Database db, string[] lines)
        {
            BlockTableRecord block = null;
            foreach (string line in lines.Where(l => l.Trim() != ""))
            {
                string[] f = line.Split('\t');
                if (f[0] == "LAYER") { if (!db.LayerTable.Has(f[1])) db.LayerTable.Add(new LayerTableRecord { Name = f[1] }); }
                else if (f[0] == "LTYPE") { if (!db.LinetypeTable.Has(f[1])) db.LinetypeTable.Add(new LinetypeTableRecord { Name = f[1] }); }
                else if (f[0] == "BLOCK") block = new BlockTableRecord { Name = f[1], Origin = Pt(f[2]) };
                else if (f[0] == "ENDBLOCK") { db.Blocks.Add(block); block = null; }
                else if (block != null) block.Entities.Add(Parse(f, db));
                else db.ModelSpace.AppendEntity(Parse(f, db));
            }
        }

        /// <summary>A new block record with copies of the entities of block.</summary>
        internal static BlockTableRecord CopyBlock(BlockTableRecord block, string name)
        {
            BlockTableRecord copy = new BlockTableRecord { Name = name, Origin = block.Origin };
            foreach (Entity e in block.Entities.Where(x => !x.IsErased)) copy.Entities.Add((Entity)e.Clone());
            return copy;
        }
    }
}
