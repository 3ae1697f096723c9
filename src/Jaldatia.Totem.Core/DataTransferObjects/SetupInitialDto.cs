/*
 * Initial totem configuration as snake_case fields: ids, location, user and organizer names,
 * banner and voucher images, validation code, voucher type, access code and a set of options.
 */
namespace Jaldatia.Totem.Core.DataTransferObjects
{

    public class InitialConfigDto
    {
        public int id_totem { get; set; }
        public string ubicacion { get; set; }
        public string nombre_usuario { get; set; }
        public string nombre_organizador { get; set; }
        public int id_productor { get; set; }
        public string pais { get; set; }
        public string img_banner { get; set; }
        public string img_voucher { get; set; }
        public string codigo_validacion { get; set; }
        public string tipo_voucher { get; set; }
        public string codigo_acceso { get; set; }
        /// <summary>
        /// These option fields are strings, not bools, so every consumer must agree on the text
        /// that means enabled; only decimales is a real bool.
        /// </summary>
        public string solicitar_nombre { get; set; }
        public string solicitar_rut { get; set; }
        public string permite_factura { get; set; }
        /// <summary>
        /// print_first is a string here, while DataVisor.PrintFirst is an int.
        /// </summary>
        public string print_first { get; set; }
        public string codigo_comercio_interno { get; set; }
        public string anticipa { get; set; }
        public string qr { get; set; }
        public string pinpad_version { get; set; }
        public bool decimales { get; set; }
    }
}
