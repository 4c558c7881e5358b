namespace ObnoRex.Common.Bim.RevitTools
{
    using Autodesk.Revit.DB;

    public static class JtTransaction
    {
        /// <summary>
        /// Lets the started transaction commit past warnings: they are deleted before Revit would
        /// stop to show them.
        /// </summary>
        public static void HandleError(this Transaction transaction)
        {
            FailureHandlingOptions options = transaction.GetFailureHandlingOptions();
            options.SetFailuresPreprocessor(new WarningsRemover());
            transaction.SetFailureHandlingOptions(options);
        }

        private class WarningsRemover : IFailuresPreprocessor
        {
            public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
            {
                failuresAccessor.DeleteAllWarnings();
                return FailureProcessingResult.Continue;
            }
        }
    }
}
