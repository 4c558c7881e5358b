// Stand-in for the Revit host API (not Revit): a plain in-memory model.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Family : Element
    {
        /// <summary>Model building: a family of the given category and name (add it with Document.AddElement).</summary>
        public Family(BuiltInCategory category, string name) : base(category, name) { }

        public Category FamilyCategory => Category;

        /// <summary>The family document this family was loaded from (made on EditFamily when none).</summary>
        internal Document Definition { get; set; }

        public ISet<ElementId> GetFamilySymbolIds()
        {
            var ids = new SortedSet<ElementId>();
            if (Document != null)
            {
                foreach (FamilySymbol s in Document.Elements.OfType<FamilySymbol>().Where(s => s.Family == this))
                    ids.Add(s.Id);
            }
            return ids;
        }
    }

    public partial class FamilySymbol : ElementType
    {
        /// <summary>Model building: a type of the family, named name (add it with Document.AddElement).</summary>
        public FamilySymbol(Family family, string name) : base(family.FamilyCategory != null ? (BuiltInCategory)family.FamilyCategory.Id.IntegerValue : BuiltInCategory.INVALID, name)
        {
            Family = family;
            if (family.FamilyCategory == null)
                Category = null;
        }

        public Family Family { get; }

        public bool IsActive { get; private set; }

        public void Activate()
        {
            Document?.CheckModifiable();
            IsActive = true;
        }

        internal override bool DependsOn(ElementId id) => Family.Id == id;

        /// <summary>Type names need only differ within the family.</summary>
        internal override bool SharesNamesWith(Element other) => other is FamilySymbol s && s.Family == Family;
    }

    public partial class FamilyInstance : Element
    {
        /// <summary>Model building: an instance of the symbol, in the symbol's category, at INSTANCE_ELEVATION_PARAM 0 (add it with Document.AddElement).</summary>
        public FamilyInstance(FamilySymbol symbol)
        {
            Category = symbol.Category;
            TypeId = symbol.Id;
            symbolRef = symbol;
            AddParameter(BuiltInParameter.INSTANCE_ELEVATION_PARAM, StorageType.Double, 0.0);
        }

        private FamilySymbol symbolRef;

        public FamilySymbol Symbol
        {
            get => Document?.GetElement(TypeId) as FamilySymbol ?? symbolRef;
            set => ChangeTypeId(value.Id);
        }

        /// <summary>An instance is named after its type.</summary>
        public override string Name
        {
            get => Symbol?.Name ?? "";
            set => throw new Autodesk.Revit.Exceptions.InvalidOperationException("An instance takes its type's name.");
        }

        internal override ElementId ChangeTypeId(ElementId typeId)
        {
            FamilySymbol symbol = Document?.GetElement(typeId) as FamilySymbol;
            if (symbol == null || symbol.Family != Symbol.Family && symbol.Category?.Id != Category?.Id)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The type " + typeId + " does not fit this instance.");
            symbolRef = symbol;
            return base.ChangeTypeId(typeId);
        }
    }

    public partial class ProjectInfo : Element
    {
        private ProjectInfo() { }
    }
}
