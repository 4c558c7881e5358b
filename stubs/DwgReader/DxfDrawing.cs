// Stand-in for the drawing (DWG) reading engine, not a DWG reader: reads the ENTITIES section of the drawing's DXF text form.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DwgReader
{
    /// <summary>
    /// The model-space entities of one drawing: LINE, ARC, LWPOLYLINE, POLYLINE, TEXT, MTEXT and INSERT.
    /// Other entities, block definitions and object coordinate systems are not read.
    /// </summary>
    public class DxfDrawing
    {
        public List<DxfEntity> Entities { get; } = new List<DxfEntity>();

        /// <summary>
        /// Opens a drawing. A path that is not a .dxf file is read through the DXF of the same name
        /// beside it when there is one.
        /// </summary>
        public static DxfDrawing Open(string path)
        {
            if (!path.EndsWith(".dxf", StringComparison.OrdinalIgnoreCase) && File.Exists(Path.ChangeExtension(path, ".dxf")))
            {
                path = Path.ChangeExtension(path, ".dxf");
            }
            byte[] bytes = File.ReadAllBytes(path);
            if (bytes.Length > 6 && bytes[0] == 'A' && bytes[1] == 'C' && bytes.Skip(2).Take(4).All(b => b >= '0' && b <= '9'))
            {
                throw new InvalidDataException("Binary DWG is not read; save the drawing as DXF: " + path);
            }
            string text;
            try
            {
                text = new UTF8Encoding(false, true).GetString(bytes);
            }
            catch (DecoderFallbackException)
            {
                // Drawings before 2007 are written in the system code page.
                text = Encoding.Default.GetString(bytes);
            }
            return Parse(text.TrimStart('\uFEFF'));
        }

        /// <summary>
        /// Reads DXF text: lines in pairs of group code and value.
        /// </summary>
        internal static DxfDrawing Parse(string text)
        {
            string[] lines = text.Split('\n');
            var records = new List<Record>();
            Record current = null;
            string section = null;
            for (int i = 0; i + 1 < lines.Length; i += 2)
            {
                int code = int.Parse(lines[i].Trim(), CultureInfo.InvariantCulture);
                string value = lines[i + 1].Trim();
                if (code == 0)
                {
                    current = null;
                    if (value == "SECTION")
                    {
                        section = "";
                    }
                    else if (value == "ENDSEC")
                    {
                        section = null;
                    }
                    else if (section == "ENTITIES")
                    {
                        current = new Record(value);
                        records.Add(current);
                    }
                }
                else if (code == 2 && section == "")
                {
                    section = value;
                }
                else if (current != null)
                {
                    current.Codes.Add(new KeyValuePair<int, string>(code, value));
                }
            }

            var drawing = new DxfDrawing();
            DxfPolyline open = null;
            foreach (Record r in records)
            {
                DxfEntity entity = null;
                switch (r.Type)
                {
                    case "LINE":
                        entity = new DxfLine { Start = r.Point(10), End = r.Point(11) };
                        break;
                    case "ARC":
                        entity = new DxfArc { Center = r.Point(10), Radius = r.Number(40, 0), StartAngle = r.Number(50, 0), EndAngle = r.Number(51, 360) };
                        break;
                    case "TEXT":
                        // A justified text is placed by its alignment point.
                        bool justified = r.Number(72, 0) != 0 || r.Number(73, 0) != 0;
                        entity = new DxfText { Text = DecodeText(r.Text(1)), Position = r.Point(justified ? 11 : 10) };
                        break;
                    case "MTEXT":
                        string body = string.Concat(r.Codes.Where(c => c.Key == 3 || c.Key == 1).Select(c => c.Value));
                        entity = new DxfText { Text = DecodeMText(body), Position = r.Point(10) };
                        break;
                    case "INSERT":
                        entity = new DxfInsert
                        {
                            Position = r.Point(10),
                            ScaleX = r.Number(41, 1),
                            ScaleY = r.Number(42, 1),
                            ScaleZ = r.Number(43, 1),
                            Rotation = r.Number(50, 0)
                        };
                        break;
                    case "LWPOLYLINE":
                        var lw = new DxfPolyline { Closed = ((int)r.Number(70, 0) & 1) != 0 };
                        double elevation = r.Number(38, 0), x = 0;
                        foreach (var c in r.Codes)
                        {
                            if (c.Key == 10)
                            {
                                x = ToNumber(c.Value);
                            }
                            else if (c.Key == 20)
                            {
                                lw.Vertices.Add(new DxfPoint(x, ToNumber(c.Value), elevation));
                                lw.Bulges.Add(0);
                            }
                            else if (c.Key == 42 && lw.Bulges.Count > 0)
                            {
                                lw.Bulges[lw.Bulges.Count - 1] = ToNumber(c.Value);
                            }
                        }
                        entity = lw;
                        break;
                    case "POLYLINE":
                        // Its VERTEX records follow up to SEQEND; polyface and polygon meshes are left out.
                        int flags = (int)r.Number(70, 0);
                        open = new DxfPolyline { Closed = (flags & 1) != 0, Layer = r.Text(8) };
                        if ((flags & (16 | 64)) == 0)
                        {
                            drawing.Entities.Add(open);
                        }
                        break;
                    case "VERTEX":
                        if (open != null)
                        {
                            open.Vertices.Add(r.Point(10));
                            open.Bulges.Add(r.Number(42, 0));
                        }
                        break;
                    case "SEQEND":
                        open = null;
                        break;
                }
                if (entity != null)
                {
                    entity.Layer = r.Text(8);
                    drawing.Entities.Add(entity);
                }
            }
            return drawing;
        }

        /// <summary>
        /// Unicode escapes and the %% control codes of a text value.
        /// </summary>
        private static string DecodeText(string s)
        {
            s = Regex.Replace(s, @"\\U\+([0-9A-Fa-f]{4})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
            s = Regex.Replace(s, "%%[cC]", "φ");
            s = Regex.Replace(s, "%%[dD]", "°");
            s = Regex.Replace(s, "%%[pP]", "±");
            return s.Replace("%%%", "%");
        }

        /// <summary>
        /// MTEXT body without its formatting codes; \P becomes a line break.
        /// </summary>
        private static string DecodeMText(string s)
        {
            s = Regex.Replace(s, @"\\U\+([0-9A-Fa-f]{4})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
            s = s.Replace("\\P", "\n").Replace("\\~", " ");
            s = Regex.Replace(s, @"\\[ACcFfHhQTWpS][^;]*;", "");
            s = Regex.Replace(s, @"\\[LlOoKk]", "");
            return DecodeText(s.Replace("{", "").Replace("}", ""));
        }

        private static double ToNumber(string value)
        {
            return double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// One entity's group codes in file order.
        /// </summary>
        private class Record
        {
            public Record(string type)
            {
                Type = type;
            }

            public string Type { get; }
            public List<KeyValuePair<int, string>> Codes { get; } = new List<KeyValuePair<int, string>>();

            public string Text(int code)
            {
                return Codes.Where(c => c.Key == code).Select(c => c.Value).FirstOrDefault() ?? "";
            }

            public double Number(int code, double fallback)
            {
                string value = Codes.Where(c => c.Key == code).Select(c => c.Value).FirstOrDefault();
                return value == null ? fallback : ToNumber(value);
            }

            /// <summary>
            /// The point whose X has group code xCode (Y and Z follow at +10 and +20).
            /// </summary>
            public DxfPoint Point(int xCode)
            {
                return new DxfPoint(Number(xCode, 0), Number(xCode + 10, 0), Number(xCode + 20, 0));
            }
        }
    }
}
