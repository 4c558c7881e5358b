namespace ObnoRex.Common.Bim.RevitTools
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;

    public static class JtFilter
    {
        /// <summary>The elements of the document that are of any of the classes (subclasses included).</summary>
        public static List<Element> GetFilter(this Document doc, params Type[] types)
        {
            return types.SelectMany(type => new FilteredElementCollector(doc).OfClass(type))
                .GroupBy(e => e.Id.IntegerValue).Select(g => g.First()).ToList();
        }

        /// <summary>The elements of the class and category, in the whole document or only those seen in the view.</summary>
        public static List<T> GetElementsByClassAndCategory<T>(Document doc, BuiltInCategory category, View view = null) where T : Element
        {
            FilteredElementCollector collector = view == null ? new FilteredElementCollector(doc) : new FilteredElementCollector(doc, view.Id);
            return collector.OfClass(typeof(T)).OfCategory(category).Cast<T>().ToList();
        }
    }

    public static class JtView
    {
        public static List<View> GetAllViews(Document doc) => new FilteredElementCollector(doc).OfClass(typeof(View)).Cast<View>().ToList();

        /// <summary>The plan view for the view: the view itself when it is a plan, else a plan of its level, else the view.</summary>
        public static View GetViewPlanFilter(View view, Document doc)
        {
            if (view is ViewPlan || view.GenLevel == null)
                return view;
            ElementId levelId = view.GenLevel.Id;
            ViewPlan plan = new FilteredElementCollector(doc).OfClass(typeof(ViewPlan)).Cast<ViewPlan>()
                .FirstOrDefault(v => v.GenLevel != null && v.GenLevel.Id == levelId);
            return plan ?? view;
        }
    }

    public static class JtRoom
    {
        /// <summary>The room's name.</summary>
        public static string GetName(Room room) => room.Name;

        /// <summary>The room's location point.</summary>
        public static XYZ GetPoint(this Room room) => ((LocationPoint)room.Location).Point;

        /// <summary>The walls bounding the room, one list per boundary loop.</summary>
        public static List<List<Wall>> GetBoundsIsWall(Room room, Document doc)
        {
            var loops = new List<List<Wall>>();
            foreach (IList<BoundarySegment> loop in room.GetBoundarySegments(new SpatialElementBoundaryOptions()))
                loops.Add(loop.Select(s => doc.GetElement(s.ElementId)).OfType<Wall>().ToList());
            return loops;
        }
    }

    public static class JtFamily
    {
        /// <summary>The family of that name in the document, loaded from the file first when it is not there yet.</summary>
        public static Family Load(Document doc, string familyName, string path)
        {
            Family family = new FilteredElementCollector(doc).OfClass(typeof(Family)).Cast<Family>().FirstOrDefault(f => f.Name == familyName);
            if (family != null)
                return family;
            using (Transaction transaction = new Transaction(doc, "载入族"))
            {
                transaction.Start();
                if (!doc.LoadFamily(path, out family))
                {
                    transaction.RollBack();
                    throw new InvalidOperationException("族载入失败：" + path);
                }
                transaction.Commit();
            }
            return family;
        }
    }

    public static class JtText
    {
        /// <summary>The text type of that name, made as a copy of the first text type when the document has none.</summary>
        public static TextNoteType GetTextNoteType(Document doc, string name)
        {
            List<TextNoteType> types = new FilteredElementCollector(doc).OfClass(typeof(TextNoteType)).Cast<TextNoteType>().ToList();
            TextNoteType type = types.FirstOrDefault(t => t.Name == name);
            if (type != null || types.Count == 0)
                return type;
            using (Transaction transaction = new Transaction(doc, "创建文字类型"))
            {
                transaction.Start();
                type = (TextNoteType)types[0].Duplicate(name);
                transaction.Commit();
            }
            return type;
        }
    }
}
