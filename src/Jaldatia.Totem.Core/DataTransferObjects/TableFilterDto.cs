namespace Jaldatia.Totem.Core.DataTransferObjects
{
    public class DataTableFilterDto
    {
        // IMPORTANTE!:
        // Estos campos son los que manda por defecto el plugin datatable, no cambiar sus nombres!
        public string sEcho { get; set; }
        public string sSearch { get; set; }
        public int iDisplayLength { get; set; }
        /// <summary>
        /// iDisplayStart is a zero-based row offset: start 20 with length 10 gives rows 21 to 30.
        /// </summary>
        public int iDisplayStart { get; set; }
        public int iColumns { get; set; }
        public int iSortingCols { get; set; }
        public string sColumns { get; set; }
    }
}
