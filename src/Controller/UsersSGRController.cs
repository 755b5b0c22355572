/*
 * User administration actions: switching the session's selected company, listing users, and
 * assigning suppliers to a user. ChangeCompany writes the session key "empresa_seleccionada" that
 * CustomAuthorizeUserAttribute compares against cached permissions. Asociate renders a partial
 * view with the user's current supplier ids and all active suppliers. GoAssociate stores a
 * supplier selection and redirects to Index. Errors are logged and reported through TempData
 * instead of being thrown.
 */
using Microsoft.AspNet.Identity;
using MIROLIX.Core.Business;
using MIROLIX.Flux;
using MIROLIX.SCD;
using MIROLIX.SGR.Business;
using MIROLIX.SGR.Entities;
using MIROLIX.SGR.Web.WebSite.Areas.SGR.Comun;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Configuration;
using System.Web.Mvc;

namespace MIROLIX.SGR.Web.WebSite.Areas.SGR.Controller
{
    public class UsersSGRController : Core.Web.Base.Controller
    {
        /// <summary>
        /// Clears UserCompany, then selects IdCompany only if it appears in UserCompanies. An
        /// unknown id, or a null company list, keeps the earlier empresa_seleccionada, and every
        /// path redirects home.
        /// </summary>
        public ActionResult ChangeCompany(string IdCompany)
        {
            Session["UserCompany"] = null;
            if (UserCompanies != null)
            {
                var company = UserCompanies.FirstOrDefault(i => i.IdCompany == IdCompany);
                if (company != null)
                    Session["empresa_seleccionada"] = company.IdCompany;
            }

            return RedirectToRoute(new { action = "index", controller = "Home", area = "" });
        }



        public ActionResult Index()
        {
            try
            {
                var users = new Core.Business.Users(TransactionScopeEnabled);

                DataTable usrTable = users.Todos();

                Result = users.Result;

                // On a load error the view renders without ViewBag.Users set, so it must cope with
                // that value being null.
                if (users.Result.HasError)
                {
                    Log.WriteLog(EventType.Error, "Users.Index()", Result.Exception);
                    TempData["ResultErrorMessage"] = String.Format("Un error se produjo al cargar {0}", "los usuarios");
                    return View();
                }

                ViewBag.Users = usrTable;
            }
            catch (Exception ex)
            {

                Log.WriteLog(EventType.Error, "Users.Index()", ex);
                TempData["ResultErrorMessage"] = String.Format("Un error se produjo en la carga de {0}", "los usuarios");
            }

            return View();
        }

        /// <summary>
        /// Builds ViewBag.ListSelected as comma-terminated supplier ids, so ids 5 and 9 give
        /// "5,9,". With no rows it stays null.
        /// </summary>
        public ActionResult Asociate(string Id)
        {
            try
            {
                //consultar los proveedores asignados
                UserSupplier bssUserSupplier = new UserSupplier();
                DataTable dt =  bssUserSupplier.SelectByUser(Id);

                foreach (DataRow row in dt.Rows)
                {
                    ViewBag.ListSelected += row["IdSupplier"].ToString() + ",";
                }

                ViewBag.IdUser = Id;
                var tableSupplier = new SCD.Core();
                Dictionary<string, object> columnsAndSearchValue = new Dictionary<string, object>();
                columnsAndSearchValue.Add("scdvar_IsDisabled", false); // false = activos

                DataTable dtSupplier = tableSupplier.ReadEntityValues("Supplier", columnsAndSearchValue);

                Result = tableSupplier.Result;

                // On a read error the message is set, but the partial still renders with whatever
                // ReadEntityValues returned.
                if (Result.HasError)
                {
                    Log.WriteLog(EventType.Error, "Supplier LoadPersonalityList", Result.Exception, User.Identity.GetUserId());
                    TempData["ResultErrorMessage"] = "Un error se produjo al cargar el listado de Personalidad.";
                }

                ViewBag.Supplier = dtSupplier;

            }
            catch (Exception ex)
            {

                Log.WriteLog(EventType.Error, "Company.Associate()", ex);
                TempData["ResultErrorMessage"] = "Un error se produjo en la carga de empresa";
            }

            // Every path returns the partial, including after an exception, so the caller gets
            // markup instead of an error page.
            return PartialView();
        }


        /// <summary>
        /// Accepts only POST requests with a valid antiforgery token. SelectedTicket is one string
        /// passed unchanged to InsertMulti, which does its own parsing.
        /// </summary>
        [HttpPost()]
        [ValidateAntiForgeryToken()]
        public ActionResult GoAssociate(string IdUser, string SelectedTicket)
        {
            try
            {
                UserSupplier bssUserSupplier = new UserSupplier(TransactionScopeEnabled);
                bssUserSupplier.InsertMulti(IdUser, SelectedTicket);
                Result = bssUserSupplier.Result;
                

                // Success sets a message and redirects to Index. Failure is logged and also
                // redirects to Index, so both paths end on the user list.
                if (!Result.HasError)
                {
                    TempData["ResultSuccessMessage"] = String.Format("La asociación se realizó con éxito");
                    return RedirectToAction("Index", "UsersSGR");
                }


                Log.WriteLog(EventType.Error, "Asociate ", Result.Exception);
                TempData["ResultErrorMessage"] = "Un error se produjo en la carga de empresa";

            }
            catch (Exception ex)
            {

                Log.WriteLog(EventType.Error, "Company.GoAssociate()", ex);
                TempData["ResultErrorMessage"] = "Un error se produjo en la carga de empresa";
            }

            return RedirectToAction("Index");
        }
    }
}
