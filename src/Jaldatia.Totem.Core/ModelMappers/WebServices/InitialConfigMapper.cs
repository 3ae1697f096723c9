/*
 * Copies the totem's startup configuration field by field between the InitialConfig entity and
 * InitialConfigDto. The only conversion is the totem and producer ids, which the entity holds as
 * text and the DTO as integers. Every other value passes through unchanged, so a field added to
 * one type must be added to both methods to survive a round trip.
 */
using Jaldatia.Totem.Core.DataTransferObjects;
using Jaldatia.Totem.Data.Entities;

namespace Jaldatia.Totem.Core.ModelMappers.WebServices
{
    public class InitialConfigMapper
    {
        #region ToDto
        internal static InitialConfigDto ToDto(InitialConfig service)
        {
            return new InitialConfigDto
            {
                id_productor = System.Convert.ToInt32(service.IdProductor),
                id_totem = System.Convert.ToInt32(service.IdTotem),
                pais = service.Pais,
                img_banner = service.ImageBanner,
                img_voucher = service.ImageVoucher,
                codigo_validacion = service.CodigoValidacion,
                tipo_voucher = service.TipoVoucher,
                codigo_acceso = service.CodigoAcceso,
                solicitar_nombre = service.SolicitarNombre,
                solicitar_rut = service.SolicitarRut,
                permite_factura = service.PermiteFactura,
                print_first = service.PrintFirst,
                anticipa = service.Anticipa,
                qr = service.Qr,
                codigo_comercio_interno = service.CodigoComercioInterno,
                nombre_organizador = service.NombreOrganizador,
                nombre_usuario = service.NombreUsuario,
                ubicacion = service.Ubicacion,
                pinpad_version = service.PinpadVersion,
                decimales = service.Decimales
            };
        }

        #endregion

        #region ToEntity
        internal static InitialConfig ToEntity(InitialConfigDto dto)
        {
            return new InitialConfig
            {
                IdTotem = dto.id_totem.ToString(),
                IdProductor = dto.id_productor.ToString(),
                Pais = dto.pais,
                ImageBanner = dto.img_banner,
                ImageVoucher = dto.img_voucher,
                CodigoValidacion = dto.codigo_validacion,
                TipoVoucher = dto.tipo_voucher,
                CodigoAcceso = dto.codigo_acceso,
                SolicitarNombre = dto.solicitar_nombre,
                SolicitarRut = dto.solicitar_rut,
                PermiteFactura = dto.permite_factura,
                PrintFirst = dto.print_first,
                Anticipa = dto.anticipa,
                Qr = dto.qr,
                CodigoComercioInterno = dto.codigo_comercio_interno,
                NombreOrganizador = dto.nombre_organizador,
                NombreUsuario = dto.nombre_usuario,
                Ubicacion = dto.ubicacion,
                PinpadVersion = dto.pinpad_version,
                Decimales = dto.decimales
            };
        }
        #endregion
    }
}
