// Stand-in for the Revit host API (not Revit): a plain in-memory model.
using System;

namespace Autodesk.Revit.DB
{
    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed }

    /// <summary>One undoable change set; changes to the model are only allowed while one is started.</summary>
    public partial class Transaction : IDisposable
    {
        private readonly Document document;
        private TransactionStatus status = TransactionStatus.Uninitialized;
        private int mark;

        public Transaction(Document document, string name)
        {
            this.document = document;
            Name = name;
        }

        internal string Name { get; }

        public TransactionStatus Start()
        {
            if (status == TransactionStatus.Started)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has already been started.");
            if (document.ActiveTransaction != null)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("Another transaction is already open in the document.");
            if (string.IsNullOrEmpty(Name))
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("A transaction needs a name.");
            mark = document.UndoMark;
            document.ActiveTransaction = this;
            document.Warnings.Clear();
            document.Added.Clear();
            return status = TransactionStatus.Started;
        }

        public TransactionStatus Commit()
        {
            if (status == TransactionStatus.Started && !ProcessFailures())
                return RollBack();
            End();
            status = TransactionStatus.Committed;
            document.ForgetUndo();
            // The event is raised here only when elements were added, and it carries only those;
            // Revit raises it for any committed change and also reports modified and deleted ids.
            if (document.Added.Count > 0)
                document.Application.RaiseDocumentChanged(new Autodesk.Revit.DB.Events.DocumentChangedEventArgs(document.Added));
            return status;
        }

        public TransactionStatus RollBack()
        {
            End();
            document.Warnings.Clear();
            document.UndoTo(mark);
            return status = TransactionStatus.RolledBack;
        }

        private void End()
        {
            if (status != TransactionStatus.Started)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started.");
            document.ActiveTransaction = null;
        }

        public TransactionStatus GetStatus() => status;

        /// <summary>Disposing a started transaction rolls it back.</summary>
        public void Dispose()
        {
            if (status == TransactionStatus.Started)
                RollBack();
        }
    }

    /// <summary>Groups transactions; Assimilate merges them, RollBack (or disposing a started group) undoes them all.</summary>
    public partial class TransactionGroup : IDisposable
    {
        private readonly Document document;
        private TransactionStatus status = TransactionStatus.Uninitialized;
        private int mark;

        public TransactionGroup(Document document) : this(document, "") { }

        public TransactionGroup(Document document, string name)
        {
            // The name argument is dropped here, whereas Revit keeps it as the group's name.
            this.document = document;
        }

        public TransactionStatus Start()
        {
            if (status == TransactionStatus.Started)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The group has already been started.");
            if (document.ActiveTransaction != null)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("A group cannot start inside a transaction.");
            mark = document.UndoMark;
            document.OpenGroups++;
            return status = TransactionStatus.Started;
        }

        /// <summary>
        /// Assimilate and Commit do the same here; in Revit, Commit keeps the group's transactions
        /// as separate undo steps, while Assimilate merges them into one.
        /// </summary>
        public TransactionStatus Assimilate() => Finish(TransactionStatus.Committed);

        public TransactionStatus Commit() => Finish(TransactionStatus.Committed);

        public TransactionStatus RollBack() => Finish(TransactionStatus.RolledBack);

        private TransactionStatus Finish(TransactionStatus end)
        {
            if (status != TransactionStatus.Started)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The group has not been started.");
            if (document.ActiveTransaction != null)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("A transaction inside the group is still open.");
            document.OpenGroups--;
            if (end == TransactionStatus.RolledBack)
                document.UndoTo(mark);
            document.ForgetUndo();
            return status = end;
        }

        public void Dispose()
        {
            if (status == TransactionStatus.Started && document.ActiveTransaction == null)
                RollBack();
        }
    }
}
