/*
 * Shows beam rows in a grid and turns button clicks into Revit work run through one shared
 * external event. On load it triggers covertType.BemaTypeDate and binds the grid to a copy of the
 * customers list. The generate button reads each row's displayed text into tableInfos_Create, then
 * triggers covertType.CreateSymbol; the load button triggers covertType.LoadFamily. Every handler
 * uses the same order: clear the delegate, assign a covertType method, then trigger. GetCell,
 * GetRow and GetVisualChild find realized row and cell containers in the grid's visual tree.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using ObnoRex.Common.Util;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using UniversalTools.ChartConversionType.cmd;
using UniversalTools.ChartConversionType.enity;
using UniversalTools.ExtEvent;
using Window = System.Windows.Window;

namespace UniversalTools.ChartConversionType.form
{
    /// <summary>
    /// CovertForm.xaml 的交互逻辑
    /// </summary>
    public partial class CovertForm : Window
    {
        /// <summary>
        /// One event object that every handler reuses; the covertType method assigned to it just
        /// before triggering decides what runs.
        /// </summary>
        private ExternalEventPro externalEvent;
        private CovertType covertType;

        /// <summary>
        /// Grid source, filled once in Window_Loaded, so later changes to customers do not reach
        /// the grid.
        /// </summary>
        ObservableCollection<Customer> beamLists = new ObservableCollection<Customer>();

        /// <summary>
        /// 表里实际实例的fram类型
        /// </summary>
        public List<TableInfo> tableInfos_Create = new List<TableInfo>();

        public List<Customer> customers = new List<Customer>();
        public CovertForm(ExternalEventPro externalEvent, CovertType covertType)
        {
            InitializeComponent();
            this.externalEvent = externalEvent;
            this.covertType = covertType;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Reset and set to BemaTypeDate before triggering, because the same event object also
            // carries CreateSymbol and LoadFamily.
            externalEvent.ClearExecutedDelegate();
            externalEvent.ExecutedDelegate = covertType.BemaTypeDate;
            externalEvent.TriggerExecute();
            // Copies whatever customers holds at this point into the bound collection; an empty
            // list leaves the grid empty.
            foreach (var item in customers)
            {
                beamLists.Add(item);
            }
            DG.DataContext = beamLists;
        }
        // 生成梁标注
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reads the displayed cell text rather than the bound Customer objects. Rows are
                // not virtualized, so every row is realized; a cell in edit mode is not a
                // TextBlock, so its string stays "".
                for (int i = 0; i < DG.Items.Count; i++)
                {
                    // A row that throws is reported and skipped; the loop continues and
                    // CreateSymbol is still triggered afterwards.
                    try
                    {
                        string beamNum = "";
                        string beamSize = "";
                        string beamModel = "";
                        // Columns are read by position: 0 is the number, 1 the size and 2 the
                        // model, so reordering the grid's columns changes which TableInfo field
                        // gets which text.
                        TextBlock numCell = this.DG.Columns[0].GetCellContent(DG.Items[i]) as TextBlock;
                        if (numCell != null)
                        {
                            beamNum = numCell.Text;
                        }
                        TextBlock sizeCell = this.DG.Columns[1].GetCellContent(DG.Items[i]) as TextBlock;
                        if (sizeCell != null)
                        {
                            beamSize = sizeCell.Text;
                        }
                        TextBlock modelCell = this.DG.Columns[2].GetCellContent(DG.Items[i]) as TextBlock;
                        if (modelCell != null)
                        {
                            beamModel = modelCell.Text;
                        }
                        TableInfo tableInfo = new TableInfo();
                        tableInfo.BeamNum = beamNum;
                        tableInfo.BeamSize = beamSize;
                        if (beamModel != "" || beamModel != null)
                        {
                            tableInfo.BeamModel = beamModel;
                        }
                        // Each row adds one entry in grid order; this method does not clear the
                        // list first.
                        tableInfos_Create.Add(tableInfo);
                    }
                    catch (Exception err)
                    {
                        ObnoRex.Common.Util.EvlaRix.ShowException(err);
                    }
                }

                // Triggered only after every row has been read, so the list is complete for this
                // click before CreateSymbol is requested.
                externalEvent.ClearExecutedDelegate();
                externalEvent.ExecutedDelegate = covertType.CreateSymbol;
                externalEvent.TriggerExecute();
            }
            catch (Exception err)
            {
                ObnoRex.Common.Util.EvlaRix.ShowException(err);
            }
        }

        // 加载族文件
        private void Button_LoadFamily(object sender, RoutedEventArgs e)
        {
            externalEvent.ClearExecutedDelegate();
            externalEvent.ExecutedDelegate = covertType.LoadFamily;
            externalEvent.TriggerExecute();
        }

        /// <summary>
        /// Returns the cell at rowIndex and columnIndex, or null when no row container can be
        /// produced. It takes the first DataGridCellsPresenter under the row and asks it for the
        /// column's container; if that column is not realized, it scrolls the column into view and
        /// asks again.
        /// </summary>
        public DataGridCell GetCell(DataGrid dataGrid, int rowIndex, int columnIndex)
        {
            var row = GetRow(dataGrid, rowIndex);
            if (row != null)
            {
                var cp = this.GetVisualChild<DataGridCellsPresenter>(row);
                var cell = (DataGridCell)cp.ItemContainerGenerator
                .ContainerFromIndex(columnIndex);

                if (cell == null)
                {
                    dataGrid.ScrollIntoView(row.Item, dataGrid.Columns[columnIndex]);
                    cell = (DataGridCell)cp.ItemContainerGenerator.ContainerFromIndex(columnIndex);
                }
                return cell;
            }
            return null;
        }
        /// <summary>
        /// Depth-first search below parent that returns the first descendant of type T, or null if
        /// there is none. The parent itself is not tested, and each child's whole subtree is
        /// searched before its next sibling.
        /// </summary>
        public T GetVisualChild<T>(System.Windows.Media.Visual parent) where T : System.Windows.Media.Visual
        {
            T child = null;
            // 获取可视化子节点数量 
            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                // 获取第i个可视化子节点  
                System.Windows.Media.Visual v = (System.Windows.Media.Visual)VisualTreeHelper.GetChild(parent, i);

                child = v as T;
                if (child == null)
                {
                    // 若第i个可视化子节点不是T类型  
                    // 进一步查询第i个可视化子节点下的可视化子节点  
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }
        public DataGridRow GetRow(DataGrid dataGrid, int rowIndex)
        {
            // With row virtualization, off-screen rows have no container yet. Scrolling to the row
            // and then forcing layout generates it, then the lookup is retried.
            var Row = (DataGridRow)dataGrid.ItemContainerGenerator
                .ContainerFromIndex(rowIndex);
            if (Row == null)
            {
                // rowIndex must be a valid index into Items, or this indexer throws.
                dataGrid.ScrollIntoView(dataGrid.Items[rowIndex]);
                dataGrid.UpdateLayout();
                Row = (DataGridRow)dataGrid.ItemContainerGenerator
                .ContainerFromIndex(rowIndex);
            }
            return Row;
        }
    }
}
