/*
 * Lists the document rows linked to one ticket, ordered by IdDocumentTicket; Ticket.UpdateOne
 * deletes and reinserts these rows on every update.
 */
using System.Data;
using MIROLIX.Core.Business.Base;

namespace MIROLIX.SGR.Business
{
    public class DocumentTicket : BusinessBase
    {
        public DocumentTicket(bool transactionScopeEnabled = false) : base(transactionScopeEnabled) { }

        public DataTable SelectByTicket(long idTicket)
        {
            return Select("SELECT * FROM DocumentTicket WHERE IdTicket = @p0 ORDER BY IdDocumentTicket", idTicket);
        }
    }
}
