// Stand-in for the maker's users and companies module (MIROLIX.Core): users, their roles per company
// (through groups) and the companies, read from the stand-in tables of Stubs.sql.
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MIROLIX.Core.Business.Base;
using MIROLIX.Core.Entities;

namespace MIROLIX.Core.Entities
{
    public class CoreCompany
    {
        public string IdCompany { get; set; }
        public string Name { get; set; }
    }
}

namespace MIROLIX.Core.Business
{
    public class Users : BusinessBase
    {
        public Users(bool transactionScopeEnabled = false) : base(transactionScopeEnabled) { }

        public DataTable Todos()
        {
            return Select("SELECT ID, UserName, FullName, MailAddress FROM Users ORDER BY FullName");
        }

        public DataTable SelectUserPermissionByUserName(string userName)
        {
            return Select(@"SELECT ug.IdCompany, ug.GroupId, gr.RoleId, u.ID AS UserId, c.Name AS Company, g.Name AS Grupo,
                                   r.Name AS Rol, u.UserName
                            FROM Users u JOIN UserGroups ug ON ug.UserId = u.ID JOIN Groups g ON g.GroupId = ug.GroupId
                            JOIN GroupRoles gr ON gr.GroupId = g.GroupId JOIN Roles r ON r.RoleId = gr.RoleId
                            JOIN Company c ON c.IdCompany = ug.IdCompany
                            WHERE u.UserName = @p0", userName);
        }

        public DataTable SelectUserByCompanyDataTable(string idCompany)
        {
            return Select(@"SELECT DISTINCT u.ID, u.FullName FROM Users u JOIN UserGroups ug ON ug.UserId = u.ID
                            WHERE ug.IdCompany = @p0 ORDER BY u.FullName", idCompany);
        }
    }

    public class Company : BusinessBase
    {
        public Company(bool transactionScopeEnabled = false) : base(transactionScopeEnabled) { }

        public CoreCompany SelectOne(string idCompany)
        {
            return Read(Select("SELECT IdCompany, Name FROM Company WHERE IdCompany = @p0", idCompany)).FirstOrDefault();
        }

        public List<CoreCompany> SelectByUser(string idUser)
        {
            return Read(Select(@"SELECT DISTINCT c.IdCompany, c.Name FROM Company c JOIN UserGroups ug ON ug.IdCompany = c.IdCompany
                                 WHERE ug.UserId = @p0 ORDER BY c.Name", idUser));
        }

        static List<CoreCompany> Read(DataTable table)
        {
            return table == null ? new List<CoreCompany>() : table.Rows.Cast<DataRow>()
                .Select(r => new CoreCompany { IdCompany = r["IdCompany"].ToString(), Name = r["Name"].ToString() }).ToList();
        }
    }
}
