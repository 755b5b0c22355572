/*
 * Holds supplier data for binding, where MVC validation uses three attributes. NameSupplier must
 * be at least three characters long and may contain only listed characters. IdCompany is required.
 * Every field is a string, including the Id* fields that hold identifiers, and the others have
 * only Display labels.
 */
using System.ComponentModel.DataAnnotations;

namespace MIROLIX.SGR.Web.WebSite.Areas.SGR.Models
{
    public class SupplierModels
    {
        /// <summary>
        /// Has no Display attribute, so label helpers fall back to the property name IdEntity.
        /// </summary>
        public string IdEntity { get; set; }
        
        [Display(Name = "Rut Proveedor")]
        public string RutSupplier { get; set; }

        /// <summary>
        /// MinLength and RegularExpression both pass a null value, so an empty name is still valid.
        /// For example, "Ab" fails the three-character minimum. "Abc S.A." passes both checks.
        /// "Abc@Sur" fails the pattern because '@' is not in the allowed set of letters, digits,
        /// accented Latin letters, space, period, comma, ampersand and hyphen.
        /// </summary>
        [Display(Name = "Razón Social")]
        [MinLength(3, ErrorMessage = "Ingrese mínimo 3 caracteres")]
        [RegularExpression(@"^[a-zA-Z0-9À-ÖØ-öø-ÿ .,&-]+$", ErrorMessage = "La razón social contiene caracteres no permitidos")]
        public string NameSupplier { get; set; }

        [Display(Name = "Personalidad")]
        public string IdPersonality { get; set; }

        [Display(Name = "Giro")]
        public string Giro { get; set; }

        [Display(Name = "Cantidad Trabajadores")]
        public string IdNumberWorkers { get; set; }

        [Display(Name = "Nacionalidad")]
        public string IdNacionality { get; set; }

        [Display(Name = "Tamaño Empresa")]
        public string IdCompanySize { get; set; }

        [Display(Name = "Dirección")]
        public string Direction { get; set; }

        [Display(Name = "Region")]
        public string IdRegion { get; set; }

        [Display(Name = "Comuna")]
        public string IdDistrict { get; set; }

        [Display(Name = "Ciudad")]
        public string IdCiudad { get; set; }

        [Display(Name = "Teléfono")]
        public string PhoneSupplier { get; set; }

        [Display(Name = "Sucursal")]
        public string Sucursal { get; set; }

        [Display(Name = "Nombre Usuario (Email)")]
        public string EmailUser { get; set; }

        [Display(Name = "Nombre Completo")]
        public string NamePeople { get; set; }
        
        /// <summary>
        /// The only required field. An empty value fails, because RequiredAttribute rejects empty
        /// and whitespace strings by default, which makes ModelState invalid.
        /// </summary>
        [Display(Name = "Empresa")]
        [Required]
        public string IdCompany { get; set; }

        [Display(Name = "Estado")]
        public string Status { get; set; }

    }
}
