/*
 * Runs CustomAuthorizeUserAttribute with role sgr_oc_index on OCController's Index action for
 * different users and selected companies, and calls its CustomIsInRole directly. A refused request
 * gets an HttpUnauthorizedResult and leaves a warning message under ResultWarningMessage in the
 * session. A granted request leaves Result null. Every check builds a new controller and
 * AuthorizationContext, so only the attribute's static state carries from one call to the next.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using MIROLIX.SGR.Web.WebSite.Areas.SGR.Authorize;
using MIROLIX.SGR.Web.WebSite.Areas.SGR.Controller;
using Xunit;
using static SGR.Tests.TestSite;

namespace SGR.Tests
{
    public class AuthorizeTests
    {
        /// <summary>
        /// Builds a controller for the user and company, describes Index by reflection, and runs a
        /// new attribute on it. The returned context holds the Result and, through HttpContext, the
        /// session that the attribute wrote to.
        /// </summary>
        static AuthorizationContext Authorize(string userId, string userName, string company)
        {
            OCController controller = Controller<OCController>(userId, userName, company);
            ActionDescriptor index = new ReflectedActionDescriptor(typeof(OCController).GetMethod("Index"), "Index",
                new ReflectedControllerDescriptor(typeof(OCController)));
            AuthorizationContext context = new AuthorizationContext(controller.ControllerContext, index);
            new CustomAuthorizeUserAttribute { Roles = "sgr_oc_index" }.OnAuthorization(context);
            return context;
        }

        [Fact]
        public void A_role_counts_only_in_the_selected_company_of_the_user()
        {
            // listPermission is static and so shared by every attribute instance. It is emptied
            // before the first check.
            CustomAuthorizeUserAttribute.listPermission = new List<RolesPT>();
            // The supplier is refused in Quasanix with the company-specific warning, but passes in
            // Dalvozo with the same role check.
            AuthorizationContext supplierElsewhere = Authorize(SupplierUserId, SupplierUserName, Quasanix);
            Assert.IsType<HttpUnauthorizedResult>(supplierElsewhere.Result);
            Assert.Equal("Usuario no tiene permisos para la empresa seleccionada", supplierElsewhere.HttpContext.Session["ResultWarningMessage"]);
            Assert.Null(Authorize(SupplierUserId, SupplierUserName, Dalvozo).Result);

            // A null company is refused with its own warning, even for the staff user, who passes
            // once Quasanix is given.
            AuthorizationContext noCompany = Authorize(StaffId, StaffName, null);
            Assert.IsType<HttpUnauthorizedResult>(noCompany.Result);
            Assert.Equal("Usuario no tiene empresa seleccionada", noCompany.HttpContext.Session["ResultWarningMessage"]);
            Assert.Null(Authorize(StaffId, StaffName, Quasanix).Result);
            // A null user id and name is refused, even in the company where the supplier passes.
            Assert.IsType<HttpUnauthorizedResult>(Authorize(null, null, Dalvozo).Result);
        }

        [Fact]
        public void Each_user_is_judged_on_their_own_roles_whoever_signed_in_before()
        {
            // The staff user passes in Quasanix first. The supplier's refusal in the same company
            // right afterwards shows that the earlier grant is not reused for a different user.
            Assert.Null(Authorize(StaffId, StaffName, Quasanix).Result);
            Assert.IsType<HttpUnauthorizedResult>(Authorize(SupplierUserId, SupplierUserName, Quasanix).Result);
            Assert.Null(Authorize(SupplierUserId, SupplierUserName, Dalvozo).Result);
            // Checked after the supplier's calls: the staff user still holds this role for
            // "Todas".
            Assert.True(new CustomAuthorizeUserAttribute().CustomIsInRole(StaffId, "sgr_supplier_select_all", "Todas"));
        }

        [Fact]
        public void CustomIsInRole_checks_the_user_the_role_and_the_company()
        {
            // An authorization runs before the direct calls. Its result is not checked here.
            Authorize(StaffId, StaffName, Dalvozo);
            CustomAuthorizeUserAttribute attribute = new CustomAuthorizeUserAttribute();
            // Each call takes the user id, role and company as arguments. "Todas" is passed in the
            // company position just like a named company.
            Assert.True(attribute.CustomIsInRole(StaffId, "sgr_supplier_select_all", "Todas"));
            Assert.True(attribute.CustomIsInRole(StaffId, "sgr_ticket_create", Quasanix));
            Assert.False(attribute.CustomIsInRole(StaffId, "sgr_admin", "Todas"));
            // The same role and company give false for the supplier, so the answer depends on the
            // user as well as the role.
            Assert.False(attribute.CustomIsInRole(SupplierUserId, "sgr_supplier_select_all", "Todas"));
        }
    }
}
