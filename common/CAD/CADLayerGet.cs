using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ObnoRex.Common.Entity.CAD;

namespace ObnoRex.CADMonomer
{
    /// <summary>
    /// Hides and shows layers of imported drawings in a view.
    /// </summary>
    public static class CADLayerGet
    {
        /// <summary>
        /// Hides one drawing layer (the layer's category) in the view, in its own transaction.
        /// </summary>
        public static void HideLayer(Document doc, Category layer, View view)
        {
            SetHidden(doc, view, new List<Category> { layer }, true);
        }

        /// <summary>
        /// Shows again the layers of the given entities (null entries are skipped).
        /// </summary>
        public static void ShowLayerAll(Document doc, View view, List<LayerEntity> layers)
        {
            SetHidden(doc, view, layers.Where(x => x != null).Select(x => x.CADCategory).ToList(), false);
        }

        private static void SetHidden(Document doc, View view, List<Category> layers, bool hide)
        {
            layers = layers.Where(x => x != null).ToList();
            if (view == null || layers.Count == 0)
            {
                return;
            }
            using (Transaction transaction = new Transaction(doc, hide ? "隐藏图层" : "显示图层"))
            {
                transaction.Start();
                foreach (Category layer in layers)
                {
                    view.SetCategoryHidden(layer.Id, hide);
                }
                transaction.Commit();
            }
        }
    }
}
