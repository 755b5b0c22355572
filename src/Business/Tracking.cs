/*
 * Returns one ticket's history rows joined with each status's name, icon and color. Each row also
 * carries the user's full name or, when no Users row matches, the raw IdUser.
 */
using System.Data;
using MIROLIX.Core.Business.Base;

namespace MIROLIX.SGR.Business
{
    public class Tracking : BusinessBase
    {
        public Tracking(bool transactionScopeEnabled = false) : base(transactionScopeEnabled) { }

        /// <summary>The ticket's history, oldest first, with each status's name, icon and color.</summary>
        public DataTable SelectByTicket(long idTicket)
        {
            // The inner JOIN on Status drops tracking rows whose status has no Status row;
            // IdTracking orders rows that share a CreatedAt.
            return Select("SELECT tr.IdTracking, tr.IdTicket, tr.IdStatus, tr.Message, tr.CreatedAt, s.StatusName, s.Icon, s.Color, " +
                          "COALESCE(u.FullName, tr.IdUser) AS UserName FROM Tracking tr JOIN Status s ON s.IdStatus = tr.IdStatus " +
                          "LEFT JOIN Users u ON u.ID = tr.IdUser WHERE tr.IdTicket = @p0 ORDER BY tr.CreatedAt, tr.IdTracking", idTicket);
        }
    }
}
