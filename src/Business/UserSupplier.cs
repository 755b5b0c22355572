/*
 * Manages the links between users and suppliers. It lists a user's supplier ids, lists a
 * supplier's users with name and mail, and replaces a user's whole set of links.
 */
using System;
using System.Data;
using MIROLIX.Core.Business.Base;

namespace MIROLIX.SGR.Business
{
    public class UserSupplier : BusinessBase
    {
        public UserSupplier(bool transactionScopeEnabled = false) : base(transactionScopeEnabled) { }

        public DataTable SelectByUser(string idUser)
        {
            return Select("SELECT IdUser, IdSupplier FROM UserSupplier WHERE IdUser = @p0", idUser);
        }

        /// <summary>The users of the supplier, with their mail address.</summary>
        public DataTable SelectBySupplier(string idSupplier)
        {
            // The inner JOIN omits links whose user has no Users row.
            return Select("SELECT us.IdUser, u.UserName, u.FullName, u.MailAddress FROM UserSupplier us " +
                          "JOIN Users u ON u.ID = us.IdUser WHERE us.IdSupplier = @p0", idSupplier);
        }

        /// <summary>Replaces the user's suppliers with the comma-separated ids.</summary>
        public bool InsertMulti(string idUser, string idSuppliers)
        {
            return Run((connection, transaction) =>
            {
                // All of the user's links are deleted first, so a null or empty list leaves the
                // user with none.
                Execute(connection, transaction, "DELETE FROM UserSupplier WHERE IdUser = @p0", idUser);
                // Ids are split on commas, empty pieces are skipped and each piece is trimmed.
                // INSERT OR IGNORE skips a row that breaks a table constraint instead of raising
                // an error.
                foreach (string idSupplier in (idSuppliers ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    Execute(connection, transaction, "INSERT OR IGNORE INTO UserSupplier (IdUser, IdSupplier) VALUES (@p0, @p1)",
                        idUser, idSupplier.Trim());
                return true;
            });
        }
    }
}
