// Stand-in for the Revit host API (not Revit): a plain in-memory model. Per-view category visibility (drawing layers are categories).
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public partial class View
    {
        private readonly HashSet<ElementId> hiddenCategories = new HashSet<ElementId>();

        /// <summary>Hides or shows the category in this view; a change to the model, so inside a transaction.</summary>
        public void SetCategoryHidden(ElementId categoryId, bool hide)
        {
            Document.CheckModifiable();
            if (hide)
                hiddenCategories.Add(categoryId);
            else
                hiddenCategories.Remove(categoryId);
        }
    }
}
