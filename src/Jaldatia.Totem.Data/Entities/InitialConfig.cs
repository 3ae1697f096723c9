/*
 * Holds a totem's setup values as plain properties, mapped through the LocalEntities context, with
 * no logic of its own.
 */
namespace Jaldatia.Totem.Data.Entities
{
    public class InitialConfig
    {
        public string IdProductor { get; set; }

        public string IdTotem { get; set; }

        public string Pais { get; set; }

        public string CodigoAcceso { get; set; }

        public string TipoVoucher { get; set; }

        public string ImageBanner { get; set; }

        public string ImageVoucher { get; set; }
   
        public string PrintFirst { get; set; }
      
        public string PermiteFactura { get; set; }

        public string CodigoValidacion { get; set; }

        public string SolicitarNombre { get; set; }

        public string SolicitarRut { get; set; }

        public string CodigoComercioInterno { get; set; }
       
        public string Ubicacion { get; set; }
    
        public string NombreUsuario { get; set; }

        public string NombreOrganizador { get; set; }

        public string Anticipa { get; set; }

        public string Qr { get; set; }

        public string PinpadVersion { get; set; }

        /// <summary>
        /// Decimales is the only non-string value here; every other setting, including ones that
        /// look like yes/no options, arrives as text and has to be converted by any caller needing
        /// another type.
        /// </summary>
        public bool Decimales { get; set; }
    }
}
