namespace ObnoRex.Common.Bim.Revit
{
    using System;
    using Autodesk.Revit.DB;
    using ObnoRex.Common.Bim.RevitTools;

    public static class TransactionHelper
    {
        /// <summary>Runs the action in a transaction of its own: committed when it succeeds, rolled back when it throws.</summary>
        public static void Invoke(Document doc, Action<Transaction> action, string name)
        {
            using (Transaction transaction = new Transaction(doc, name))
            {
                transaction.Start();
                transaction.HandleError();
                try
                {
                    action(transaction);
                    transaction.Commit();
                }
                catch
                {
                    if (transaction.GetStatus() == TransactionStatus.Started)
                        transaction.RollBack();
                    throw;
                }
            }
        }
    }
}
