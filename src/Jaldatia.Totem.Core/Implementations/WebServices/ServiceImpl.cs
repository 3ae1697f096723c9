/*
 * Fetches a kiosk's start-up configuration, categories, products, extras and payment methods from
 * a remote HTTP service, with optional mirroring into a local database. Each fetch also reads that
 * local database as a fallback when the remote call fails. GetInitialConfig identifies the kiosk
 * by a MAC address, either passed in or taken from GetMacAddress. Its result supplies the ids the
 * other fetch methods need. The four list fields hold the last successfully downloaded data per
 * instance, so a response carrying the empty marker returns what an earlier call on the same
 * instance stored. The class also validates and confirms QR tokens, posts payment transactions per
 * country and records sales in a remote store and, when enabled, a local one, with every failure
 * logged through the report object.
 */
namespace Jaldatia.Totem.Core.Implementations.WebServices
{
    using Jaldatia.Totem.Core.DataTransferObjects;
    using Jaldatia.Totem.Core.Implementations.Reports;
    using Jaldatia.Totem.Core.Interfaces.Reports;
    using Jaldatia.Totem.Core.Interfaces.WebServices;
    using Jaldatia.Totem.Core.ModelMappers.WebServices;
    using Jaldatia.Totem.Data.Entities;
    using Jaldatia.Totem.Resources.Core;
    using Newtonsoft.Json;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Data.Entity;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;

    /// <summary>
    /// The service impl.
    /// </summary>
    public class ServiceImpl : IService
    {
        /// <summary>
        /// The _report.
        /// </summary>
        private readonly IReport _report;

        /// <summary>
        /// The category dto.
        /// </summary>
        private List<CategoryDto> categoryDto;

        /// <summary>
        /// The product dto.
        /// </summary>
        private List<ProductoDto> productDto;

        /// <summary>
        /// The extra dto.
        /// </summary>
        private List<AdicionalesDto> extraDto;

        /// <summary>
        /// The payment dto.
        /// </summary>
        private List<PaymentDto> paymentDto;

        /// <summary>
        /// The url services.
        /// </summary>
        private readonly string urlServices = ConfigurationManager.AppSettings["UrlServices"];

        /// <summary>
        /// The url images.
        /// </summary>
        private readonly string urlImages = ConfigurationManager.AppSettings["UrlImages"];

        /// <summary>
        /// The url anticipa validar.
        /// </summary>
        private readonly string urlAnticipaValidar = ConfigurationManager.AppSettings["UrlAnticipaValidar"];

        /// <summary>
        /// The url anticipa confirmar.
        /// </summary>
        private readonly string urlAnticipaConfirmar = ConfigurationManager.AppSettings["UrlAnticipaConfirmar"];

        /// <summary>
        /// The url ruc contribuyente.
        /// </summary>
        private readonly string urlRucContribuyente = ConfigurationManager.AppSettings["UrlRucContribuyente"];

        /// <summary>
        /// The url voucher image.
        /// </summary>
        private readonly string urlVoucherImage = ConfigurationManager.AppSettings["UrlVoucherImage"];

        /// <summary>
        /// The version.
        /// </summary>
        private readonly string version = ConfigurationManager.AppSettings["Version"];

        /// <summary>
        /// The is pin pad.
        /// </summary>
        private readonly bool isPinPad = bool.Parse(ConfigurationManager.AppSettings["IsPinPad"] ?? "false");

        /// <summary>
        /// The is local.
        /// </summary>
        private readonly bool isLocal = bool.Parse(ConfigurationManager.AppSettings["IsLocal"] ?? "false");

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceImpl"/> class.
        /// </summary>
        public ServiceImpl()
        {
            // Each list starts empty, so a fetch whose first response carries the empty marker
            // returns an empty list rather than null.
            this._report = new ReportImpl();
            this.categoryDto = new List<CategoryDto>();
            this.productDto = new List<ProductoDto>();
            this.extraDto = new List<AdicionalesDto>();
            this.paymentDto = new List<PaymentDto>();
        }

        /// <summary>
        /// Gets the initial config.
        /// </summary>
        /// <param name="mac">The mac.</param>
        /// <returns>The <see cref="InitialConfigDto" />.</returns>
        public InitialConfigDto GetInitialConfig(string mac)
        {
            // Stays null until some MAC's response deserializes, and the null check after the loop
            // relies on that.
            InitialConfigDto config = null;

            // Every adapter's formatted address is used unless a specific MAC is passed, in which
            // case this list is replaced by one holding only that value.
            var macList = this.GetMacAddress();
            try
            {
                if (mac != string.Empty)
                {
                    macList = new ArrayList
                    {
                        mac
                    };
                }

                // The 10000 ms timeout bounds each single request, so with several adapters the
                // loop can wait up to ten seconds per address.
                using (var wc = new WebClientTimeout(10000))
                {
                    foreach (string item in macList)
                    {
                        // The URL is the services base, the configuration segment, the MAC and the
                        // configured version joined with a slash, for example base + segment +
                        // "00-1A-2B-3C-4D-5E/" + version.
                        var apiGetConfig = this.urlServices + LabelServices.Configuracion + item + "/" + this.version;
                        var json = wc.DownloadString(apiGetConfig);

                        // A body containing [""] means the server has nothing for this MAC, so the
                        // loop moves on; the first MAC with a real answer wins and stops the loop.
                        if (!json.Contains("[\"\"]"))
                        {
                            config = JsonConvert.DeserializeObject<InitialConfigDto>(json);
                            break;
                        }
                    }

                    // The exception thrown here when no MAC matched goes to the catch below, which
                    // may still return a cached local configuration.
                    if (config == null)
                    {
                        throw new Exception("No se ha Configurado la MAC del Tótem.");
                    }

                    // Round-tripping through the entity makes the returned DTO match exactly what
                    // is stored in the local cache.
                    var entity = InitialConfigMapper.ToEntity(config);
                    var final = InitialConfigMapper.ToDto(entity);
                    if (this.isLocal)
                    {
                        using (var local = new LocalEntities())
                        {
                            // Clearing the table before the add leaves a single cached row, which
                            // the fallback below reads with FirstOrDefault.
                            local.InitialConfig.RemoveRange(local.InitialConfig);
                            local.InitialConfig.Add(entity);
                            local.SaveChanges();
                        }
                    }

                    return final;
                }
            }
            catch (Exception e)
            {
                this._report.WriteLog("ServiceImpl => GetInitialConfig => ", e.Message);
                if (e.InnerException != null)
                {
                    this._report.WriteLog("ServiceImpl => GetInitialConfig => ", e.InnerException.Message);
                }

                // The fallback runs for any failure above, network or mapping, and returns the
                // last cached configuration even when local mirroring is off.
                try
                {
                    using (var local = new LocalEntities())
                    {
                        var initialConfig = local.InitialConfig.FirstOrDefault();

                        if (initialConfig != null)
                        {
                            return InitialConfigMapper.ToDto(initialConfig);
                        }
                        else
                        {
                            // This rethrows the exception caught by the outer catch, which the
                            // inner catch then logs a second time and replaces with a generic
                            // start-up error.
                            throw;
                        }
                    }
                }
                catch (Exception ex)
                {
                    this._report.WriteLog("ServiceImpl => GetInitialConfig => ", ex.Message);
                    if (ex.InnerException != null)
                    {
                        this._report.WriteLog("ServiceImpl => GetInitialConfig => ", ex.InnerException.Message);
                    }

                    throw new Exception("No se puede iniciar la App.");
                }
            }
        }

        /// <summary>
        /// Gets the categories.
        /// </summary>
        /// <param name="idProductor">The id productor.</param>
        /// <returns>The <see cref="List{CategoryDto}" />.</returns>
        public List<CategoryDto> GetCategories(int idProductor)
        {
            // The producer id is appended straight onto the categories segment with no separator.
            var urlCategory = this.urlServices + LabelServices.Categorias + idProductor.ToString();

            try
            {
                using (var wc = new WebClientTimeout(10000))
                {
                    var json = wc.DownloadString(urlCategory);
                    // Every string contains the empty string, so the second test is always false
                    // and the block runs exactly when the body lacks the [""] marker.
                    if (!json.Contains("[\"\"]") || !json.Contains(string.Empty))
                    {
                        var entity = CategoryMapper.ToEntity(JsonConvert.DeserializeObject<List<CategoryDto>>(json));
                        // The field is overwritten only on a real response, so a marker response
                        // returns the previous value held by this instance.
                        this.categoryDto = CategoryMapper.ToDto(entity);
                        if (this.isLocal)
                        {
                            using (var local = new LocalEntities())
                            {
                                local.Categoria.RemoveRange(local.Categoria);
                                local.Categoria.AddRange(entity);
                                local.SaveChanges();
                            }
                        }
                    }
                }

                // When local mirroring is off the data is only returned and held in the field, not
                // stored.
                return this.categoryDto;
            }
            catch (Exception ex)
            {
                this._report.WriteLog("ServiceImpl => GetCategories => ", ex.Message);
                if (ex.InnerException != null)
                {
                    this._report.WriteLog("ServiceImpl => GetCategories => ", ex.InnerException.Message);
                }

                try
                {
                    // Reached on any failure above; the local table is read whether or not local
                    // mirroring is enabled, so it holds whatever was last saved.
                    using (var local = new LocalEntities())
                    {
                        return CategoryMapper.ToDto(local.Categoria.ToList());
                    }
                }
                catch (Exception e)
                {
                    this._report.WriteLog("ServiceImpl => GetCategories => ", e.Message);
                    if (e.InnerException != null)
                    {
                        this._report.WriteLog("ServiceImpl => GetCategories => ", e.InnerException.Message);
                    }

                    // The original cause appears only in the log; callers see just this generic
                    // message.
                    throw new Exception("No se puede iniciar la App.");
                }
            }
        }

        /// <summary>
        /// Gets the product.
        /// </summary>
        /// <param name="idProductor">The id productor.</param>
        /// <param name="idTotem">The id totem.</param>
        /// <returns>The <see cref="List{ProductoDto}" />.</returns>
        public List<ProductoDto> GetProduct(int idProductor, int idTotem)
        {
            // The product URL carries both producer and kiosk ids, separated by a slash.
            var urlProduct = this.urlServices + LabelServices.Productos + idProductor.ToString() + "/" + idTotem.ToString();

            try
            {
                using (var wc = new WebClientTimeout(10000))
                {
                    var json = wc.DownloadString(urlProduct);
                    if (!json.Contains("[\"\"]") || !json.Contains(string.Empty))
                    {
                        var products = ProductoMapper.ToEntity(JsonConvert.DeserializeObject<List<ProductoDto>>(json));
                        this.productDto = ProductoMapper.ToDto(products);
                        if (this.isLocal)
                        {
                            // Products with an empty image name are skipped, so they never trigger
                            // a download.
                            var validaImagenes = new List<string>();
                            validaImagenes.AddRange(from i in products
                                                    where i.Imagen != string.Empty
                                                    select i.Imagen);

                            var imagenesLocal = new List<string>();

                            // The trailing slash makes GetDirectoryName return the Images folder
                            // itself; if that folder is missing, GetFiles throws and the method
                            // falls back to cached products.
                            imagenesLocal.AddRange(from x in Directory.GetFiles(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory + "/Content/Totem/Images/"), "*") select Path.GetFileName(x));

                            // Except has set semantics, so duplicates collapse: images a.png,
                            // b.png, a.png against local a.png give just b.png to download.
                            var diff = validaImagenes.Except(imagenesLocal).ToList();

                            foreach (var item in diff)
                            {
                                var imagesFolder = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory + "/Content/Totem/Images/");
                                // Path.Combine returns the second argument when it is rooted, so
                                // the containment check below is what keeps names from the server
                                // inside the Images folder.
                                var path = Path.Combine(imagesFolder, item);
                                // Names that resolve outside the folder, such as ..\x.png, are
                                // logged and skipped while the rest still download.
                                if (!IsInsideFolder(imagesFolder, path))
                                {
                                    this._report.WriteLog("ServiceImpl => GetProduct => ", "Imagen omitida: " + item);
                                    continue;
                                }

                                using (var wcq = new WebClientTimeout(10000))
                                {
                                    // Any failed download throws before the product table is
                                    // replaced, so the method then returns the previously cached
                                    // products.
                                    wcq.DownloadFile(this.urlImages + "/" + item, path);
                                }
                            }

                            using (var local = new LocalEntities())
                            {
                                // The table is replaced only after all images are in place, so
                                // cached rows refer to files already on disk.
                                local.Producto.RemoveRange(local.Producto);
                                local.Producto.AddRange(products);
                                local.SaveChanges();
                            }
                        }
                    }
                }

                return this.productDto;
            }
            catch (Exception ex)
            {
                this._report.WriteLog("ServiceImpl => GetProduct => ", ex.Message);
                if (ex.InnerException != null)
                {
                    this._report.WriteLog("ServiceImpl => GetProduct => ", ex.InnerException.Message);
                }

                try
                {
                    using (var local = new LocalEntities())
                    {
                        // The cached path maps with ToInfoDto, not ToDto as the online path does,
                        // so the two paths can return differently filled DTOs.
                        return ProductoMapper.ToInfoDto(local.Producto.ToList());
                    }
                }
                catch (Exception e)
                {
                    this._report.WriteLog("ServiceImpl => GetProduct => ", e.Message);
                    if (e.InnerException != null)
                    {
                        this._report.WriteLog("ServiceImpl => GetProduct => ", e.InnerException.Message);
                    }

                    // Unlike the sibling methods, this message also carries the cache failure's
                    // text.
                    throw new Exception("No se puede iniciar la App." + e.Message);
                }
            }
        }

        /// <summary>
        /// Gets the extras.
        /// </summary>
        /// <param name="idProductor">The id productor.</param>
        /// <returns>The <see cref="List{AdicionalesDto}" />.</returns>
        public List<AdicionalesDto> GetExtras(int idProductor)
        {
            // Follows the same fetch, cache and fallback steps as GetCategories, applied to
            // extras.
            var urlExtras = this.urlServices + LabelServices.Extras + idProductor.ToString();

            try
            {
                using (var wc = new WebClientTimeout(10000))
                {
                    var json = wc.DownloadString(urlExtras);
                    // As elsewhere, only the [""] marker test decides; the empty-string test is
                    // always false.
                    if (!json.Contains("[\"\"]") || !json.Contains(string.Empty))
                    {
                        var entity = AdicionalesMapper.ToEntity(JsonConvert.DeserializeObject<List<AdicionalesDto>>(json));
                        this.extraDto = AdicionalesMapper.ToDto(entity);
                        if (this.isLocal)
                        {
                            using (var local = new LocalEntities())
                            {
                                local.Adicional.RemoveRange(local.Adicional);
                                local.Adicional.AddRange(entity);
                                local.SaveChanges();
                            }
                        }
                    }
                }

                return this.extraDto;
            }
            catch (Exception ex)
            {
                this._report.WriteLog("ServiceImpl => GetExtras => ", ex.Message);
                if (ex.InnerException != null)
                {
                    this._report.WriteLog("ServiceImpl => GetExtras => ", ex.InnerException.Message);
                }

                try
                {
                    using (var local = new LocalEntities())
                    {
                        // Reads the extras table last written by a successful mirrored fetch.
                        return AdicionalesMapper.ToDto(local.Adicional.ToList());
                    }
                }
                catch (Exception e)
                {
                    this._report.WriteLog("ServiceImpl => GetExtras => ", e.Message);
                    if (e.InnerException != null)
                    {
                        this._report.WriteLog("ServiceImpl => GetExtras => ", e.InnerException.Message);
                    }

                    throw new Exception("No se puede iniciar la App.");
                }
            }
        }

        /// <summary>
        /// Gets the payment.
        /// </summary>
        /// <param name="idTotem">The id totem.</param>
        /// <returns>The <see cref="List{PaymentDto}" />.</returns>
        public List<PaymentDto> GetPayment(int idTotem)
        {
            // The kiosk id selects the payment methods; the steps mirror GetCategories.
            var urlPayment = this.urlServices + LabelServices.MediosPago + idTotem.ToString();

            try
            {
                using (var wc = new WebClientTimeout(10000))
                {
                    var json = wc.DownloadString(urlPayment);
                    // The block runs whenever the body lacks the [""] marker.
                    if (!json.Contains("[\"\"]") || !json.Contains(string.Empty))
                    {
                        var entity = PaymentMapper.ToEntity(JsonConvert.DeserializeObject<List<PaymentDto>>(json));
                        this.paymentDto = PaymentMapper.ToDto(entity);
                        if (this.isLocal)
                        {
                            using (var local = new LocalEntities())
                            {
                                local.Payment.RemoveRange(local.Payment);
                                local.Payment.AddRange(entity);
                                local.SaveChanges();
                            }
                        }
                    }
                }

                return this.paymentDto;
            }
            catch (Exception ex)
            {
                this._report.WriteLog("ServiceImpl => GetPayment => ", ex.Message);
                if (ex.InnerException != null)
                {
                    this._report.WriteLog("ServiceImpl => GetPayment => ", ex.InnerException.Message);
                }

                try
                {
                    using (var local = new LocalEntities())
                    {
                        // Fallback rows come from the last mirrored payment download.
                        return PaymentMapper.ToDto(local.Payment.ToList());
                    }
                }
                catch (Exception e)
                {
                    this._report.WriteLog("ServiceImpl => GetPayment => ", e.Message);
                    if (e.InnerException != null)
                    {
                        this._report.WriteLog("ServiceImpl => GetPayment => ", e.InnerException.Message);
                    }

                    throw new Exception("No se puede iniciar la App.");
                }
            }
        }

        /// <summary>
        /// Gets the ticket image.
        /// </summary>
        /// <param name="ticketImageName">The ticket image name.</param>
        /// <returns>The <see cref="Image" />.</returns>
        public Image GetTicketImage(string ticketImageName)
        {
            try
            {
                using (var wc = new WebClientTimeout(10000))
                {
                    // The image name is appended after a slash to the voucher image base URL and
                    // downloaded as raw bytes.
                    var data = wc.DownloadData(this.urlVoucherImage + "/" + ticketImageName);
                    // Image.FromStream requires its stream to stay open for the life of the image,
                    // so this stream must not be disposed here.
                    var ms = new MemoryStream(data);

                    return Image.FromStream(ms);
                }
            }
            catch (Exception ex)
            {
                this._report.WriteLog("ServiceImpl => GetTicketImage => ", ex.Message);
                if (ex.InnerException != null)
                {
                    this._report.WriteLog("ServiceImpl => GetTicketImage => ", ex.InnerException.Message);
                }

                // Only the message is carried into the new exception; the inner exception and
                // stack trace are dropped.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Gets the product values.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="sortDirection">The sort direction.</param>
        /// <param name="idProductor">The id productor.</param>
        /// <param name="idTotem">The id totem.</param>
        /// <param name="moneda">The moneda.</param>
        /// <returns>The <see cref="IEnumerable{ProductoDto}" />.</returns>
        public IEnumerable<ProductoDto> GetProductValues(DataTableFilterDto filter, string sortDirection, int idProductor, int idTotem, string moneda)
        {
            // There is no try block here, so network and JSON errors go straight to the caller and
            // no local cache is consulted.
            var urlProduct = this.urlServices + LabelServices.Productos + idProductor.ToString() + "/" + idTotem.ToString();
            var entity = new List<Producto>();

            using (var wc = new WebClientTimeout(10000))
            {
                var json = wc.DownloadString(urlProduct);
                // Without the marker the list stays empty and the method returns an empty result.
                if (!json.Contains("[\"\"]") || !json.Contains(string.Empty))
                {
                    entity = JsonConvert.DeserializeObject<List<Producto>>(json);
                }
            }

            // The queryable wraps an in-memory list, so the search and ordering below run as plain
            // LINQ to Objects.
            var items = entity.AsQueryable();
            IEnumerable<Producto> enumerable = items;

            if (!string.IsNullOrEmpty(filter.sSearch))
            {
                // Matching is ordinal and case-sensitive, so "cafe" does not find "Cafe".
                enumerable = items.Where(m => m.Nombre.Contains(filter.sSearch) || m.Descripcion.Contains(filter.sSearch));
            }

            Func<Producto, int> orderby = m => m.IdProducto;

            // FirstOrDefault enumerates once to see whether anything matched; ordering is applied
            // only when at least one product remains.
            if (enumerable.FirstOrDefault() != null)
            {
                // Any value other than the exact string "asc", including null, sorts by product id
                // descending.
                if (sortDirection == "asc")
                {
                    enumerable = enumerable.OrderBy(orderby);
                }
                else
                {
                    enumerable = enumerable.OrderByDescending(orderby);
                }
            }

            return ProductoMapper.ToInfoDto(enumerable.ToList());
        }

        /// <summary>
        /// Gets the sales values.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="sortDirection">The sort direction.</param>
        /// <param name="idTotem">The id totem.</param>
        /// <returns>The <see cref="IEnumerable{SalesDto}" />.</returns>
        public IEnumerable<SalesDto> GetSalesValues(DataTableFilterDto filter, string sortDirection, string idTotem)
        {
            // The context is disposed at the end of the block, so the results must be materialized
            // before it closes.
            using (var totem = new TotemEntities())
            {
                // Only today's sales for this kiosk count, compared by day, month and year of the
                // local clock, and rows with a null Insercion are excluded.
                var items = totem.Sales.Where(s => s.IdTotem == idTotem && s.Date.Day == DateTime.Now.Day && s.Date.Month == DateTime.Now.Month && s.Date.Year == DateTime.Now.Year).Where(s => s.Insercion != null).AsQueryable();

                IEnumerable<Sales> enumerable = items;

                if (!string.IsNullOrEmpty(filter.sSearch))
                {
                    // This filter is still part of the database query, since it is applied to the
                    // queryable rather than to an in-memory list.
                    enumerable = items.Where(m => m.Country.Contains(filter.sSearch) || m.WichPaid.Contains(filter.sSearch));
                }

                // Because the key is a Func and not an expression, OrderBy here sorts in memory
                // after the rows come back from the database.
                Func<Sales, int> orderby = m => m.IdSales;

                // FirstOrDefault and the ToList below each run the query against the database.
                if (enumerable.FirstOrDefault() != null)
                {
                    if (sortDirection == "asc")
                    {
                        enumerable = enumerable.OrderBy(orderby);
                    }
                    else
                    {
                        enumerable = enumerable.OrderByDescending(orderby);
                    }
                }

                // ToList runs inside the using block because enumerating after disposal of the
                // context would fail.
                return SalesMapper.ToDto(enumerable.ToList());
            }
        }

        /// <summary>
        /// Valida the qr.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="idProductor">The id productor.</param>
        /// <returns>The <see cref="ValidaQRDto" />.</returns>
        public ValidaQRDto ValidaQR(string token, int idProductor)
        {
            try
            {
                // The format template appends token and producer id as path segments, for example
                // token abc and producer 12 give base + "/abc/12".
                var url = this.urlAnticipaValidar + "/{0}/{1}";
                var validaQRParams = string.Format(
                     url,
                     token,
                     idProductor);

                using (var wc = new WebClientTimeout(10000))
                {
                    var json = wc.DownloadString(validaQRParams);
                    // The service's JSON is returned as deserialized; only transport or parsing
                    // failures reach the catch.
                    return JsonConvert.DeserializeObject<ValidaQRDto>(json);
                }
            }
            catch (Exception ex)
            {
                this._report.WriteLog("ServiceImpl => ValidaQR => ", ex.Message);
                if (ex.InnerException != null)
                {
                    this._report.WriteLog("ServiceImpl => ValidaQR => ", ex.InnerException.Message);
                }

                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Confirma the qr.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="idProductor">The id productor.</param>
        /// <param name="idTotem">The id totem.</param>
        /// <returns>The <see cref="ConfirmaQRDto" />.</returns>
        public ConfirmaQRDto ConfirmaQR(string token, int idProductor, int idTotem)
        {
            try
            {
                // Confirmation adds the kiosk id as a third segment, for example abc, 12 and 5
                // give base + "/abc/12/5".
                var url = this.urlAnticipaConfirmar + "/{0}/{1}/{2}";
                var confirmarParams = string.Format(
                    url,
                    token,
                    idProductor,
                    idTotem);

                using (var wc = new WebClientTimeout(10000))
                {
                    var json = wc.DownloadString(confirmarParams);
                    // A successful call returns the confirmation DTO as deserialized from the
                    // response body.
                    return JsonConvert.DeserializeObject<ConfirmaQRDto>(json);
                }
            }
            catch (Exception ex)
            {
                this._report.WriteLog("ServiceImpl => ConfirmaQR => ", ex.Message);
                if (ex.InnerException != null)
                {
                    this._report.WriteLog("ServiceImpl => ConfirmaQR => ", ex.InnerException.Message);
                }

                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Gets the mac address.
        /// </summary>
        /// <returns>The <see cref="ArrayList" />.</returns>
        public ArrayList GetMacAddress()
        {
            try
            {
                // The index is shared across adapters and reset by each inner loop.
                int i = 0;
                var macAddr = new ArrayList();

                var nics = NetworkInterface.GetAllNetworkInterfaces();

                if (nics != null && nics.Length != 0)
                {
                    foreach (var adapter in nics)
                    {
                        // Adapters without a hardware address give an empty byte array, which
                        // yields an empty string in the list.
                        var address = adapter.GetPhysicalAddress().GetAddressBytes();
                        var mac = string.Empty;
                        // Each byte becomes two uppercase hex digits joined by hyphens, so bytes
                        // 0x00, 0x1A, 0x2B give "00-1A-2B".
                        for (i = 0; i < address.Length; i++)
                        {
                            mac += address[i].ToString("X2");

                            if (i != address.Length - 1)
                            {
                                mac += "-";
                            }
                        }

                        // The list keeps the adapters' enumeration order, which is the order
                        // GetInitialConfig tries them.
                        macAddr.Add(mac);
                    }
                }

                return macAddr;
            }
            catch (Exception ex)
            {
                this._report.WriteLog("ServiceImpl => GetMacAddress => ", ex.Message);
                if (ex.InnerException != null)
                {
                    this._report.WriteLog("ServiceImpl => GetMacAddress => ", ex.InnerException.Message);
                }

                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Gets the contribuyente by ruc.
        /// </summary>
        /// <param name="ruc">The ruc.</param>
        /// <returns>The <see cref="DataRucDto" />.</returns>
        public DataRucDto GetContribuyenteByRuc(string ruc)
        {
            try
            {
                // The RUC is appended directly to the configured URL with no separator.
                var url = this.urlRucContribuyente + ruc;

                // A plain WebClient is used, so this call is not limited to the ten seconds the
                // other requests use and waits for the default request timeout.
                var json = new WebClient().DownloadString(url);
                return JsonConvert.DeserializeObject<DataRucDto>(json);
            }
            catch (Exception ex)
            {
                this._report.WriteLog("ServiceImpl => GetContribuyenteByRuc => ", ex.Message);
                if (ex.InnerException != null)
                {
                    this._report.WriteLog("ServiceImpl => GetContribuyenteByRuc => ", ex.InnerException.Message);
                }

                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Runs the backend.
        /// </summary>
        public void RunBackend()
        {
            // The process name is matched without an extension, and nothing is started when one
            // named index is already running.
            if (System.Diagnostics.Process.GetProcessesByName("index").Length == 0)
            {
                try
                {
                    // With shell execution the file name is resolved in the given working
                    // directory.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        UseShellExecute = true,
                        LoadUserProfile = true,
                        WorkingDirectory = @"c:\Jaldatia.Totem\backend-windows",
                        FileName = "index"
                    });
                }
                catch (Exception ex)
                {
                    this._report.WriteLog("ServiceImpl => RunBackend => ", ex.Message);
                    if (ex.InnerException != null)
                    {
                        this._report.WriteLog("ServiceImpl => RunBackend => ", ex.InnerException.Message);
                    }

                    throw new Exception(ex.Message);
                }
            }
        }

        /// <summary>
        /// Sends the transactions chile.
        /// </summary>
        /// <param name="dataVisor">The data visor.</param>
        /// <param name="pinPad">The pin pad.</param>
        /// <returns>The <see cref="TransaccionesResponseDto" />.</returns>
        public TransaccionesResponseDto SendTransactionsChile(DataVisor dataVisor, PinPadChileDto pinPad)
        {
            // The entity is built before the try, so a mapping failure reaches the caller instead
            // of the error handling below.
            var entity = TransaccionesMapper.ForEntity(dataVisor, pinPad);
            // Declared outside the try so the catch can fill ErrorLog and still return an object.
            var result = new TransaccionesResponseDto();

            try
            {
                // Transactions use a 5000 ms timeout, half that of the catalogue downloads.
                using (var wc = new WebClientTimeout(5000))
                {
                    wc.Headers[HttpRequestHeader.ContentType] = "application/json";

                    var postParams = JsonConvert.SerializeObject(entity);

                    // UploadString sends a POST with the serialized entity and the JSON content
                    // type set above.
                    result = JsonConvert.DeserializeObject<TransaccionesResponseDto>(wc.UploadString(this.urlServices + LabelServices.Transaction, postParams));
                    return result;
                }
            }
            catch (Exception ex)
            {
                // On failure the caller receives this object with only ErrorLog set.
                result.ErrorLog = ex.Message;
                // The null-conditional check sends a null pin pad to the else branch; with an
                // authorization code present, every terminal field is logged so the card payment
                // can still be traced.
                if (pinPad?.codigo_autorizacion != null)
                {
                    // Writes a blank entry ahead of the exception and pin pad details.
                    this._report.WriteLog(" ", " ");
                    this._report.WriteLog("Exception => SendTransactions => ", ex.Message);

                    this._report.WriteLog("Codigo Autorizacion: ", pinPad.codigo_autorizacion);
                    this._report.WriteLog("Codigo Comercio: ", pinPad.codigo_comercio);
                    this._report.WriteLog("Comprobante: ", pinPad.comprobante);
                    this._report.WriteLog("Cuenta: ", pinPad.cuenta);
                    this._report.WriteLog("Estado: ", pinPad.estado);
                    this._report.WriteLog("Fecha Contable: ", pinPad.fecha_contable);
                    this._report.WriteLog("Fecha Tbk: ", pinPad.fecha_tbk);
                    this._report.WriteLog("Hora Tbk: ", pinPad.hora_tbk);
                    this._report.WriteLog("Marca: ", pinPad.marca);
                    // The amount is converted to text because the log call takes strings.
                    this._report.WriteLog("Monto: ", pinPad.monto.ToString());
                    this._report.WriteLog("Ultimos Cuatro Digitos: ", pinPad.ultimos_cuatro_digitos);
                    this._report.WriteLog("Transaccion Tbk: ", pinPad.transaccion_tbk);
                    this._report.WriteLog("Transaccion: ", pinPad.transaccion);
                    this._report.WriteLog("Tipo: ", pinPad.tipo);
                }
                else
                {
                    // Without an authorization code only the pin pad setting and the error message
                    // are logged.
                    this._report.WriteLog("Estado => SendTransactionsChile", "isPinPad=" + this.isPinPad.ToString());
                    this._report.WriteLog("Exception => SendTransactionsChile", ex.Message);
                }

                return result;
            }
        }

        /// <summary>
        /// Sends the transactions peru.
        /// </summary>
        /// <param name="dataVisor">The data visor.</param>
        /// <param name="pinPad">The pin pad.</param>
        /// <returns>The <see cref="TransaccionesResponseDto" />.</returns>
        public TransaccionesResponseDto SendTransactionsPeru(DataVisor dataVisor, PinPadPeruDto pinPad)
        {
            // As with the Chile variant, a mapping failure here is thrown to the caller.
            var entity = TransaccionesMapper.ForEntityPeru(dataVisor, pinPad);

            try
            {
                using (var wc = new WebClientTimeout(5000))
                {
                    wc.Headers[HttpRequestHeader.ContentType] = "application/json";

                    var postParams = JsonConvert.SerializeObject(entity);

                    return JsonConvert.DeserializeObject<TransaccionesResponseDto>(wc.UploadString(this.urlServices + LabelServices.Transaction, postParams));
                }
            }
            catch (Exception ex)
            {
                this._report.WriteLog("ServiceImpl => SendTransactionsPeru => ", ex.Message);
                if (ex.InnerException != null)
                {
                    this._report.WriteLog("ServiceImpl => SendTransactionsPeru => ", ex.InnerException.Message);
                }

                // Failure yields an empty response with no ErrorLog, so callers cannot see the
                // cause as they can with the Chile variant.
                return new TransaccionesResponseDto();
            }
        }

        /// <summary>
        /// Sends the transactions paraguay.
        /// </summary>
        /// <param name="dataVisor">The data visor.</param>
        /// <param name="pinPad">The pin pad.</param>
        /// <param name="ruc">The ruc.</param>
        /// <returns>The <see cref="TransaccionesResponseDto" />.</returns>
        public TransaccionesResponseDto SendTransactionsParaguay(DataVisor dataVisor, PinPadParaguayDto pinPad, DataRucDto ruc)
        {
            // The RUC data is passed to the mapper along with the sale and pin pad details.
            var entity = TransaccionesMapper.ForEntityParaguay(dataVisor, pinPad, ruc);

            try
            {
                using (var wc = new WebClientTimeout(5000))
                {
                    wc.Headers[HttpRequestHeader.ContentType] = "application/json";

                    var postParams = JsonConvert.SerializeObject(entity);

                    return JsonConvert.DeserializeObject<TransaccionesResponseDto>(wc.UploadString(this.urlServices + LabelServices.Transaction, postParams));
                }
            }
            catch (Exception ex)
            {
                this._report.WriteLog("ServiceImpl => SendTransactionsParaguay => ", ex.Message);
                if (ex.InnerException != null)
                {
                    this._report.WriteLog("ServiceImpl => SendTransactionsParaguay => ", ex.InnerException.Message);
                }

                // Failures are logged and turned into an empty response rather than thrown.
                return new TransaccionesResponseDto();
            }
        }

        /// <summary>
        /// Updates the sales.
        /// </summary>
        /// <param name="dataVisor">The data visor.</param>
        /// <param name="codigoAutorizacion">The codigo autorizacion.</param>
        /// <param name="idInsert">The id insert.</param>
        /// <param name="medioPago">The medio pago.</param>
        public void UpdateSales(DataVisor dataVisor, string codigoAutorizacion, string idInsert, string medioPago)
        {
            // The mapping runs outside the try, so its exceptions reach the caller while storage
            // failures below are only logged.
            var entity = SalesMapper.ToEntity(dataVisor, codigoAutorizacion, idInsert, medioPago, this.version);
            try
            {
                // The remote write is attempted only when the report object detects an internet
                // connection, and its failure is logged without stopping the local write.
                if (this._report.IsInternet())
                {
                    try
                    {
                        using (var totem = new TotemEntities())
                        {
                            totem.Sales.Add(entity);
                            totem.SaveChanges();
                        }
                    }
                    catch (Exception ex)
                    {
                        this._report.WriteLog("ServiceImpl => UpdateSales => ", ex.Message);
                        if (ex.InnerException != null)
                        {
                            this._report.WriteLog("ServiceImpl => UpdateSales => ", ex.InnerException.Message);
                        }
                    }
                }
                // The local copy is written independently of the remote outcome, and a failure
                // here is caught by the outer handler.
                if (this.isLocal)
                {
                    using (var local = new LocalEntities())
                    {
                        local.Sales.Add(entity);
                        local.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                this._report.WriteLog("ServiceImpl => UpdateSales => ", ex.Message);
                if (ex.InnerException != null)
                {
                    this._report.WriteLog("ServiceImpl => UpdateSales => ", ex.InnerException.Message);
                }
            }
        }

        /// <summary>
        /// Determines whether a path lies within the given folder.
        /// </summary>
        /// <param name="baseFolder">The base folder.</param>
        /// <param name="path">The path.</param>
        /// <returns><c>true</c> if the path is inside the folder.</returns>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // A separator is appended after trimming so a sibling folder does not match: root
            // C:\Images\ rejects C:\Images2\a.png while accepting C:\Images\a.png.
            var root = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // GetFullPath resolves ".." segments before the prefix test, and the comparison
            // ignores case.
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The web client timeout.
        /// </summary>
        public class WebClientTimeout : WebClient
        {
            /// <summary>
            /// The timeout.
            /// </summary>
            public int timeout;

            /// <summary>
            /// Initializes a new instance of the <see cref="WebClientTimeout"/> class.
            /// </summary>
            /// <param name="timeout">The timeout.</param>
            public WebClientTimeout(int timeout)
            {
                // The value is in milliseconds and is applied to every request this client
                // creates.
                this.timeout = timeout;
            }

            /// <summary>
            /// Gets the web request.
            /// </summary>
            /// <param name="address">The address.</param>
            /// <returns>The <see cref="WebRequest" />.</returns>
            protected override WebRequest GetWebRequest(Uri address)
            {
                // Every WebClient call builds its request through this override, so the timeout
                // covers DownloadString, DownloadData, DownloadFile and UploadString alike.
                var rq = base.GetWebRequest(address);
                rq.Timeout = this.timeout;
                return rq;
            }
        }
    }
}
