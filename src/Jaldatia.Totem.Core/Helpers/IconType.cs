/*
 * Named Font Awesome class strings for icons, passed as iconType to ButtonAdminLte or as iconTitle
 * to Modal, where each lands in a class attribute. Because they are const, their values are copied
 * into calling assemblies at compile time, so a changed value only shows after those callers are
 * rebuilt.
 */
namespace Jaldatia.Totem.Core.Helpers
{
    /// <summary>
    /// A struct used only to hold constants; it has no instance members.
    /// </summary>
    public struct IconType
    {
        // Se comenta y ordena lo iconos por tipo acción
        public const string Blank = "";
        public const string Add = "fa fa-plus";
        public const string Edit = "fa fa-pencil";
        public const string Chart = "fa fa-bar-chart";
        public const string Calendar = "fa fa-calendar";
        public const string Download = "fa fa-download";
        public const string Upload = "fa fa-upload";

        public const string File = "fa fa-file";
        public const string Folder = "fa fa-folder";
        public const string Home = "fa fa-home";

        /// <summary>
        /// Document-type icons use the outline -o variants.
        /// </summary>
        public const string Pdf = "fa fa-file-pdf-o";
        public const string Word = "fa fa-file-word-o";
        public const string Excel = "fa fa-file-excel-o";

        public const string Cut = "fa fa-cut";
        public const string Undo = "fa fa-undo";
        public const string Back = "fa fa-arrow-circle-left";
        public const string Print = "fa fa-print";
        /// <summary>
        /// Redo uses the fa-reply glyph.
        /// </summary>
        public const string Redo = "fa fa-reply";
        public const string Delete = "fa fa-trash";
        public const string Save = "fa fa-save";
        /// <summary>
        /// fa-close is an alias of fa-times, so Cancel and No render the same glyph.
        /// </summary>
        public const string Cancel = "fa fa-close";
        public const string Search = "fa fa-search";
        public const string Refresh = "fa fa-refresh";
        public const string Image = "fa fa-image";
        public const string Info = "fa fa-info";
        public const string User = "fa fa-user";
        public const string Users = "fa fa-users";
        public const string Clear = "fa fa-eraser";
        public const string Ok = "fa fa-check";
        public const string No = "fa fa-times";
        public const string Question = "fa fa-question-circle";
        public const string Lock = "fa fa-lock";
        public const string Unlock = "fa fa-unlock";
        public const string Warning = "fa fa-warning";
        public const string Flag = "fa fa-flag";
        public const string Archive = "fa fa-archive";
        public const string Email = "fa fa-envelope";
        public const string Exclamation = "fa fa-exclamation";
        public const string Fax = "fa fa-fax";
        public const string Filter = "fa fa-filter";
        public const string Money = "fa fa-dollar";

        /// <summary>
        /// Next pairs with Back as the right and left circled arrows.
        /// </summary>
        public const string Next = "fa fa-arrow-circle-right";
    }
}
