/*
 * Carries a currency, a country and totem and producer identifiers as one plain settings object,
 * with no behaviour and no validation attributes.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;
using System.Web;
using System.Web.Mvc;

namespace Jaldatia.Totem.Core.DataTransferObjects
{
    public class AdminLteDto
    {
        public string moneda { get; set; }
        public int idTotem { get; set; }
        public int idProductor { get; set; }
        public string pais { get; set; }
    }
}
