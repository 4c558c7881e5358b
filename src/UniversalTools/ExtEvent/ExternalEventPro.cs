/*
 * An external event handler whose Execute fetches the active UI document and then returns without
 * doing anything more.
 */
using Autodesk.Revit.DB;
using ObnoRex.RevitCommon.ExternalEventHelper;

namespace UniversalTools.ExtEvent
{
    public class ExternalEventPro : ExternalEventHandlerBase
    {
        /// <summary>
        /// 设置一个新的ExternalEvent处理实体
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="tempdata"></param>
        public ExternalEventPro(Document doc, BimTempData tempdata) : base(doc, tempdata)
        {
        }

        /// <summary>
        /// 执行事件，控制修改模型操作
        /// </summary>
        public override void Execute()
        {
            var uidoc = base.UiApp.ActiveUIDocument;
            if (uidoc == null)
                return;
        }
    }
}
