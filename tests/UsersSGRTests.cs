using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Web.Mvc;
using MIROLIX.SGR.Web.WebSite.Areas.SGR.Controller;
using MIROLIX.SGR.Web.WebSite.Areas.SGR.Models;
using Xunit;
using static SGR.Tests.TestSite;

namespace SGR.Tests
{
    public class UsersSGRTests
    {
        [Fact]
        public void Index_lists_the_users()
        {
            UsersSGRController controller = Controller<UsersSGRController>();
            Assert.IsType<ViewResult>(controller.Index());
            DataTable users = controller.ViewBag.Users;
            Assert.Contains(users.Rows.Cast<DataRow>(), r => r["ID"].ToString() == SupplierUserId);
        }

        [Fact]
        public void Asociate_offers_the_active_suppliers_and_checks_the_users_own()
        {
            UsersSGRController controller = Controller<UsersSGRController>();
            Assert.IsType<PartialViewResult>(controller.Asociate(SupplierUserId));
            DataTable suppliers = controller.ViewBag.Supplier;
            Assert.Equal(new[] { "S1", "S2" }, suppliers.Rows.Cast<DataRow>().Select(r => r["IdEntity"].ToString()).OrderBy(i => i));
            Assert.Equal("S1,", (string)controller.ViewBag.ListSelected);
            Assert.Equal(SupplierUserId, (string)controller.ViewBag.IdUser);
        }

        [Fact]
        public void GoAssociate_replaces_the_users_suppliers()
        {
            const string userId = "33333333-3333-3333-3333-333333333333";
            RedirectToRouteResult result = (RedirectToRouteResult)Controller<UsersSGRController>().GoAssociate(userId, "S1,S2,");
            Assert.Equal("Index", result.RouteValues["action"]);
            UsersSGRController controller = Controller<UsersSGRController>();
            controller.GoAssociate(userId, "S2");
            Assert.Equal("La asociación se realizó con éxito", controller.TempData["ResultSuccessMessage"]);
            controller.Asociate(userId);
            Assert.Equal("S2,", (string)controller.ViewBag.ListSelected);
        }

        [Fact]
        public void A_supplier_name_may_hold_spaces_periods_and_accents()
        {
            SupplierModels supplier = new SupplierModels { IdCompany = Dalvozo, NameSupplier = "Ferretería Los Andes Ltda." };
            Assert.True(Validator.TryValidateObject(supplier, new ValidationContext(supplier), null, true));
            supplier.NameSupplier = "Ferretería <Los Andes>";
            Assert.False(Validator.TryValidateObject(supplier, new ValidationContext(supplier), null, true));
        }

        [Fact]
        public void ChangeCompany_selects_only_a_company_of_the_user()
        {
            UsersSGRController staff = Controller<UsersSGRController>(company: null);
            RedirectToRouteResult result = (RedirectToRouteResult)staff.ChangeCompany(Quasanix);
            Assert.Equal("Home", result.RouteValues["controller"]);
            Assert.Equal(Quasanix, staff.Session["empresa_seleccionada"]);

            UsersSGRController supplier = Controller<UsersSGRController>(SupplierUserId, SupplierUserName, company: null);
            supplier.ChangeCompany(Quasanix);
            Assert.Null(supplier.Session["empresa_seleccionada"]);
            Assert.Equal(new[] { Dalvozo }, supplier.UserCompanies.Select(c => c.IdCompany));
        }
    }
}
