/*
 * Holds one entry with a key, a name, an integer ID and a selection flag, each a property over its
 * own private field with no checks or change notification.
 */
namespace UniversalTools.FenroTor
{
    public class NativeDataInfo
    {
        private string key;
        /// <summary>
        /// 规范类型属性
        /// </summary>
        public string Key
        {
            get { return key; }
            set { key = value; }
        }
        private string name;
        /// <summary>
        /// 规范名称
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        private int id;
        /// <summary>
        /// ID
        /// </summary>
        public int ID
        {
            get { return id; }
            set { id = value; }
        }
        /// <summary>
        /// Defaults to false; setting it raises no event, so bound views do not refresh on their
        /// own.
        /// </summary>
        private bool isSelect;
        /// <summary>
        /// 选择
        /// </summary>
        public bool IsSelect
        {
            get { return isSelect; }
            set { isSelect = value; }
        }
    }
}
