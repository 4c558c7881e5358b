/*
 * Runs the tag-placing window: on creation it fills a combo box with the names of every family
 * type in the document containing "车位吊牌" and stays above other windows. Its button passes the
 * command's CreateCard to the external event, so the placement runs in Revit's API context and not
 * on the window's click handler.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CreateGarageCard.extEvent;
using ObnoRex.Common.Util;

namespace CreateGarageCard.form
{
    /// <summary>
    /// createGarageCardForm.xaml 的交互逻辑
    /// </summary>
    public partial class createGarageCardForm : Window
    {
        createGarageCardcmd createCardcmd = null;

        private CreateCardExtEvent ExtEvent = null;

        private UIDocument UIDoc;

        private Document Doc;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="UIDoc"></param>
        /// <param name="Ext_Event"></param>
        /// <param name="createCard_cmd"></param>
        public createGarageCardForm(UIDocument UIDoc, CreateCardExtEvent Ext_Event, createGarageCardcmd createCard_cmd)
        {
            InitializeComponent();
            this.createCardcmd = createCard_cmd;
            this.ExtEvent = Ext_Event;
            this.UIDoc = UIDoc;
            this.Doc = UIDoc.Document;
            Topmost = true;
            load();
        }

        /// <summary>
        /// 初始
        /// </summary>
        private void load()
        {
            // Names are matched across all families; CreateCard resolves the chosen name with
            // First over every family symbol, so if two families share a type name, the first one
            // found is used.
            List<FamilySymbol> fmls = new FilteredElementCollector(Doc).OfClass(typeof(FamilySymbol)).Where(x => x.Name.Contains("车位吊牌")).Cast<FamilySymbol>().ToList();//过滤出车位吊牌类型
            var chooseTypeNames = fmls.ConvertAll(x => x.Name);
            cmb_ChooseCard.ItemsSource = chooseTypeNames;
            cmb_ChooseCard.SelectedIndex = 0;
        }

        /// <summary>
        /// 自动生成吊牌
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {

            ExtEvent.ClearExecutedDelegate();
            // CreateCard is queued, not called, and reads the combo box selection only when the
            // event runs.
            ExtEvent.ExecutedDelegate = createCardcmd.CreateCard;
            ExtEvent.TriggerExecute();
        }
    }
}
