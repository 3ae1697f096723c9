/*
 * Renders the Core HtmlHelper extensions Modal, ButtonAdminLte and DateTimeFor through an
 * HtmlHelper built over a minimal view context, then checks fragments of the produced markup. The
 * constructor calls TestSettings.KeepConfiguration before each test. Filtro is a one-property
 * model that gives DateTimeFor an expression to bind.
 */
using System;
using System.Web;
using System.Web.Mvc;
using Jaldatia.Totem.Core.Helpers;
using Xunit;

namespace Jaldatia.Totem.Tests
{
    public class HtmlHelperTests
    {
        public HtmlHelperTests()
        {
            TestSettings.KeepConfiguration();
        }

        public class Filtro
        {
            public DateTime Fecha { get; set; }
        }

        private static HtmlHelper<Filtro> Html()
        {
            // The same ViewData, holding a Filtro, is shared by the ViewContext and the ViewPage.
            // The HttpContext comes from TestSettings.Contexto with an empty string.
            var datos = new ViewDataDictionary<Filtro>(new Filtro { Fecha = new DateTime(2026, 12, 11) });
            var contexto = new ViewContext { ViewData = datos, HttpContext = new TestSettings.Contexto("") };
            return new HtmlHelper<Filtro>(contexto, new ViewPage { ViewData = datos });
        }

        [Fact]
        public void ModalHasSizeTitleBodyAndButtons()
        {
            var html = Html().Modal("resultado", "Venta", "<b>ok</b>", ModalType.Small, IconType.Ok,
                new IHtmlString[] { new HtmlString("<button>Cerrar</button>") }).ToHtmlString();

            Assert.Contains("id=\"resultado\"", html);
            Assert.Contains("class=\"modal-dialog modal-sm\"", html);
            // ModalType.Small maps to modal-sm, and IconType.Ok adds an fa-check icon before the
            // title.
            Assert.Contains("<em class=\"fa fa-check\">&nbsp;</em>Venta", html);
            // The body string is HTML-encoded inside a paragraph, so markup shows as text. Buttons
            // passed as IHtmlString are written raw, each followed by a non-breaking space.
            Assert.Contains("<p>&lt;b&gt;ok&lt;/b&gt;</p>", html);
            Assert.Contains("<button>Cerrar</button>&nbsp;", html);
        }

        [Fact]
        public void ButtonAdminLteTakesItsActionsFromTheSetting()
        {
            var setting = new ButtonSetting { Url = "/AdminLte/Support", ModalId = "modalSoporte", FnOnOpenSuccess = "ok" };

            var html = Html().ButtonAdminLte("btnSoporte", "Soporte", TypeButton.Warning, IconType.Info, setting).ToHtmlString();

            Assert.StartsWith("<button", html);
            Assert.Contains("class=\"btn btn-sm btn-warning\"", html);
            // Setting properties with values appear as attributes named after the property;
            // FnCustomCallBack, left unset, is not written.
            Assert.Contains("Url=\"/AdminLte/Support\"", html);
            Assert.Contains("ModalId=\"modalSoporte\"", html);
            Assert.DoesNotContain("FnCustomCallBack", html);
            Assert.Contains("<i class=\"fa fa-info\"></i> Soporte", html);
        }

        [Fact]
        public void ButtonAdminLteWithoutSettingIsRefused()
        {
            // The cast selects the overload that takes a ButtonSetting. Passing null must raise
            // ArgumentException with this Spanish message.
            var ex = Assert.Throws<ArgumentException>(() => Html().ButtonAdminLte("b", "x", TypeButton.Default, IconType.Blank, (ButtonSetting)null));
            Assert.Equal("La configuración del botón es requerida.", ex.Message);
        }

        [Fact]
        public void DateTimeForWrapsTheTextBoxInADateGroup()
        {
            var html = Html().DateTimeFor(m => m.Fecha, new { @class = "form-control" }).ToHtmlString();

            // The wrapping div takes the property name as its id, and the anonymous attributes
            // reach the text box named Fecha.
            Assert.StartsWith("<div class=\"input-group date\" id=\"Fecha\">", html);
            Assert.Contains("name=\"Fecha\"", html);
            Assert.Contains("class=\"form-control\"", html);
            Assert.Contains("<span class=\"input-group-addon\"><span class=\"fa fa-calendar\"></span></span>", html);
        }
    }
}
