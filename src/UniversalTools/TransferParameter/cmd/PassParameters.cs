/*
 * Revit command that copies parameters from a chosen family file into the family document open in
 * Revit. DoWork registers an external event and shows the SelectionFile window modeless, passing
 * this command. SetValue gets the source through ReadValue, which opens the file named in the
 * window's filePath. It adds each source parameter to this.Doc with the source's name, group, type
 * and instance flag, and takes values from the source's current type. The source opens in the
 * background and closes without saving when SetValue ends.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ObnoRex.Common.Bim.RevitTools;
using ObnoRex.Common.Bim.Revit;
using UniversalTools.ExtEvent;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using UniversalTools.TransferParameter.form;

namespace UniversalTools.TransferParameter.cmd
{
    [Transaction(TransactionMode.Manual)]
    public class PassParameters : YjBaseCommand
    {
        /// <summary>
        /// Kept so SetValue can read filePath and close the window when it is done.
        /// </summary>
        private UniversalTools.TransferParameter.form.SelectionFile selectionFile;
        public override Autodesk.Revit.UI.Result DoWork(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            JtCath.DeleteLog(null);
            ExternalEventPro externalEvent = new ExternalEventPro(Doc, null);
            externalEvent.RegisterEvent();
            selectionFile = new SelectionFile(this, externalEvent);
            selectionFile.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ObnoRex.Common.Bim.Form.ParentWPFOwner.SetWinOwner(selectionFile);
            selectionFile.Show();
            return Autodesk.Revit.UI.Result.Succeeded;
        }
        public void SetValue()
        {
            Document sourceFamilyDoc = null;
            try
            {
                // this.Doc has to be a family document, since parameters are added through its
                // FamilyManager.
                FamilyManager currFamilyManager = this.Doc.FamilyManager;
                FamilyParameterSet familyParameterSet;
                FamilyType currType;
                // Opens the source file chosen in the window; it is closed again at the end.
                familyParameterSet = ReadValue(out currType, out sourceFamilyDoc);
                // Returning here leaves the selection window open; the source is still closed in
                // finally.
                if (currType == null)
                {
                    Autodesk.Revit.UI.TaskDialog.Show("Sunset Gallery", "目标族或当前族不存在族类型，请添加！");
                    return;
                }
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                stringBuilder.Append("成功添加:\n");
                foreach (FamilyParameter param in familyParameterSet)
                {
                    try
                    {
                        bool isInstance = param.IsInstance;
                        Definition definition = param.Definition;
                        string paraName = definition.Name;
                        BuiltInParameterGroup pgroup = definition.ParameterGroup;
                        ParameterType type = definition.ParameterType;
                        FamilyParameter famParam;
                        // Creation commits before the value is set, so if setting fails the new
                        // parameter stays without the source value and its name is not listed.
                        using (Transaction transCreate = new Transaction(this.Doc, "创建"))
                        {
                            transCreate.Start();
                            famParam = currFamilyManager.AddParameter(paraName, pgroup, type, isInstance);
                            transCreate.Commit();
                        }
                        using (Transaction transSet = new Transaction(this.Doc, "设置"))
                        {
                            transSet.Start();
                            // Only Length and Text values are copied; other types are added empty.
                            if (type == ParameterType.Length)
                            {
                                double douval = (double)currType.AsDouble(param);
                                currFamilyManager.Set(famParam, douval);
                            }
                            else if (type == ParameterType.Text)
                            {
                                string value = currType.AsString(param);
                                currFamilyManager.Set(famParam, value);
                            }
                            transSet.Commit();
                        }
                        stringBuilder.Append(paraName + "\n");
                    }
                    catch (Exception e)
                    {
                        // An error whose message contains "is already in use" skips the parameter
                        // with no message; any other error is shown and the loop goes on.
                        if (e.Message.Contains("is already in use"))
                        {
                            continue;
                        }
                        RevitShowMessage.ShowExceptionMessage(e);
                    }
                }
                // The window closes only when the loop has run through; an exception caught by the
                // outer handler leaves it open.
                this.selectionFile.Close();
                Autodesk.Revit.UI.TaskDialog.Show("Sunset Gallery", stringBuilder.ToString());
            }
            catch (Exception e)
            {
                RevitShowMessage.ShowExceptionMessage(e);
            }
            finally
            {
                // The source is only read, so it closes without saving.
                sourceFamilyDoc?.Close(false);
            }
        }
        /// <summary>
        /// Opens the file named by the window's filePath; the caller owns the returned document and
        /// must close it after it stops using the returned set and type.
        /// </summary>
        public FamilyParameterSet ReadValue(out FamilyType currType, out Document currFamilyDoc)
        {
            string familyFilePath = selectionFile.filePath;
            currFamilyDoc = this.commandData.Application.Application.OpenDocumentFile(familyFilePath);
            FamilyManager currFamilyManager = currFamilyDoc.FamilyManager;
            FamilyParameterSet currParameters = currFamilyManager.Parameters;
            currType = currFamilyManager.CurrentType;
            return currParameters;
        }
    }
}
