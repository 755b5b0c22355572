/*
 * An MVC authorization filter that, on each check, reloads the signed-in user's permission rows
 * from the database into one static list shared by all requests and users. Access is granted when
 * the base check passes and either Roles is empty or the list holds Roles for this user in the
 * company stored in session under "empresa_seleccionada". The refresh swaps in a new list under a
 * lock, keeping other users' entries and replacing this user's. CustomIsInRole and
 * CustomIsSupplierOfUser read the same list, so they only see users loaded by an earlier
 * AuthorizeCore call. On denial a warning text is left in session.
 */
using MIROLIX.Core.Business;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace MIROLIX.SGR.Web.WebSite.Areas.SGR.Authorize
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class CustomAuthorizeUserAttribute : AuthorizeAttribute
    {
        //Validar atributo Custom
        //Serian los permisos de la aplicacion
        //Guarda los permisos de cada usuario que ingresa; se cambia la lista completa, nunca se modifica en uso
        public static List<RolesPT> listPermission = new List<RolesPT>();
        /// <summary>
        /// Serializes the filter-append-swap in AuthorizeCore. Without it, two concurrent refreshes
        /// would each start from the old list, and one user's new entries would be lost.
        /// </summary>
        private static readonly object permissionLock = new object();
        private Users bssUsers;

        public CustomAuthorizeUserAttribute()
        {
        }

        /// <summary>
        /// Scans for an entry with this role name and user id whose company matches. Passing
        /// "Todas" as idCompany matches any company. Users whose permissions were never loaded give
        /// false.
        /// </summary>
        public bool CustomIsInRole(string idUser, string idPermission, string idCompany)
        {
            foreach (RolesPT role in listPermission)
            {
                if (idPermission == role.RolName && idUser == role.IdUser && (role.IdCompany == idCompany || idCompany == "Todas"))
                {
                    return true;
                }
            }
            return false;
        }

        //El usuario con sgr_supplier_select_all ve todos los proveedores; los demás, solo los asociados (por id o RUT)
        public bool CustomIsSupplierOfUser(string idUser, string idSupplier)
        {
            // Holding sgr_supplier_select_all in any company skips the database lookup.
            if (CustomIsInRole(idUser, "sgr_supplier_select_all", "Todas"))
                return true;
            // Otherwise the supplier passes if it equals the IdEntity or the Rut column of any row
            // linked to the user. A null table denies.
            DataTable dt = new MIROLIX.SGR.Business.Supplier().SelectbyIdUser(idUser);
            return dt != null && dt.AsEnumerable().Any(row => idSupplier == row["IdEntity"].ToString() || idSupplier == row["Rut"].ToString());
        }

        protected override bool AuthorizeCore(HttpContextBase httpContext)
        {
            try
            {
                //FETCH PERMISSIONS LIST
                bssUsers = new Users();
                // An anonymous request has an empty name, so the refresh is skipped.
                if (httpContext.User.Identity.Name.ToString() != string.Empty)
                {
                    var dt = bssUsers.SelectUserPermissionByUserName(httpContext.User.Identity.Name.ToString());
                    if (dt != null)
                    {
                        lock (permissionLock)
                        {
                            // Copies every other user's entries and drops this user's old ones
                            // before the fresh rows are appended, so revoked permissions vanish on
                            // the next request.
                            var permissions = listPermission.Where(p => p.UserName != httpContext.User.Identity.Name).ToList();
                            foreach (DataRow row in dt.Rows)
                            {
                                var rol = new RolesPT();
                                rol.IdCompany = row["IdCompany"].ToString();
                                rol.IdGroup = row["GroupId"].ToString();
                                rol.IdRole = row["RoleId"].ToString();
                                rol.IdUser = row["UserId"].ToString();

                                rol.CompanyName = row["Company"].ToString();
                                rol.GroupName = row["Grupo"].ToString();
                                rol.RolName = row["Rol"].ToString();
                                rol.UserName = row["UserName"].ToString();

                                permissions.Add(rol);
                            }
                            // Publishes the rebuilt list with a single reference swap.
                            listPermission = permissions;
                        }
                    }
                }


                //Validar grupo y si coincide ver el permiso
                httpContext.Session["ResultWarningMessage"] = null;

                // The base check also tests Users and Roles against the principal itself, so a
                // non-empty Roles must pass the principal's IsInRole before the cached list is
                // consulted.
                var isAuthorized = base.AuthorizeCore(httpContext);
                if (!isAuthorized)
                    return false;

                // Roles is compared as one whole string, so a comma-separated value only matches a
                // role literally named that way.
                if (Roles == string.Empty)
                    return true;

                foreach (var role in listPermission)
                {
                    // Requires a selected company in session and an entry for this user name with
                    // exactly that company id. Unlike CustomIsInRole, there is no "Todas" wildcard
                    // here.
                    if (Roles == role.RolName && role.UserName == httpContext.User.Identity.Name && httpContext.Session["empresa_seleccionada"] != null && role.IdCompany == httpContext.Session["empresa_seleccionada"].ToString())
                        return true;
                }

                // Tells the view which condition failed: no company selected, or no permission for
                // the selected one.
                if (httpContext.Session["empresa_seleccionada"] == null)
                {
                    httpContext.Session["ResultWarningMessage"] = "Usuario no tiene empresa seleccionada";
                }
                else
                {
                    httpContext.Session["ResultWarningMessage"] = "Usuario no tiene permisos para la empresa seleccionada";
                }

                return false;
            }
            catch (Exception)
            {

            }
            // Any exception while loading or checking, including a null Session, ends here and
            // denies access.
            return false;
        }
    }

    /// <summary>
    /// One permission row: a role granted to a user within a group and a company, with ids and
    /// display names copied as strings from the query result.
    /// </summary>
    public class RolesPT
    {
        public string IdUser { get; set; }
        public string IdGroup { get; set; }
        public string IdRole { get; set; }
        public string IdCompany { get; set; }
        public string RolName { get; set; }
        public string UserName { get; set; }
        public string GroupName { get; set; }
        public string CompanyName { get; set; }
    }
}
