// Small stand-in for the netDxf library: a drawing that is written as ASCII DXF (R12, AC1009) and read back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Header;
using netDxf.Tables;

namespace netDxf
{
    public class DxfDocument
    {
        private readonly List<IEntityObject> _Entities = new List<IEntityObject>();
        private readonly Dictionary<string, Layer> _Layers = new Dictionary<string, Layer>();
        private readonly Dictionary<string, Block> _Blocks = new Dictionary<string, Block>();
        private TextWriter _Writer;

        public List<Point> Points { get; private set; }
        public List<Line> Lines { get; private set; }
        public List<Circle> Circles { get; private set; }
        public List<Text> Texts { get; private set; }
        public List<Insert> Inserts { get; private set; }
        public List<IPolyline> Polylines { get; private set; }

        public DxfDocument()
        {
            Points = new List<Point>();
            Lines = new List<Line>();
            Circles = new List<Circle>();
            Texts = new List<Text>();
            Inserts = new List<Insert>();
            Polylines = new List<IPolyline>();
        }

        public void AddEntity(IEntityObject entity)
        {
            _Entities.Add(entity);
            if (entity is Point) Points.Add((Point)entity);
            else if (entity is Line) Lines.Add((Line)entity);
            else if (entity is Circle) Circles.Add((Circle)entity);
            else if (entity is Text) Texts.Add((Text)entity);
            else if (entity is Insert) Inserts.Add((Insert)entity);
            else if (entity is IPolyline) Polylines.Add((IPolyline)entity);
        }

        #region Writing

        /// <summary>Writes the drawing with its layers and the blocks its inserts use; limits and extent minimum go into the header.</summary>
        public void Save(string file, DxfVersion version, Vector2f limMin, Vector2f limMax, Vector2f extMin)
        {
            var layers = new Dictionary<string, Layer> { { "0", new Layer("0") } };
            var blocks = new List<KeyValuePair<Block, string>>();
            Collect(_Entities, layers, blocks);

            using (_Writer = new StreamWriter(file, false, Encoding.GetEncoding(28591)))
            {
                Section("HEADER");
                // The version argument is not used: this stub always writes AC1009, while netDxf
                // writes the version it is given.
                Pair(9, "$ACADVER"); Pair(1, "AC1009");
                Pair(9, "$DWGCODEPAGE"); Pair(3, "ANSI_1252");
                Pair(9, "$INSBASE"); Xyz(10, new Vector3f(0, 0, 0));
                Pair(9, "$EXTMIN"); Xy(10, extMin);
                Pair(9, "$LIMMIN"); Xy(10, limMin);
                Pair(9, "$LIMMAX"); Xy(10, limMax);
                Pair(0, "ENDSEC");

                Section("TABLES");
                Table("LTYPE", 1);
                Pair(0, "LTYPE"); Pair(2, "CONTINUOUS"); Pair(70, "0"); Pair(3, "Solid line"); Pair(72, "65"); Pair(73, "0"); Pair(40, Num(0));
                Pair(0, "ENDTAB");
                Table("LAYER", layers.Count);
                foreach (Layer layer in layers.Values)
                {
                    Pair(0, "LAYER"); Pair(2, layer.Name); Pair(70, "0"); Pair(62, (layer.Color ?? AciColor.Default).Index.ToString(CultureInfo.InvariantCulture)); Pair(6, "CONTINUOUS");
                }
                Pair(0, "ENDTAB");
                Table("STYLE", 1);
                Pair(0, "STYLE"); Pair(2, "STANDARD"); Pair(70, "0"); Pair(40, Num(0)); Pair(41, Num(1)); Pair(50, Num(0)); Pair(71, "0"); Pair(42, Num(2.5f)); Pair(3, "txt"); Pair(4, "");
                Pair(0, "ENDTAB");
                Pair(0, "ENDSEC");

                Section("BLOCKS");
                var names = new Dictionary<Block, string>();
                foreach (var block in blocks)
                {
                    names.Add(block.Key, block.Value);
                }
                foreach (var block in blocks)
                {
                    Pair(0, "BLOCK"); Pair(8, LayerName(block.Key.Layer)); Pair(2, block.Value); Pair(70, "0"); Xyz(10, block.Key.BasePoint); Pair(3, block.Value);
                    foreach (IEntityObject entity in block.Key.Entities)
                    {
                        WriteEntity(entity, names);
                    }
                    Pair(0, "ENDBLK"); Pair(8, LayerName(block.Key.Layer));
                }
                Pair(0, "ENDSEC");

                Section("ENTITIES");
                foreach (IEntityObject entity in _Entities)
                {
                    WriteEntity(entity, names);
                }
                Pair(0, "ENDSEC");
                Pair(0, "EOF");
            }
            _Writer = null;
        }

        /// <summary>Gathers the layers and blocks in use; a block name taken by another block gets a number.</summary>
        private static void Collect(IEnumerable<IEntityObject> entities, Dictionary<string, Layer> layers, List<KeyValuePair<Block, string>> blocks)
        {
            foreach (IEntityObject entity in entities)
            {
                AddLayer(entity.Layer, layers);
                Insert insert = entity as Insert;
                if (insert == null || blocks.Exists(b => b.Key == insert.Block))
                {
                    continue;
                }
                string name = insert.Block.Name;
                for (int i = 2; blocks.Exists(b => string.Equals(b.Value, name, StringComparison.OrdinalIgnoreCase)); i++)
                {
                    name = insert.Block.Name + "_" + i.ToString(CultureInfo.InvariantCulture);
                }
                blocks.Add(new KeyValuePair<Block, string>(insert.Block, name));
                AddLayer(insert.Block.Layer, layers);
                Collect(insert.Block.Entities, layers, blocks);
            }
        }

        private static void AddLayer(Layer layer, Dictionary<string, Layer> layers)
        {
            if (layer != null && !layers.ContainsKey(layer.Name))
            {
                layers.Add(layer.Name, layer);
            }
        }

        private void WriteEntity(IEntityObject entity, Dictionary<Block, string> blockNames)
        {
            if (entity is Point)
            {
                Head("POINT", entity); Xyz(10, ((Point)entity).Location);
            }
            else if (entity is Line)
            {
                Head("LINE", entity); Xyz(10, ((Line)entity).StartPoint); Xyz(11, ((Line)entity).EndPoint);
            }
            else if (entity is Circle)
            {
                Head("CIRCLE", entity); Xyz(10, ((Circle)entity).Center); Pair(40, Num(((Circle)entity).Radius));
            }
            else if (entity is Text)
            {
                Text text = (Text)entity;
                // Every text goes out with the STANDARD style here, whereas netDxf writes each
                // text's own style.
                Head("TEXT", entity); Xyz(10, text.BasePoint); Pair(40, Num(text.Height)); Pair(1, Escape(text.Value)); Pair(50, Num(text.Rotation)); Pair(7, "STANDARD");
                if (text.Alignment != TextAlignment.BaselineLeft)
                {
                    Pair(72, ((int)text.Alignment % 10).ToString(CultureInfo.InvariantCulture)); Xyz(11, text.BasePoint);
                    Pair(73, ((int)text.Alignment / 10).ToString(CultureInfo.InvariantCulture));
                }
            }
            else if (entity is Insert)
            {
                Insert insert = (Insert)entity;
                Head("INSERT", entity); Pair(2, blockNames[insert.Block]); Xyz(10, insert.InsertionPoint);
                Pair(41, Num(insert.Scale.X)); Pair(42, Num(insert.Scale.Y)); Pair(43, Num(insert.Scale.Z));
            }
            else if (entity is Polyline)
            {
                Polyline pl = (Polyline)entity;
                WritePolyline(entity, pl.IsClosed ? 1 : 0, 0, pl.Vertexes.ConvertAll(v => new Vector3f(v.Location.X, v.Location.Y, 0)));
            }
            else if (entity is Polyline3d)
            {
                Polyline3d pl = (Polyline3d)entity;
                WritePolyline(entity, pl.IsClosed ? 9 : 8, 32, pl.Vertexes.ConvertAll(v => v.Location));
            }
            else if (entity is LightWeightPolyline)
            {
                LightWeightPolyline pl = (LightWeightPolyline)entity;
                WritePolyline(entity, pl.IsClosed ? 1 : 0, 0, pl.Vertexes.ConvertAll(v => new Vector3f(v.Location.X, v.Location.Y, 0)));
            }
        }

        private void WritePolyline(IEntityObject entity, int flags, int vertexFlags, List<Vector3f> vertexes)
        {
            Head("POLYLINE", entity); Pair(66, "1"); Xyz(10, new Vector3f(0, 0, 0)); Pair(70, flags.ToString(CultureInfo.InvariantCulture));
            foreach (Vector3f vertex in vertexes)
            {
                Head("VERTEX", entity); Xyz(10, vertex); Pair(70, vertexFlags.ToString(CultureInfo.InvariantCulture));
            }
            Head("SEQEND", entity);
        }

        private void Section(string name)
        {
            Pair(0, "SECTION"); Pair(2, name);
        }

        private void Table(string name, int count)
        {
            Pair(0, "TABLE"); Pair(2, name); Pair(70, count.ToString(CultureInfo.InvariantCulture));
        }

        private void Head(string type, IEntityObject entity)
        {
            Pair(0, type);
            Pair(8, LayerName(entity.Layer));
            if (entity.Color != null)
            {
                Pair(62, entity.Color.Index.ToString(CultureInfo.InvariantCulture));
            }
        }

        private static string LayerName(Layer layer)
        {
            return layer == null ? "0" : layer.Name;
        }

        private void Xy(int code, Vector2f v)
        {
            Pair(code, Num(v.X)); Pair(code + 10, Num(v.Y));
        }

        private void Xyz(int code, Vector3f v)
        {
            Pair(code, Num(v.X)); Pair(code + 10, Num(v.Y)); Pair(code + 20, Num(v.Z));
        }

        private void Pair(int code, string value)
        {
            _Writer.Write(code.ToString(CultureInfo.InvariantCulture).PadLeft(3));
            _Writer.Write("\r\n");
            _Writer.Write(value);
            _Writer.Write("\r\n");
        }

        private static string Num(float value)
        {
            string s = value.ToString("R", CultureInfo.InvariantCulture);
            return s.Contains("E") ? ((double)value).ToString("0.0###############", CultureInfo.InvariantCulture) : s;
        }

        /// <summary>Text is written in the Latin-1 part of code page 1252; other characters as \U+XXXX.</summary>
        private static string Escape(string value)
        {
            var sb = new StringBuilder();
            foreach (char c in value ?? string.Empty)
            {
                if (c < 32 || (c > 126 && c < 160) || c > 255) sb.AppendFormat(CultureInfo.InvariantCulture, "\\U+{0:X4}", (int)c);
                else sb.Append(c);
            }
            return sb.ToString();
        }

        #endregion

        #region Reading

        /// <summary>Reads layers, blocks and the entities of an ASCII DXF file into the drawing.</summary>
        public void Load(string file)
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(file, new UTF8Encoding(false, true));
            }
            catch (DecoderFallbackException)
            {   // R12 to 2004 files are written in the drawing's code page
                lines = File.ReadAllLines(file, Encoding.GetEncoding(28591));
            }
            string section = null;
            Block block = null;
            List<KeyValuePair<int, string>> polyline = null;
            var vertexes = new List<Vector3f>();

            for (int i = 0; i + 1 < lines.Length;)
            {
                string type = lines[i + 1].Trim();
                var record = new List<KeyValuePair<int, string>>();
                for (i += 2; i + 1 < lines.Length && lines[i].Trim() != "0"; i += 2)
                {
                    record.Add(new KeyValuePair<int, string>(int.Parse(lines[i].Trim(), CultureInfo.InvariantCulture), lines[i + 1]));
                }

                if (type == "SECTION") section = Str(record, 2);
                else if (type == "ENDSEC" || type == "EOF") section = null;
                else if (section == "TABLES" && type == "LAYER")
                {
                    GetLayer(Str(record, 2)).Color = new AciColor((short)Math.Abs(Num(record, 62, 7)));
                }
                else if (section == "BLOCKS" && type == "BLOCK")
                {
                    block = GetBlock(Str(record, 2));
                    block.Layer = GetLayer(Str(record, 8));
                    block.BasePoint = Xyz(record, 10);
                }
                else if (type == "ENDBLK") block = null;
                else if (type == "POLYLINE")
                {
                    polyline = record;
                    vertexes.Clear();
                }
                else if (type == "VERTEX" && polyline != null)
                {
                    vertexes.Add(Xyz(record, 10));
                }
                else if (type == "SEQEND" && polyline != null)
                {
                    int flags = (int)Num(polyline, 70, 0);
                    IEntityObject pl = (flags & 8) != 0
                        ? (IEntityObject)new Polyline3d(vertexes.ConvertAll(v => new Polyline3dVertex(v)), (flags & 1) != 0)
                        : new Polyline(vertexes.ConvertAll(v => new PolylineVertex(v.X, v.Y)), (flags & 1) != 0);
                    Add(pl, polyline, block);
                    polyline = null;
                }
                else if (section == "ENTITIES" || section == "BLOCKS")
                {
                    Add(ReadEntity(type, record), record, block);
                }
            }
        }

        private IEntityObject ReadEntity(string type, List<KeyValuePair<int, string>> record)
        {
            switch (type)
            {
                case "POINT":
                    return new Point(Xyz(record, 10));
                case "LINE":
                    return new Line(Xyz(record, 10), Xyz(record, 11));
                case "CIRCLE":
                    return new Circle(Xyz(record, 10), Num(record, 40, 0));
                case "TEXT":
                    var text = new Text(Unescape(Str(record, 1)), Xyz(record, 10), Num(record, 40, 0)) { Rotation = Num(record, 50, 0) };
                    int alignment = (int)Num(record, 72, 0) + 10 * (int)Num(record, 73, 0);
                    if (alignment != 0 && Enum.IsDefined(typeof(TextAlignment), alignment))
                    {
                        text.Alignment = (TextAlignment)alignment;
                        text.BasePoint = Str(record, 11) != null ? Xyz(record, 11) : text.BasePoint;
                    }
                    return text;
                case "INSERT":
                    return new Insert(GetBlock(Str(record, 2)), Xyz(record, 10)) { Scale = new Vector3f(Num(record, 41, 1), Num(record, 42, 1), Num(record, 43, 1)) };
                case "LWPOLYLINE":
                    var vertexes = new List<LightWeightPolylineVertex>();
                    for (int i = 0; i < record.Count; i++)
                    {
                        // Only vertex positions are read: this stub drops bulges (group 42) and
                        // widths, which netDxf keeps on its vertices.
                        if (record[i].Key == 10 && i + 1 < record.Count && record[i + 1].Key == 20)
                        {
                            vertexes.Add(new LightWeightPolylineVertex(Parse(record[i].Value), Parse(record[i + 1].Value)));
                        }
                    }
                    return new LightWeightPolyline(vertexes, ((int)Num(record, 70, 0) & 1) != 0);
            }
            // Any other entity type, such as ARC or ELLIPSE, is skipped by this stub, while netDxf
            // reads those as well.
            return null;
        }

        private void Add(IEntityObject entity, List<KeyValuePair<int, string>> record, Block block)
        {
            if (entity == null)
            {
                return;
            }
            entity.Layer = GetLayer(Str(record, 8));
            if (Str(record, 62) != null)
            {
                entity.Color = new AciColor((short)Num(record, 62, 256));
            }
            if (block != null) block.Entities.Add(entity);
            else AddEntity(entity);
        }

        private Layer GetLayer(string name)
        {
            name = name ?? "0";
            Layer layer;
            if (!_Layers.TryGetValue(name, out layer))
            {
                layer = new Layer(name);
                _Layers.Add(name, layer);
            }
            return layer;
        }

        private Block GetBlock(string name)
        {
            Block block;
            if (!_Blocks.TryGetValue(name ?? string.Empty, out block))
            {
                block = new Block(name ?? string.Empty);
                _Blocks.Add(block.Name, block);
            }
            return block;
        }

        private static string Str(List<KeyValuePair<int, string>> record, int code)
        {
            foreach (var pair in record)
            {
                if (pair.Key == code) return pair.Value.Trim();
            }
            return null;
        }

        private static float Num(List<KeyValuePair<int, string>> record, int code, float defaultValue)
        {
            string s = Str(record, code);
            return s == null ? defaultValue : Parse(s);
        }

        private static float Parse(string s)
        {
            return (float)double.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static Vector3f Xyz(List<KeyValuePair<int, string>> record, int code)
        {
            return new Vector3f(Num(record, code, 0), Num(record, code + 10, 0), Num(record, code + 20, 0));
        }

        private static string Unescape(string value)
        {
            var sb = new StringBuilder();
            for (int i = 0; value != null && i < value.Length; i++)
            {
                int c;
                if (value[i] == '\\' && i + 6 < value.Length && value[i + 1] == 'U' && value[i + 2] == '+' &&
                    int.TryParse(value.Substring(i + 3, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out c))
                {
                    sb.Append((char)c);
                    i += 6;
                }
                else sb.Append(value[i]);
            }
            return value == null ? null : sb.ToString();
        }

        #endregion
    }
}
