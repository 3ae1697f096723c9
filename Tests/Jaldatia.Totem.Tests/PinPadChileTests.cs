/*
 * Provides the shared sale fixture and checks PinPadChileImpl.RunPinPad on an approved amount and
 * on a refused amount. Venta builds a cart of two 5000 entries and one 1500 drink, three units in
 * all, with Chile, totem 1 and producer 10 as defaults. Total is taken as an argument rather than
 * computed from the cart. The cart itself adds up to 2 × 5000 + 1500 = 11500, the amount most
 * tests pass.
 */
using System;
using System.Collections.Generic;
using Jaldatia.Totem.Core.DataTransferObjects;
using Jaldatia.Totem.Core.Implementations.PinPad;
using Xunit;

namespace Jaldatia.Totem.Tests
{
    public class PinPadChileTests
    {
        public static DataVisor Venta(int total)
        {
            return new DataVisor
            {
                CartDto = new List<CartDto>
                {
                    new CartDto { id = 1, name = "Entrada General", summary = "Acceso", price = "5000", quantity = 2 },
                    new CartDto { id = 2, name = "Bebida", summary = "Lata", price = "1500", quantity = 1 }
                },
                Qty = 3,
                Total = total,
                IdTotem = "1",
                IdProductor = "10",
                Country = "CHILE",
                Moneda = "$",
                TipoVoucher = "2",
                CodigoValidacion = "2",
                FacturaNo = 77,
                TicketImage = "voucher.png",
                PrintFirst = 1
            };
        }

        [Fact]
        public void ApprovedSaleIsReadFromTheTerminalResponse()
        {
            var result = new PinPadChileImpl().RunPinPad(Venta(11500));

            Assert.Equal("Transacción Aprobada", result.estado);
            Assert.Equal(11500, result.monto);
            Assert.Equal("VI", result.marca);
            Assert.Matches("^[0-9]{6}$", result.codigo_autorizacion);
            // The authorization code is also the sixth pipe-separated field of the raw terminal
            // response.
            Assert.Equal(result.codigo_autorizacion, result.response.Split('|')[5]);
            // transaccion carries the fixture's FacturaNo, 77, as text.
            Assert.Equal("77", result.transaccion);
            Assert.Equal(2, result.productos.Count);
        }

        [Fact]
        public void ZeroAmountIsRefusedByTheTerminal()
        {
            // A zero total makes RunPinPad throw with the terminal's refusal message.
            var ex = Assert.Throws<Exception>(() => new PinPadChileImpl().RunPinPad(Venta(0)));
            Assert.Equal("Monto no permitido.", ex.Message);
        }
    }
}
