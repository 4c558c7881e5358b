// Stand-in for the Revit host API (not Revit): a plain in-memory model.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public enum FailureProcessingResult { Continue, ProceedWithRollBack }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public partial class FailureHandlingOptions
    {
        private IFailuresPreprocessor preprocessor;

        internal FailureHandlingOptions Copy() => (FailureHandlingOptions)MemberwiseClone();

        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor failuresPreprocessor)
        {
            preprocessor = failuresPreprocessor;
            return this;
        }

        internal IFailuresPreprocessor GetFailuresPreprocessor() => preprocessor;
    }

    /// <summary>The warnings the transaction being committed posted.</summary>
    public partial class FailuresAccessor
    {
        private readonly Document document;

        internal FailuresAccessor(Document document)
        {
            this.document = document;
        }

        public void DeleteAllWarnings() => document.Warnings.Clear();
    }

    public partial class Document
    {
        /// <summary>Warnings posted by changes in the open transaction; the host prints those left at commit.</summary>
        internal readonly List<string> Warnings = new List<string>();
    }

    public partial class Transaction
    {
        private FailureHandlingOptions failureHandling = new FailureHandlingOptions();

        public FailureHandlingOptions GetFailureHandlingOptions() => failureHandling.Copy();

        public void SetFailureHandlingOptions(FailureHandlingOptions options) => failureHandling = options.Copy();

        /// <summary>Runs the preprocessor over the posted warnings; true when the transaction may commit.</summary>
        private bool ProcessFailures()
        {
            IFailuresPreprocessor p = failureHandling.GetFailuresPreprocessor();
            if (p != null && document.Warnings.Count > 0 && p.PreprocessFailures(new FailuresAccessor(document)) == FailureProcessingResult.ProceedWithRollBack)
                return false;
            foreach (string w in document.Warnings)
                Console.WriteLine("Warning: " + w);
            document.Warnings.Clear();
            return true;
        }
    }
}
