/*
 * Result of a RUC lookup: DataRucDto holds a presence flag, ruc, dv, estado and a full name, with
 * a nested Resultado holding the person's name parts.
 */
namespace Jaldatia.Totem.Core.DataTransferObjects
{
    public class DataRucDto
    {
        public bool presente { get; set; }
        public Resultado resultado { get; set; }
        public string ruc { get; set; }
        public string dv { get; set; }
        public string estado { get; set; }
        public string nombrecompleto { get; set; }
    }

    public class Resultado
    {
        public string cedula { get; set; }
        public string nombres { get; set; }
        public string apellidoPaterno { get; set; }
        public string apellidoMaterno { get; set; }
        /// <summary>
        /// NombreCompleto here and nombrecompleto on DataRucDto are separate fields, filled
        /// independently.
        /// </summary>
        public string NombreCompleto { get; set; }
    }
}
