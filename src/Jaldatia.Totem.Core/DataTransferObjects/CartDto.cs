/*
 * One cart line with id, name, summary, quantity and add-ons; price is a string here but an int in
 * ProductResponse, so copying between them needs conversion.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity.Spatial;
using System.Web;
using System.Web.Mvc;

namespace Jaldatia.Totem.Core.DataTransferObjects
{
    public class CartDto
    {
        public int id { get; set; }
        public string name { get; set; }
        public string summary { get; set; }
        public string price { get; set; }
        public int quantity { get; set; }
        public IList<AdicionalesDto> extra { get; set; }
    }
}
