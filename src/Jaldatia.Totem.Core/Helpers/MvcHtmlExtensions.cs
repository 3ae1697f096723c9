/*
 * HtmlHelper extensions that build Bootstrap and AdminLte markup with TagBuilder: a modal dialog,
 * a button and a date input wrapped in an input group. Modal builds nested divs from the inside
 * out, rendering each child to a string before setting its parent's InnerHtml. The two
 * ButtonAdminLte overloads chain: the ButtonSetting one flattens the setting into an anonymous
 * object and hands it to the object one, which turns property names into attributes.
 * ClassToTypeButton supplies the CSS classes for each TypeButton.
 */
using Jaldatia.Totem.Core.DataTransferObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using System.Web.Routing;

namespace Jaldatia.Totem.Core.Helpers
{
    public static class MvcHtmlExtensions
    {
        // Declare modal
        public static IHtmlString Modal(this HtmlHelper html, string id, string title,
            string messageText = "", ModalType type = ModalType.Default, string iconTitle = "",
            IEnumerable<IHtmlString> buttons = null, bool isHtml = false)
        {
            TagBuilder outerContainerDiv = new TagBuilder("div");
            TagBuilder midContainerDiv = new TagBuilder("div");
            TagBuilder innerContainerDiv = new TagBuilder("div");
            TagBuilder headerDiv = new TagBuilder("div");
            TagBuilder footerDiv = new TagBuilder("div");
            TagBuilder headerText = new TagBuilder("h4");

            // The caller's id goes on the outermost div; tabindex -1 lets that div take focus.
            outerContainerDiv.GenerateId(id);
            outerContainerDiv.AddCssClass("modal fade");
            outerContainerDiv.Attributes.Add(new KeyValuePair<string, string>("tabindex", "-1"));

            string typeModal = string.Empty;
            // Default matches no case and leaves typeModal empty, so the dialog class becomes
            // "modal-dialog " with a trailing space; Large gives "modal-dialog modal-lg".
            switch (type)
            {
                case ModalType.Small:
                    typeModal = "modal-sm";
                    break;
                case ModalType.Large:
                    typeModal = "modal-lg";
                    break;
            }

            midContainerDiv.AddCssClass(string.Format("{0} {1}", "modal-dialog", typeModal));
            innerContainerDiv.AddCssClass("modal-content");
            headerDiv.AddCssClass("modal-header");
            footerDiv.AddCssClass("modal-footer");

            // Setup header
            TagBuilder iconHeader = new TagBuilder("em");
            // The em holds the icon classes and a non-breaking space, and title is appended after
            // it as raw HTML without encoding; an empty iconTitle still leaves an empty em before
            // the title.
            iconHeader.AddCssClass(iconTitle);
            iconHeader.InnerHtml = "&nbsp;";
            headerText.AddCssClass("modalTitle");
            headerText.InnerHtml = iconHeader.ToString() + title;
            headerDiv.InnerHtml = headerText.ToString();

            // Setup footer
            string espaceBetweenButtons = "&nbsp;";

            // Setup body
            TagBuilder bodyDiv = new TagBuilder("div");
            bodyDiv.AddCssClass("modal-body");
            // Every modal body gets the fixed id ContentModal, whatever the modal's own id.
            bodyDiv.GenerateId("ContentModal");
            // Null or empty messageText leaves the body empty; with isHtml the text goes in as
            // markup, otherwise it is wrapped in a p whose text SetInnerText HTML-encodes, so
            // "a<b" shows literally.
            if (!string.IsNullOrEmpty(messageText))
            {
                if (isHtml)
                {
                    bodyDiv.InnerHtml = messageText;
                }
                else
                {
                    TagBuilder bodyText = new TagBuilder("p");
                    bodyText.SetInnerText(messageText);
                    bodyDiv.InnerHtml = bodyText.ToString();
                }
            }

            // Setup buttons
            if (buttons != null && buttons.Count() > 0)
            {
                // Each button's HTML is followed by &nbsp;, so buttons A and B give
                // A&nbsp;B&nbsp;; the footer div is emitted even when there are no buttons.
                foreach (IHtmlString button in buttons)
                {
                    footerDiv.InnerHtml = footerDiv.InnerHtml + button.ToHtmlString() + espaceBetweenButtons;
                }
            }

            // Setup modal structure
            innerContainerDiv.InnerHtml = headerDiv.ToString() + bodyDiv.ToString() + footerDiv.ToString();
            // Rendered inside-out: the outer div holds the dialog, which holds the content div
            // with header, body and footer.
            midContainerDiv.InnerHtml = innerContainerDiv.ToString();
            outerContainerDiv.InnerHtml = midContainerDiv.ToString();

            // Return modal
            return MvcHtmlString.Create(outerContainerDiv.ToString(TagRenderMode.Normal));
        }

        // Declare AdminLte button
        public static IHtmlString ButtonAdminLte(this HtmlHelper html, string idElementDom, string text, TypeButton typeButton, string iconType, ButtonSetting btnSetting)
        {
            // A null setting is rejected with ArgumentException, not ArgumentNullException.
            if (btnSetting == null)
            {
                throw new ArgumentException("La configuración del botón es requerida.");
            }
            // Only these seven members become attributes; their names have no underscores, so they
            // pass through unchanged, and any left null or empty are dropped by the other
            // overload.
            var btnAction = new
            {
                btnSetting.FnCustomCallBack,
                btnSetting.Url,
                btnSetting.ModalId,
                btnSetting.FnOnOpenSuccess,
                btnSetting.FnOnCloseSuccess,
                btnSetting.FnOnOpenBefore,
                btnSetting.FnOnOpenError
            };

            // The cast routes the call to the object overload.
            return ButtonAdminLte(html, idElementDom, text, typeButton, iconType, (object)btnAction);
        }

        // AdminLte Button
        public static IHtmlString ButtonAdminLte(this HtmlHelper html, string idElementDom, string text, TypeButton typeButton, string iconType, object htmlAttributes = null)
        {

            // Parte inicial fija:
            TagBuilder button = new TagBuilder("button");
            // id and class are set first, and MergeAttributes below does not replace existing
            // keys, so an id in htmlAttributes cannot override this one.
            button.Attributes.Add("id", idElementDom);
            button.Attributes.Add("class", ClassToTypeButton(typeButton));
            TagBuilder icon = new TagBuilder("i");
            icon.Attributes.Add("class", iconType);
            // The icon markup comes before the text, which is added with a leading space and
            // without encoding.
            button.InnerHtml += icon?.ToString();
            button.InnerHtml += string.Format(" {0}", text);

            // Construcción dinamica los parametros
            RouteValueDictionary attrs = new RouteValueDictionary();
            // Reads the anonymous object's public properties as key/value pairs; a null
            // htmlAttributes gives an empty dictionary.
            RouteValueDictionary htmlAtBtn = new RouteValueDictionary(htmlAttributes);
            bool dt_table = false;
            foreach (KeyValuePair<string, object> item in htmlAtBtn)
            {
                // Any key starting with dt_ flags the button, and dt-btn-action-grid is appended
                // once after the loop.
                if (item.Key.StartsWith("dt_"))
                {
                    dt_table = true;
                }
                // Null or empty values are skipped; other keys turn underscores into hyphens, so
                // data_modal_id = "m1" becomes data-modal-id="m1".
                if (item.Value != null && !string.IsNullOrEmpty(item.Value.ToString()))
                {
                    attrs.Add(item.Key.Replace('_', '-'), item.Value);
                }
                // A class key is appended to the type classes: class = "pull-right" with Primary
                // gives "btn btn-sm btn-primary pull-right", and a null value leaves a trailing
                // space.
                if (item.Key == "class")
                {
                    button.Attributes["class"] = button.Attributes["class"] + " " + item.Value?.ToString();
                }
            }
            if (dt_table)
            {
                button.Attributes["class"] += " dt-btn-action-grid";
            }

            // replaceExisting defaults to false, so the class copy the loop put into attrs is
            // ignored and the class string built above stands.
            button.MergeAttributes(attrs);

            return MvcHtmlString.Create(button.ToString());
        }

        private static string ClassToTypeButton(TypeButton typeButton)
        {
            // Values outside the listed members, such as a cast integer, fall through to an empty
            // class string.
            switch (typeButton)
            {
                case TypeButton.Default:
                    return "btn btn-sm btn-default";
                case TypeButton.Primary:
                    return "btn btn-sm btn-primary";
                case TypeButton.Success:
                    return "btn btn-sm btn-success";
                case TypeButton.Warning:
                    return "btn btn-sm btn-warning";
                case TypeButton.Danger:
                    return "btn btn-sm btn-danger";
                case TypeButton.Info:
                    return "btn btn-sm btn-info";
                case TypeButton.XsDefault:
                    return "btn btn-xs btn-default";
                case TypeButton.XsPrimary:
                    return "btn btn-xs btn-primary";
                case TypeButton.XsSuccess:
                    return "btn btn-xs btn-success";
                case TypeButton.XsWarning:
                    return "btn btn-xs btn-warning";
                case TypeButton.XsDanger:
                    return "btn btn-xs btn-danger";
                case TypeButton.XsInfo:
                    return "btn btn-xs btn-info";
            }
            return "";
        }

        public static MvcHtmlString DateTimeFor<TModel, TProperty>(this HtmlHelper<TModel> html, Expression<Func<TModel, TProperty>> expression, object htmlAttributes = null)
        {
            // The input is the standard TextBoxFor output with the given htmlAttributes; only the
            // wrapper div and the calendar addon are added here.
            MvcHtmlString textDia = InputExtensions.TextBoxFor(html, expression, htmlAttributes);

            TagBuilder divFecha = new TagBuilder("div");
            TagBuilder spanAddSpan = new TagBuilder("span");
            TagBuilder spanAdd = new TagBuilder("span");
            // The body must be a direct property access such as m => m.Fecha; a nested m => m.A.B
            // names the div B, while a field or a converted expression leaves member or the cast
            // null and throws NullReferenceException.
            var member = (expression.Body as MemberExpression);
            string propertyName = (member.Member as System.Reflection.PropertyInfo).Name;
            divFecha.GenerateId(propertyName);
            divFecha.AddCssClass("input-group date");
            spanAddSpan.AddCssClass("input-group-addon");
            spanAdd.AddCssClass("fa fa-calendar");
            spanAddSpan.InnerHtml = spanAdd.ToString(TagRenderMode.Normal);
            // Input first, then the addon span holding the calendar icon, so the icon sits after
            // the text box.
            divFecha.InnerHtml = textDia.ToHtmlString();
            divFecha.InnerHtml += spanAddSpan.ToString(TagRenderMode.Normal);

            return MvcHtmlString.Create(divFecha.ToString(TagRenderMode.Normal));
        }
    }
}
