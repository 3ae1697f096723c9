/*
 * Plain holder of seven string settings: a URL, a modal id and five Fn-prefixed entries, with no
 * behavior of its own.
 */
namespace Jaldatia.Totem.Core.Helpers
{
    public class ButtonSetting
    {
        public string Url { get; set; }
        public string ModalId { get; set; }
        public string FnOnOpenSuccess { get; set; }
        public string FnOnCloseSuccess { get; set; }
        public string FnCustomCallBack { get; set; }
        public string FnOnOpenBefore { get; set; }
        public string FnOnOpenError { get; set; }
    }


}
