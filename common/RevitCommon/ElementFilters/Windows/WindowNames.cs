namespace ObnoRex.RevitCommon.ElementFilters.Windows
{
    /// <summary>Type names of the standard windows (C = window, then width and height codes).</summary>
    public static class WindowNames
    {
        public const string Window1515 = "C1515";
        public const string Window21019 = "C21019";
        public const string Window21015 = "C21015";
    }
}
