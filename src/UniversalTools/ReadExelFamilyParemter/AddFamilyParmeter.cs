/*
 * Adds a fixed set of 28 text parameters, each with a starting value, to the family document that
 * is open. It works in three separate transactions. The first creates a family type named after
 * the document's file. The second adds the parameters and writes their values into the current
 * type. The third reorders the family's parameters. A failure whose message contains "is already
 * in use" is reported as a family that already has the parameter group and returns Failed. Any
 * other failure is shown to the user, and the command then still returns Succeeded.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Microsoft.Win32;

using ObnoRex.Common.Bim.Revit;
using ObnoRex.Common.Bim.RevitTools;
using UniversalTools.ExtEvent;
using UniversalTools.ReadExelCreateSymbol.form;
using Window = System.Windows.Window;

namespace UniversalTools.ReadExelFamilyParemter
{
    [Transaction(TransactionMode.Manual)]
    public class AddFamilyParmeter : YjBaseCommand
    {
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                // Each key becomes a parameter name and each value its starting value, added in
                // this insertion order. Entries whose value is a single space are set to that
                // space, not left unset.
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("物资编码", " ");
                param.Add("资产归属部门", "示例资产管理处");
                param.Add("构件名称", "设备名称");
                param.Add("专业类别", "专用通信");
                param.Add("系统类别", " ");
                param.Add("系统编号", " ");
                param.Add("规格、型号", " ");
                param.Add("长", " ");
                param.Add("宽", " ");
                param.Add("高", " ");
                param.Add("重量", " ");
                param.Add("设备组成", "机壳 + PCB板等电子器件");
                param.Add("主要参数", " ");
                param.Add("材质信息", "PCB复合");
                param.Add("使用寿命", "10年");
                param.Add("生产厂家", "示例设备厂商");
                param.Add("空间位置", " ");
                param.Add("安装时间", "2019/5/10");
                param.Add("设备供货商", "示例设备厂商");
                param.Add("施工单位", "示例施工企业");
                param.Add("监理单位", "示例监理机构");
                param.Add("移交时间", "2019年");
                param.Add("验收时间", " ");
                param.Add("二维码", " ");
                param.Add("元件清单链接", " ");
                param.Add("图纸链接", " ");
                param.Add("文档链接", " ");
                param.Add("其他", "其他");
                var familyManager = Doc.FamilyManager;
                using (Transaction transaction = new Transaction(Doc, "创建族类型"))
                {
                    transaction.Start();
                    JtTransaction.HandleError(transaction);
                    // The type name is the document's file name without its extension, so
                    // "D:\\lib\\Switch.rfa" gives "Switch". NewType also makes the new type
                    // current, so the later Set calls write into it.
                    familyManager.NewType(Path.GetFileNameWithoutExtension(Doc.PathName));
                    transaction.Commit();
                }
                // This snapshot holds the existing parameters in their current order. Each new
                // parameter is appended to it, so the reorder keeps the old ones first and puts
                // the new ones after them in dictionary order.
                var parameters = familyManager.GetParameters();
                using (Transaction transaction = new Transaction(Doc, "创建参数"))
                {
                    transaction.Start();
                    JtTransaction.HandleError(transaction);
                    foreach (var kp in param)
                    {
                        // The last argument, false, makes each one a type parameter rather than an
                        // instance parameter. All of them are text parameters in the data group.
                        var familyParameter =
                            familyManager.AddParameter(kp.Key, BuiltInParameterGroup.PG_DATA, ParameterType.Text, false);
                        parameters.Add(familyParameter);
                        familyManager.Set(familyParameter, kp.Value);
                    }
                    transaction.Commit();
                }



                // The reorder runs after the parameter transaction has committed, so the list
                // passed to it holds the parameters that now exist.
                using (Transaction transaction = new Transaction(Doc, "排序"))
                {
                    transaction.Start();
                    JtTransaction.HandleError(transaction);
                    familyManager.ReorderParameters(parameters);
                    transaction.Commit();
                }

                TaskDialog.Show("R3族参数", "参数添加成功！");
            }
            catch (Exception ex)
            {
                // The type transaction commits on its own. If a later step throws, the type
                // created by the first transaction stays in the family.
                if (RevitShowMessage.ExceptionMessage(ex).Contains("is already in use"))
                {
                    TaskDialog.Show("R3族参数", "该族已创建参数组，请读取数据文件！");
                    return Result.Failed;
                }
                else
                {
                    // This branch shows the full exception and then a general failure notice.
                    // Control then reaches the final return, which reports Succeeded.
                    RevitShowMessage.ShowExceptionMessage(ex, null);
                    TaskDialog.Show("R3族参数", "创建项目参数失败，请联系客服！");
                }
            }

            return Result.Succeeded;
        }
    }
}
