/*
 * Lists one ticket's attachment rows, all columns, ordered by IdAttachment.
 */
using System.Data;
using MIROLIX.Core.Business.Base;

namespace MIROLIX.SGR.Business
{
    public class Attachment : BusinessBase
    {
        public Attachment(bool transactionScopeEnabled = false) : base(transactionScopeEnabled) { }

        public DataTable SelectByIdTicket(long idTicket)
        {
            // All columns include FileContent, so each row carries the stored file bytes.
            return Select("SELECT * FROM Attachment WHERE IdTicket = @p0 ORDER BY IdAttachment", idTicket);
        }
    }
}
