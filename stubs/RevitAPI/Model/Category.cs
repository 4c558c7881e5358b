// Stand-in for the Revit host API (not Revit): a plain in-memory model.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum CategoryType { Model, Annotation }

    public partial class Category
    {
        internal Category(ElementId id, string name, CategoryType type)
        {
            Id = id;
            Name = name;
            CategoryType = type;
        }

        public ElementId Id { get; }

        public string Name { get; }

        public CategoryType CategoryType { get; }

        public bool AllowsBoundParameters => CategoryType == CategoryType.Model;

        public override bool Equals(object obj) => obj is Category c && c.Id == Id;

        public override int GetHashCode() => Id.IntegerValue;
    }

    /// <summary>The categories of one document: every BuiltInCategory member.</summary>
    public partial class Categories : IEnumerable<Category>
    {
        private static readonly Dictionary<BuiltInCategory, string> names = new Dictionary<BuiltInCategory, string>
        {
            { BuiltInCategory.OST_CableTray, "Cable Trays" },
            { BuiltInCategory.OST_Doors, "Doors" },
            { BuiltInCategory.OST_DuctCurves, "Ducts" },
            { BuiltInCategory.OST_Floors, "Floors" },
            { BuiltInCategory.OST_GenericModel, "Generic Models" },
            { BuiltInCategory.OST_Levels, "Levels" },
            { BuiltInCategory.OST_Materials, "Materials" },
            { BuiltInCategory.OST_PipeCurves, "Pipes" },
            { BuiltInCategory.OST_SectionBox, "Section Boxes" },
            { BuiltInCategory.OST_SpecialityEquipment, "Specialty Equipment" },
            { BuiltInCategory.OST_StructuralColumns, "Structural Columns" },
            { BuiltInCategory.OST_StructuralFraming, "Structural Framing" },
            { BuiltInCategory.OST_Views, "Views" },
            { BuiltInCategory.OST_Walls, "Walls" },
            { BuiltInCategory.OST_Windows, "Windows" },
        };

        private static readonly BuiltInCategory[] notModel =
        {
            BuiltInCategory.OST_Levels, BuiltInCategory.OST_Materials, BuiltInCategory.OST_SectionBox, BuiltInCategory.OST_Views
        };

        /// <summary>The categories every document shares.</summary>
        internal static readonly Categories Standard = new Categories();

        private readonly Dictionary<BuiltInCategory, Category> items = new Dictionary<BuiltInCategory, Category>();

        internal Categories()
        {
            // Every BuiltInCategory member becomes a category, unlike Revit, whose document
            // categories are only its top-level ones.
            foreach (BuiltInCategory bic in Enum.GetValues(typeof(BuiltInCategory)))
            {
                if (bic == BuiltInCategory.INVALID)
                    continue;
                string name = names.TryGetValue(bic, out string n) ? n : bic.ToString().Substring(4);
                items[bic] = new Category(new ElementId(bic), name, notModel.Contains(bic) ? CategoryType.Annotation : CategoryType.Model);
            }
        }

        public Category get_Item(BuiltInCategory category) => items.TryGetValue(category, out Category c) ? c : null;

        public IEnumerator<Category> GetEnumerator() => items.Values.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class CategorySet : IEnumerable<Category>
    {
        private readonly List<Category> items = new List<Category>();

        public bool Insert(Category category)
        {
            if (Contains(category))
                return false;
            items.Add(category);
            return true;
        }

        internal bool Contains(Category category) => items.Any(c => c.Id == category.Id);

        public IEnumerator<Category> GetEnumerator() => items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class Settings
    {
        /// <summary>
        /// All documents share one Categories object in this stub, while in Revit each document has
        /// its own.
        /// </summary>
        public Categories Categories => Categories.Standard;
    }
}
