/*
 * Connects to a printer over TCP and prints one two-item sale receipt paid in cash, then shows the
 * registered receipt's number, id and OKP and the library versions. Each printer call returns an
 * int code where 0 is success, and result carries the first non-zero code past the remaining
 * receipt calls, so that code is the one reported. The using block disposes the connection on
 * every return, and Main gives 0 only when the receipt and its read-back both succeed.
 */
using System;
using Telbetec.eKasaEFoxMiniRegister.PaymentSupport;
using Telbetec.FiscalPrinterComm;

namespace Example
{
    /// <summary>
    /// Prints one paid receipt of two items on the printer at the host given as the first
    /// argument ("localhost" when there is none), with the cash amount rounded as the printer is
    /// set up to round it.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var host = args.Length > 0 ? args[0] : "localhost";
            // On failure printer is null and errorCode and errorText say why; the last out value,
            // a system text, is discarded.
            if (!FiscalPrinter.TryConnectTcp(host, out var printer, out var errorCode, out var errorText, out _))
            {
                Console.WriteLine("Cannot connect to '{0}': {1} {2}", host, errorCode, errorText);
                return 1;
            }

            using (printer)
            {
                var items = new[] { new EFoxItemValues("Bread", 1.23m, 1), new EFoxItemValues("Milk", 0.99m, 2) };
                var total = 0m;
                // Payment entry 1 is made the cash entry here because Payment below pays with
                // entry 1.
                printer.SetPaymentEntry(1, PaymentType.Cash, "Cash");
                var result = printer.BeginFiscalReceipt(FiscalReceiptType.Sale, FiscalReceiptSettings.PrintedForm);
                foreach (var item in items)
                {
                    result = result != 0 ? result : printer.SaleItem(ReceiptItemType.Sale, item);
                    total += item.Price;
                }

                printer.GetProperty(EFoxProperty.CashRoundPlace, out int place);
                printer.GetProperty(EFoxProperty.CashRoundType, out int type);
                // Rounding follows the printer's own settings. With place 2 and AlwaysDown, for
                // example, the total 1.23 + 0.99 = 2.22 stays 2.22.
                var due = new PaymentValue(total).Round(place, (RoundingType)type);
                result = result != 0 ? result : printer.Payment(due.Value, 5m, 1);
                result = result != 0 ? result : printer.EndFiscalReceipt(true);
                // The receipt info is read only when every receipt call succeeded, since || stops
                // at the first true test.
                if (result != 0 || printer.GetLastRegisteredReceiptInfo(out var info) != 0)
                {
                    printer.GetErrorMessage(result, out errorText);
                    Console.WriteLine("Receipt failed: {0} {1}", result, errorText);
                    return 1;
                }

                Console.WriteLine("Total {0}, rounded to {1:0.00}", total, due);
                Console.WriteLine("Registered receipt {0}, id {1}, OKP {2}", info.ReceiptNumber, info.ReceiptId, info.Okp);
                var library = LibraryInformation.ReadLibraryInformation();
                Console.WriteLine("Wrapper {0}, native library {1}", library.WrapperVersion, library.NativeLibraryVersion);
                printer.CloseConnection();
            }

            return 0;
        }
    }
}
