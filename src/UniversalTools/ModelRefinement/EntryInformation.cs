/*
 * Reads parameter rows from an Excel sheet and writes them as shared text parameters onto model
 * elements. DoWork opens the SeleExcel window modelessly and registers an external event; the
 * window later raises that event, which runs SetValue inside a Revit API context. SetValue turns
 * each sheet row into a ParameterInformation. It picks target elements either by element name
 * alone or, when a room condition is given, through the rooms' bounding walls or the floors a
 * downward ray meets under each room. CreateParmValue then binds the parameter through
 * CreatShareParam where an element lacks it and sets the value through SetParamValue.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using ObnoRex.Common.Bim.Revit;
using ObnoRex.Common.Bim.Form;
using ObnoRex.Common.Bim.RevitTools;
using ObnoRex.RevitCommon;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using UniversalTools.ExtEvent;

namespace UniversalTools.ModelRefinement
{
    [Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class EntryInformation : YjBaseCommand
    {
        /// <summary>
        /// Kept from DoWork so that SetValue, run later by the external event, can read the
        /// window's checkbox and chosen file path.
        /// </summary>
        private SeleExcel seleExcel;

        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            JtCath.DeleteLog();
            // The event is registered before the window opens so the window's button has an event
            // to raise; DoWork returns at once while the window stays open.
            ExternalEventPro externalEvent = new ExternalEventPro(Doc, null);
            externalEvent.RegisterEvent();
            // The window receives this command instance and the event, so its button can point the
            // event at SetValue on this same instance.
            seleExcel = new SeleExcel(this, externalEvent)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            seleExcel.SetWinOwner();
            // Show rather than ShowDialog keeps the window modeless, so document changes happen
            // only when the external event runs SetValue, not inside this command.
            seleExcel.Show();
            return Result.Succeeded;
        }

        /// <summary>
        /// Runs as the external event's delegate, so it can open transactions on Doc. Rows come
        /// from the first worksheet, columns 1 to 4 (element name, parameter name, value,
        /// condition), starting at sheet row 3. Each row is handled in its own try block, and the
        /// final dialog reports how many rows wrote values, not how many elements.
        /// </summary>
        public void SetValue()
        {
            try
            {
                // When unchecked, Condition stays null for every row, so all rows take the
                // category-only branch; a blank condition cell reads as "空" and does the same.
                bool ischecked = seleExcel.Isck.IsChecked.Value;

                // Set only by the window's file dialog; with no file picked it is null, the
                // FileStream in GetExcelColumnValue throws, and the outer catch reports it.
                string path = seleExcel.filePath;

                //工作表编号
                int sheetIndex = 0;

                //列编号
                int categoryColumn = 1;

                int nameColumn = 2;

                int valueColumn = 3;

                int conditionColumn = 4;

                // All four columns are read independently; a blank cell reads as an empty string
                // in its place, so index i is the same sheet row in every list.
                List<string> categoryList = GetExcelColumnValue(path, sheetIndex, categoryColumn);

                List<string> nameList = GetExcelColumnValue(path, sheetIndex, nameColumn);

                List<string> valueList = GetExcelColumnValue(path, sheetIndex, valueColumn);

                List<string> ConditionList = GetExcelColumnValue(path, sheetIndex, conditionColumn);

                // Every list runs to the sheet's last used row, so all four have this count.
                int rowCount = categoryList.Count;

                List<ParameterInformation> VOList = new List<ParameterInformation>();

                for (int i = 0; i < rowCount; i++)
                {
                    // A row with a blank first column names no element and is left out.
                    if (categoryList[i] == "")
                    {
                        continue;
                    }
                    // Name and value are copied even when blank; Condition stays null unless the
                    // checkbox is on.
                    ParameterInformation vo = new ParameterInformation();
                    vo.Category = categoryList[i];
                    vo.Name = nameList[i];
                    vo.Vaule = valueList[i];
                    if (ischecked)
                    {
                        vo.Condition = ConditionList[i];
                    }
                    VOList.Add(vo);
                }
                // Collected once for all rows: every non-type element in the document, later
                // matched by name in the category-only branch.
                List<Element> elementsAll = new FilteredElementCollector(Doc).WhereElementIsNotElementType().ToList();
                int number = 0;
                foreach (ParameterInformation vo in VOList)
                {
                    try
                    {
                        string categoryCont = vo.Category;
                        string name = vo.Name;
                        string value = vo.Vaule;
                        // The marker 空 in the value cell means an empty value, so the parameter is
                        // set to an empty string rather than the row being skipped.
                        if (value == "空")
                        {
                            value = "";
                        }
                        //1.没有限制内容 只根据类别创建参数
                        if (string.IsNullOrEmpty(vo.Condition) || vo.Condition == "空")
                        {
                            // Matches on the element's Name, not on its Revit category; a row
                            // whose text matches no element is skipped without being counted.
                            List<Element> elemenntList = elementsAll.Where(x => x.Name.Equals(categoryCont) && x.Category != null).ToList();
                            if (elemenntList.Count == 0)
                            {
                                continue;
                            }
                            // The parameter is bound to the category of the first matched element
                            // only.
                            CreateParmValue(elemenntList, new List<Category>() { elemenntList.First().Category }, name, value);
                            number++;
                        }
                        else
                        {
                            //有限制内容的参数创建（房间）
                            Type[] types = new Type[] { typeof(SpatialElement) };
                            // Only rooms are kept (areas and MEP spaces are spatial elements too);
                            // rooms with zero area (unplaced or unbounded) are dropped so the
                            // boundary and ray queries below have a real location.
                            List<Room> roomList = JtFilter.GetFilter(Doc, types).OfType<Room>().Where(x => x.Area != 0).ToList();

                            string conditionCont = vo.Condition;
                            bool isAll = false;
                            // 全部 selects every matching wall or floor in the model and ignores
                            // rooms; any other text is a list of room names separated by 、, so
                            // 卧室、厨房 keeps the rooms whose JtRoom.GetName result is 卧室 or 厨房.
                            if (conditionCont == "全部")
                            {
                                isAll = true;
                            }
                            else
                            {
                                string[] conds = SplitName(conditionCont);
                                //筛选满足条件的房间
                                roomList = roomList.Where(x => conds.Contains(JtRoom.GetName(x))).ToList();
                            }
                            List<Element> matchedElements = new List<Element>();

                            //获取对应的墙构件
                            if (categoryCont.Contains("面层"))
                            {
                                //如果是全部构件就收集所有构件
                                Type[] types1 = new Type[] { typeof(Wall) };
                                if (isAll)
                                {
                                    // With 全部 this takes every wall in the model whose name equals
                                    // the category text, with no room check.
                                    List<Wall> walls = JtFilter.GetFilter(Doc, types1).Cast<Wall>().Where(x => x.Name.Equals(categoryCont) && x.Category != null).ToList();
                                    matchedElements.AddRange(walls.Cast<Element>().ToList());
                                }
                                else
                                {
                                    // For each selected room the wall lists returned by
                                    // JtRoom.GetBoundsIsWall are flattened and kept when their
                                    // name equals the category text.
                                    foreach (Room ro in roomList)
                                    {
                                        List<Wall> walls = new List<Wall>();
                                        JtRoom.GetBoundsIsWall(ro, Doc).ForEach(x => walls.AddRange(x));
                                        walls = walls.Where(x => x.Name.Equals(categoryCont)).ToList();
                                        if (walls.Count > 0)
                                        {
                                            matchedElements.AddRange(walls.Cast<Element>().ToList());
                                        }
                                    }
                                }
                            }
                            //获取建筑与结构的楼板
                            else if (categoryCont.Contains("建筑板"))
                            {
                                Type[] types1 = new Type[] { typeof(Floor) };
                                //如果是全部构件就收集所有构件
                                if (isAll)
                                {
                                    List<Floor> floors = JtFilter.GetFilter(Doc, types1).Cast<Floor>().Where(x => x.Name.Equals(categoryCont) && x.Category != null).ToList();
                                    matchedElements.AddRange(floors.Cast<Element>().ToList());
                                }
                                else
                                {
                                    // One floor per room, found by the downward ray in
                                    // GetFloorByRoom; rooms that share a floor add it only once.
                                    foreach (Room ro in roomList)
                                    {
                                        Floor floor = GetFloorByRoom(Doc, ro, false);
                                        if (floor != null && !matchedElements.Contains(floor))
                                        {
                                            matchedElements.Add(floor);
                                        }
                                    }
                                }
                            }
                            else if (categoryCont.Contains("结构板"))
                            {
                                Type[] types1 = new Type[] { typeof(Floor) };
                                if (isAll)
                                {
                                    List<Floor> floors = JtFilter.GetFilter(Doc, types1).Cast<Floor>().Where(x => x.Name.Equals(categoryCont) && x.Category != null).ToList();
                                    matchedElements.AddRange(floors.Cast<Element>().ToList());
                                }
                                else
                                {
                                    foreach (Room ro in roomList)
                                    {
                                        // true makes GetFloorByRoom accept the nearest floor whose
                                        // name contains 结构, otherwise the next nearest one.
                                        Floor floor = GetFloorByRoom(Doc, ro, true);
                                        if (floor != null && !matchedElements.Contains(floor))
                                        {
                                            matchedElements.Add(floor);
                                        }
                                    }
                                }
                            }
                            if (matchedElements.Count > 0)
                            {
                                //筛选名称匹配的构件
                                matchedElements = matchedElements.Where(x => x.Name.Equals(categoryCont) && x.Category != null).ToList();
                                if (matchedElements.Count == 0)
                                {
                                    continue;
                                }
                                CreateParmValue(matchedElements, new List<Category>() { matchedElements.First().Category }, name, value);
                                number++;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // After the message the loop goes on with the next row, so one failing row
                        // does not stop the rest.
                        ex.ShowExceptionMessage();
                        TaskDialog.Show("BIM信息录入", "信息读取失败，请将  D:Revitlog.txt 文件发送至管理员。");
                    }
                }
                TaskDialog.Show("BIM信息录入", "添加成功：" + number);
            }
            catch (Exception e)
            {
                // Reached when reading the sheet fails, for example a missing path or an
                // unreadable file; no rows are processed and no count is shown.
                e.ShowExceptionMessage();
            }
        }

        /// <summary>
        /// 房间获取其上下板
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="room"></param>
        /// <param name="structure"></param>
        /// <returns></returns>
        public static Floor GetFloorByRoom(Document Doc, Room room, bool structure)
        {
            // A start point is built from the room's point and a 500 mm value converted to feet,
            // and a ray is cast from it straight down, hitting only floors. Hits are ranked by
            // distance and the nearest one decides the result. If no ThreeD view is returned,
            // First throws.
            XYZ hightPoint = JtXYZ.UniteZ(room.GetPoint(), 500.0.MM2FOOT());
            View3D view3D = JtView.GetAllViews(Doc).Where(x => x.ViewType == ViewType.ThreeD).First() as View3D;
            ElementClassFilter elementFilter = new ElementClassFilter(typeof(Floor));
            // The intersector searches within the chosen 3D view, so it only finds floors that
            // view shows.
            ReferenceIntersector refIntersector = new ReferenceIntersector(elementFilter, FindReferenceTarget.Element, view3D);

            IList<ReferenceWithContext> refs = refIntersector.Find(hightPoint, XYZ.BasisZ.Negate());
            if (refs.Count.Equals(0))
            {
                return null;
            }
            else
            {
                Dictionary<ElementId, ReferenceWithContext> idContextDic = new Dictionary<ElementId, ReferenceWithContext>();
                Dictionary<ElementId, double> idDoubleDic = new Dictionary<ElementId, double>();
                foreach (ReferenceWithContext refer in refs)
                {
                    Element e = Doc.GetElement(refer.GetReference());
                    // Proximity is in feet and 304.8 turns it into millimetres, so a hit 0.4 mm
                    // away rounds to 0 and is skipped, while one 0.6 mm away rounds to 1 and is
                    // kept.
                    double distance = refer.Proximity * 304.8;
                    if (Math.Round(distance).Equals(0))
                    {
                        continue;
                    }
                    // The ray can hit one floor twice (top and bottom faces): keep its nearest hit.
                    if (idDoubleDic.TryGetValue(e.Id, out double nearest) && nearest <= refer.Proximity)
                    {
                        continue;
                    }
                    idDoubleDic[e.Id] = refer.Proximity;
                    idContextDic[e.Id] = refer;
                }
                if (idDoubleDic.Count.Equals(0))
                {
                    return null;
                }
                else
                {
                    // Re-ordering by distance puts the nearest floor first for the checks below.
                    idDoubleDic = idDoubleDic.OrderBy(entiy => entiy.Value).ToDictionary(pair => pair.Key, pair => pair.Value);
                    //idDoubleDic是根据距离长远排序后的id（升序）；
                    Floor atFloor;
                    if (structure)
                    {
                        // For the structural case the nearest floor must have 结构 in its name;
                        // otherwise it is dropped and the next nearest floor is returned without a
                        // name check, or null if none is left.
                        atFloor = Doc.GetElement(idDoubleDic.First().Key) as Floor;
                        if (!atFloor.Name.Contains("结构"))
                        {
                            idDoubleDic.Remove(idDoubleDic.First().Key);
                            if (idDoubleDic.Count == 0)
                            {
                                return null;
                            }
                            atFloor = Doc.GetElement(idDoubleDic.First().Key) as Floor;
                        }
                        return atFloor;
                    }
                    else
                    {
                        // For the architectural case only the nearest floor is considered: it is
                        // returned if its name contains 建筑, else null.
                        atFloor = Doc.GetElement(idDoubleDic.First().Key) as Floor;
                        if (!atFloor.Name.Contains("建筑"))
                        {
                            return null;
                        }
                        return atFloor;
                    }
                }
            }
        }

        /// <summary>
        /// 向构件集合中一次性加载多个参数
        /// </summary>
        /// <param name="elements">构件集合</param>
        /// <param name="elemCat">构件的类别</param>
        /// <param name="name">参数名称</param>
        /// <param name="value">参数值</param>
        /// <returns>添加成功返回true</returns>
        public bool CreateParmValue(List<Element> elements, List<Category> elemCat, string name, string value)
        {
            //生成私有参数文件目录
            string sharedParameterFile = @"D:\logPro.txt";
            // Revit reads shared parameter definitions from this fixed path, so an empty file is
            // created when it is missing; CreatShareParam then adds its group and definition to
            // it.
            if (System.IO.File.Exists(sharedParameterFile))
            {
            }
            else
            {
                System.IO.File.WriteAllLines(sharedParameterFile, new List<string>());
            }
            Autodesk.Revit.ApplicationServices.Application app = UIDoc.Application.Application;
            // This sets the application-wide shared parameters file, not a per-document setting.
            app.SharedParametersFilename = sharedParameterFile;
            // For each element one transaction creates and binds the parameter when needed, and a
            // second one sets the value after the first has committed; the group gathers them
            // under one name.
            using (TransactionGroup transGroup = new TransactionGroup(Doc, "项目参数"))
            {
                transGroup.Start();
                foreach (Element ele in elements)
                {
                    using (Transaction trans = new Transaction(Doc, "Transaction"))
                    {
                        trans.Start();
                        JtTransaction.HandleError(trans);
                        // GetParameters matches by name, so an element that already has any
                        // parameter with this name skips creation.
                        if (ele.GetParameters(name).Count == 0)
                        {
                            CreatShareParam(app, name, ParameterType.Text, true, BuiltInParameterGroup.PG_IDENTITY_DATA, elemCat);
                        }
                        trans.Commit();
                    }
                    using (Transaction trans1 = new Transaction(Doc, "Transaction"))
                    {
                        trans1.Start();
                        JtTransaction.HandleError(trans1);
                        SetParamValue(name, value, ele);
                        trans1.Commit();
                    }
                }
                transGroup.Commit();
            }
            // Returns true in every case; failures inside the helpers are reported by their own
            // dialogs.
            return true;
        }

        /// <summary>
        /// 新建共享参数
        /// </summary>
        /// <param name="application"></param>
        /// <param name="parameterName">参数名称</param>
        /// <param name="parameterType">参数类型</param>
        /// <param name="canModify">是否可修改</param>
        /// <param name="parameterGroup">参数组类别</param>
        /// <param name="categories">绑定类别组</param>
        /// <returns>成功返回true</returns>
        public bool CreatShareParam(Autodesk.Revit.ApplicationServices.Application application, string parameterName, ParameterType parameterType,
            bool canModify, BuiltInParameterGroup parameterGroup, List<Category> categories)
        {
            // Returns false only when a category does not allow bound parameters; every other
            // path, including caught exceptions, returns true.
            try
            {
                DefinitionFile myDefinitionFile = application.OpenSharedParameterFile();
                foreach (Category c in categories)
                {
                    if (!c.AllowsBoundParameters)
                        return false;
                }

                //创建参数组
                DefinitionGroup myDefinitionGroup;
                // If creating the group throws, the group is looked up by the same name instead,
                // so repeated runs reuse it; the definition below follows the same pattern.
                try
                {
                    myDefinitionGroup = myDefinitionFile.Groups.Create("共享参数组");
                }
                catch (Exception)
                {
                    myDefinitionGroup = myDefinitionFile.Groups["共享参数组"];
                }
                if (myDefinitionGroup == null)
                    return true;

                //参数创建选项
                ExternalDefinitionCreationOptions externalDefinitionCreationOptions =
                    new ExternalDefinitionCreationOptions(parameterName, parameterType);
                externalDefinitionCreationOptions.UserModifiable = canModify;

                Definition definition;
                try
                {
                    definition = myDefinitionGroup.Definitions.Create(externalDefinitionCreationOptions);
                }
                catch (Exception)
                {
                    definition = myDefinitionGroup.Definitions[externalDefinitionCreationOptions.Name];

                }
                // An existing instance binding for this definition is extended with any missing
                // categories and re-inserted; otherwise a new instance binding over the given
                // categories is inserted under parameterGroup.
                InstanceBinding categoryBinding =
                    Doc.ParameterBindings[definition] as InstanceBinding;

                if (categoryBinding != null)//绑定类别不为空
                {
                    foreach (Category c in categories)
                    {
                        if (!categoryBinding.Categories.Contains(c))
                            categoryBinding.Categories.Insert(c);
                    }
                    Doc.ParameterBindings.ReInsert(definition,
                        categoryBinding);
                }
                else//绑定类别为空
                {
                    CategorySet CategorySet = application.Create.NewCategorySet();
                    foreach (Category c in categories)
                    {
                        CategorySet.Insert(c);
                    }
                    categoryBinding = application.Create.NewInstanceBinding(CategorySet);
                    Doc.ParameterBindings.Insert(definition,
                        categoryBinding, parameterGroup);
                }
            }
            catch (Exception e)
            {
                e.ShowExceptionMessage();
                return true;
            }
            return true;
        }

        /// <summary>
        /// 给构件赋值存储类型，包括功能、安装高度、尺寸
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="parameterValue"></param>
        /// <param name="element"></param>
        /// <returns></returns>
        public void SetParamValue(string parameterName, string parameterValue, Element element)
        {
            // Uses the first parameter with that name. If the element has none, First throws and
            // the catch shows the name and element id; a read-only parameter is left unchanged
            // without any message.
            try
            {
                if (element.GetParameters(parameterName).First() != null && !element.GetParameters(parameterName).First().IsReadOnly)
                {
                    element.GetParameters(parameterName).First().Set(parameterValue);
                }
            }
            catch (Exception)
            {
                TaskDialog.Show("Set Parameter Value Error", "不存在该参数：" + parameterName + "\n" + element.Id);

            }
        }

        public void SetNewValue()
        {
        }

        /// <summary>
        /// 读取excel某一列全部单元格内容
        /// </summary>
        /// <param name="path">XLS表格的路径</param>
        /// <param name="sheetIndex">工作表编号(第几个工作表)</param>
        /// <param name="columnIndex">该列的列号</param>
        /// <returns></returns>
        private static List<string> GetExcelColumnValue(string path, int sheetIndex, int columnIndex)
        {
            // Reads from sheet row 3 to the last used row of the whole sheet, so every column read
            // from the same sheet gives a list of the same length; rows 1 and 2 are not read and
            // an empty cell adds an empty string.
            List<string> propertyList = new List<string>();

            // The file is opened read-only and the stream is disposed in finally even when loading
            // fails; each column call opens the file again.
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            OfficeOpenXml.ExcelPackage package = null;
            OfficeOpenXml.ExcelWorksheet sheet = null;
            try
            {
                //重点代码
                package = new OfficeOpenXml.ExcelPackage(fs);
                package.Compatibility.IsWorksheets1Based = false;
                sheet = package.Workbook.Worksheets[sheetIndex];
                for (int line = 3; line <= sheet.Dimension.End.Row; line++)
                {
                    OfficeOpenXml.ExcelRange cell = sheet.Cells[line, columnIndex];
                    if (cell != null && cell.Value != null)
                        propertyList.Add(cell.Value.ToString());
                    else
                        propertyList.Add("");
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                sheet?.Dispose();
                package?.Dispose();
                fs.Dispose();
            }

            return propertyList;
        }

        public string[] SplitName(string condition)
        {
            // Splits on the enumeration comma 、, so A、B gives A and B; spaces are kept, so A、 B
            // gives a second name with a leading space that will not equal a room named B.
            string[] splitlist = condition.Split('、');
            return splitlist;
        }
    }
}
