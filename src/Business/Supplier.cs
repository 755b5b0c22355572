/*
 * Reads suppliers as DataTables: those linked to a user through UserSupplier, and active ones
 * matched by a search term, optionally limited to one user's links. All three queries return the
 * four columns of Columns, sorted by supplier name.
 */
using System.Data;
using MIROLIX.Core.Business.Base;

namespace MIROLIX.SGR.Business
{
    public class Supplier : BusinessBase
    {
        /// <summary>
        /// SupplierNameRut joins RUT and name with a space through the SQL || operator, e.g. RUT
        /// 11-1 and name Acme give "11-1 Acme".
        /// </summary>
        const string Columns = "s.IdEntity, s.Rut, s.SupplierName, s.Rut || ' ' || s.SupplierName AS SupplierNameRut";

        public Supplier(bool transactionScopeEnabled = false) : base(transactionScopeEnabled) { }

        /// <summary>The suppliers associated to the user.</summary>
        public DataTable SelectbyIdUser(string idUser)
        {
            // Unlike both FindSelect2 overloads, this query keeps disabled suppliers.
            return Select("SELECT " + Columns + " FROM Supplier s JOIN UserSupplier us ON us.IdSupplier = s.IdEntity " +
                          "WHERE us.IdUser = @p0 ORDER BY s.SupplierName", idUser);
        }

        /// <summary>Active suppliers whose name or RUT contains the term.</summary>
        public DataTable FindSelect2(string term)
        {
            // The term is wrapped in % on both sides, so it matches anywhere in the name or RUT; a
            // null or empty term gives "%%" and matches every active supplier.
            return Select("SELECT " + Columns + " FROM Supplier s WHERE s.IsDisabled = 0 " +
                          "AND (s.SupplierName LIKE @p0 OR s.Rut LIKE @p0) ORDER BY s.SupplierName", "%" + term + "%");
        }

        /// <summary>Active suppliers of the user whose name or RUT contains the term.</summary>
        public DataTable FindSelect2(string term, string idUser)
        {
            return Select("SELECT " + Columns + " FROM Supplier s JOIN UserSupplier us ON us.IdSupplier = s.IdEntity " +
                          "WHERE us.IdUser = @p1 AND s.IsDisabled = 0 AND (s.SupplierName LIKE @p0 OR s.Rut LIKE @p0) " +
                          "ORDER BY s.SupplierName", "%" + term + "%", idUser);
        }
    }
}
