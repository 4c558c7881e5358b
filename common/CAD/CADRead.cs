using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using DwgReader;
using ObnoRex.Common.Entity.CAD;

namespace ObnoRex.CADMonomer
{
    /// <summary>
    /// Reads the drawing file behind an imported CAD element, layer by layer.
    /// </summary>
    public static class CADRead
    {
        /// <summary>
        /// The file of an imported or linked drawing, from its type: a link keeps its external file
        /// reference; an import keeps only the file's name, which is looked for beside the project.
        /// </summary>
        public static string GetCADPath(ElementId typeId, Document doc)
        {
            if (ExternalFileUtils.IsExternalFileReference(doc, typeId))
            {
                ExternalFileReference reference = ExternalFileUtils.GetExternalFileReference(doc, typeId);
                return ModelPathUtils.ConvertModelPathToUserVisiblePath(reference.GetAbsolutePath());
            }
            string name = doc.GetElement(typeId).Name;
            string folder = string.IsNullOrEmpty(doc.PathName) ? "" : Path.GetDirectoryName(doc.PathName);
            return Path.Combine(folder, name);
        }

        /// <summary>
        /// Adds to models one Model per requested layer (empty and repeated names are left out) with
        /// that layer's texts, curves and block references in drawing coordinates; other layers are
        /// not read. Layer names match regardless of case, as in CAD.
        /// </summary>
        public static void GetCADEntity(string path, ref List<Model> models, string[] layers)
        {
            if (!File.Exists(path) && !File.Exists(Path.ChangeExtension(path, ".dxf")))
            {
                throw new FileNotFoundException("CAD文件不存在：" + path, path);
            }
            DxfDrawing drawing = DxfDrawing.Open(path);
            if (models == null)
            {
                models = new List<Model>();
            }
            foreach (string layer in layers.Where(x => !string.IsNullOrEmpty(x)).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                Model model = new Model { LayerName = layer };
                foreach (DxfEntity entity in drawing.Entities.Where(x => string.Equals(x.Layer, layer, StringComparison.OrdinalIgnoreCase)))
                {
                    AddEntity(model, entity);
                }
                models.Add(model);
            }
        }

        private static void AddEntity(Model model, DxfEntity entity)
        {
            switch (entity)
            {
                case DxfText text:
                    model.CADTextTags.Add(new CADTextTag { Text = text.Text, Location = ToPoint(text.Position) });
                    break;
                case DxfLine line:
                    model.CADModels.Add(new CADModel { StartPoint = ToPoint(line.Start), EndPoint = ToPoint(line.End) });
                    break;
                case DxfArc arc:
                    double start = arc.StartAngle * Math.PI / 180;
                    double end = arc.EndAngle * Math.PI / 180;
                    if (end <= start)
                    {
                        end += 2 * Math.PI;
                    }
                    model.CADModels.Add(new CADModel
                    {
                        StartPoint = OnCircle(arc, start),
                        EndPoint = OnCircle(arc, end),
                        MidPoint = OnCircle(arc, (start + end) / 2)
                    });
                    break;
                case DxfPolyline polyline:
                    int count = polyline.Closed ? polyline.Vertices.Count : polyline.Vertices.Count - 1;
                    for (int i = 0; i < count; i++)
                    {
                        model.CADModels.Add(Segment(polyline.Vertices[i], polyline.Vertices[(i + 1) % polyline.Vertices.Count], polyline.Bulges[i]));
                    }
                    break;
                case DxfInsert block:
                    model.Block_Bases.Add(new Block_Base
                    {
                        location = ToPoint(block.Position),
                        Proportion_X = block.ScaleX,
                        Proportion_Y = block.ScaleY,
                        Proportion_Z = block.ScaleZ,
                        Rotation = block.Rotation * Math.PI / 180
                    });
                    break;
            }
        }

        /// <summary>
        /// A polyline segment; a bulge makes it an arc whose middle lies the sagitta off the chord's midpoint.
        /// </summary>
        private static CADModel Segment(DxfPoint a, DxfPoint b, double bulge)
        {
            CADModel model = new CADModel { StartPoint = ToPoint(a), EndPoint = ToPoint(b) };
            if (bulge != 0)
            {
                // With a positive bulge the arc turns counter-clockwise, so its middle lies right of a->b.
                double sagitta = bulge / 2;
                model.MidPoint = new CADPoint((a.X + b.X) / 2 + sagitta * (b.Y - a.Y), (a.Y + b.Y) / 2 - sagitta * (b.X - a.X), (a.Z + b.Z) / 2);
            }
            return model;
        }

        private static CADPoint OnCircle(DxfArc arc, double angle)
        {
            return new CADPoint(arc.Center.X + arc.Radius * Math.Cos(angle), arc.Center.Y + arc.Radius * Math.Sin(angle), arc.Center.Z);
        }

        private static CADPoint ToPoint(DxfPoint point)
        {
            return new CADPoint(point.X, point.Y, point.Z);
        }
    }
}
