/*
 * Pairs a user's name and identifiers with a list of checkbox entries, one per company, that
 * records which companies are checked.
 */
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;

namespace MIROLIX.SGR.Web.WebSite.Areas.SGR.Models
{
    public class CompanyUserModels
    {
        [Display(Name = "Nombre de Usuario")]
        [DataType(DataType.Text)]
        public string UserName { get; set; }

        [Display(Name = "Identificador de la empresa")]
        public string IdUser { get; set; }

        [Display(Name = "Nombre de la Empresa")]
        public string Name { get; set; }

        /// <summary>
        /// Virtual, so a subclass can override it. The list starts as null until it is assigned.
        /// </summary>
        public virtual List<CheckBoxesUser> ListaDeCheck { get; set; }
    }

    /// <summary>
    /// Each entry pairs a company name and IdCompany with a Checked flag, which defaults to false.
    /// </summary>
    public class CheckBoxesUser
    {
        public string Name { get; set; }
        public string IdCompany { get; set; }
        public bool Checked { get; set; }
    }
}
