/*
 * Runs FiscalPrinter through whole workflows against a printer at localhost: connecting and
 * closing, receipts and their payments, non-fiscal documents, the display, properties, counters,
 * tables, logos, bitmaps, fonts, inspections, the firmware update, the location, reports, the log,
 * licences and the drawer. Printer methods return 0 or a negative code, compared here with the
 * constants below, while argument errors in the wrapper throw. Because the printer's state
 * outlives each test, counts are compared before and after rather than as absolute values, the
 * header is put back, and every connection is opened through Connect.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Telbetec.FiscalPrinterComm;
using Xunit;

namespace Telbetec.Tests
{
    /// <summary>
    /// FiscalPrinter used against the printer stand-in, whose state lasts the whole run.
    /// </summary>
    public class PrinterTests
    {
        // The stand-in's own error codes.
        private const int WrongState = -101, BadParameter = -103, OutOfRange = -104, NotPaid = -105;
        private const int ReadOnly = -107, NoData = -108, ConnectionFailed = -201;

        /// <summary>
        /// ResetPrinter is sent on every test connection, so the last log record of a fresh
        /// connection ends with ResetPrinter, as the log test expects.
        /// </summary>
        private static FiscalPrinter Connect()
        {
            Assert.True(FiscalPrinter.TryConnectTcp("localhost", out var printer, out _, out _, out _));
            Assert.Equal(0, printer.SendSimpleCommand(SimpleCommand.ResetPrinter));
            return printer;
        }

        /// <summary>
        /// The caller must have begun the receipt. Sell adds each item, pays the summed prices
        /// exactly with payment entry 1 and closes with EndFiscalReceipt(false); for Bread 1.23 and
        /// Milk 0.99 it pays 2.22.
        /// </summary>
        private static void Sell(FiscalPrinter printer, params EFoxItemValues[] items)
        {
            foreach (var item in items)
                Assert.Equal(0, printer.SaleItem(ReceiptItemType.Sale, item));
            var total = items.Sum(item => item.Price);
            Assert.Equal(0, printer.Payment(total, total, 1));
            Assert.Equal(0, printer.EndFiscalReceipt(false));
        }

        [Fact]
        public void ConnectsOverEachLinkAndCloses()
        {
            // A successful connect still fills the out values: code 0, "No error" and an empty
            // system text.
            Assert.True(FiscalPrinter.TryConnectRS232("/dev/ttyS0", 115200, 0, out var rs232, out var code, out var text, out var system));
            Assert.Equal(0, code);
            Assert.Equal("No error", text);
            Assert.Equal("", system);
            Assert.True(FiscalPrinter.TryConnectUsb("/dev/ttyACM0", out var usb, out _, out _, out _));
            Assert.True(FiscalPrinter.TryConnectTcp("localhost", out var tcp, out _, out _, out _));

            // CloseConnection leaves the object disposed, so later calls, SaleItem included, throw
            // ObjectDisposedException. Dispose may be called twice.
            Assert.Equal(0, rs232.CloseConnection());
            Assert.Throws<ObjectDisposedException>(() => rs232.BeginNonFiscal());
            Assert.Throws<ObjectDisposedException>(() => rs232.SaleItem(ReceiptItemType.Sale, new EFoxItemValues("a", 1m, 1)));
            usb.Dispose();
            usb.Dispose();
            Assert.Throws<ObjectDisposedException>(() => usb.GetLastCommunicationError());
            Assert.Equal(0, tcp.SendSimpleCommand(SimpleCommand.SoundImmediate));
            // After a successful command LastCommandSystemException is empty; after a failing one
            // it is not null.
            Assert.Equal("", tcp.LastCommandSystemException);
            tcp.Dispose();
        }

        [Fact]
        public void FailedConnectGivesCodeAndTexts()
        {
            // A failed connect gives a null printer. An empty host or a null USB port gives
            // ConnectionFailed, while a baud rate such as 1234 gives BadParameter.
            Assert.False(FiscalPrinter.TryConnectTcp("", out var printer, out var code, out var text, out _));
            Assert.Null(printer);
            Assert.Equal(ConnectionFailed, code);
            Assert.Equal("Cannot connect to the printer", text);
            Assert.False(FiscalPrinter.TryConnectUsb(null, out printer, out code, out _, out _));
            Assert.Equal(ConnectionFailed, code);
            Assert.False(FiscalPrinter.TryConnectRS232("COM1", 1234, 0, out printer, out code, out _, out _));
            Assert.Equal(BadParameter, code);
        }

        [Fact]
        public void ErrorTextsComeInEachLanguage()
        {
            // The static GetErrorMessage returns the text's length, 15 for "Unknown command". For
            // an unknown code such as 12345 it returns BadParameter and a null text.
            Assert.Equal(15, FiscalPrinter.GetErrorMessage(MessageLanguage.English, -102, out var english));
            Assert.Equal("Unknown command", english);
            FiscalPrinter.GetErrorMessage(MessageLanguage.Slovak, -102, out var slovak);
            Assert.Equal("Neznámy príkaz", slovak);
            Assert.Equal(BadParameter, FiscalPrinter.GetErrorMessage(MessageLanguage.Default, 12345, out var none));
            Assert.Null(none);

            using (var printer = Connect())
            {
                // GetLastCommunicationError repeats the last failure's code, and setting Language
                // switches the instance's messages, here to Slovak.
                Assert.Equal(WrongState, printer.EndNonFiscal(false));
                Assert.Equal(WrongState, printer.GetLastCommunicationError());
                Assert.NotNull(printer.LastCommandSystemException);
                printer.Language = MessageLanguage.Slovak;
                printer.GetErrorMessage(printer.GetLastCommunicationError(), out var text);
                Assert.Equal("Príkaz nie je v aktuálnom stave tlačiarne povolený", text);
            }
        }

        [Fact]
        public void PrintsAPaidFiscalReceipt()
        {
            using (var printer = Connect())
            {
                // The receipt carries transaction id ORDER-1, and Coffee is 2 x 1.20 = 2.40.
                Assert.Equal(0, printer.BeginFiscalReceipt(FiscalReceiptType.Sale, FiscalReceiptSettings.PrintedForm, "ORDER-1"));
                var coffee = new EFoxItemValues("Coffee", 2.40m, 1) { Quantity = 2m, UnitPrice = 1.20m, UnitName = "ks", PreLine = "Morning offer", PostLine = "Fair trade" };
                Assert.Equal(0, printer.SaleItem(ReceiptItemType.Sale, coffee));
                // A 0.40 discount on the 2.40 item is accepted; 2.50, more than the item's price,
                // is refused.
                Assert.Equal(0, printer.ItemAdjustment(PriceAdjustmentType.Discount, "Discount", 0.40m, 1, SpecialRegulationType.NotUsed));
                Assert.Equal(BadParameter, printer.ItemAdjustment(PriceAdjustmentType.Discount, "Too much", 2.50m, 1, SpecialRegulationType.NotUsed));
                Assert.Equal(0, printer.SaleItem(ReceiptItemType.Sale, new EFoxItemValues("Tea", 3m, 2)));
                Assert.Equal(0, printer.PackageAdjustment(PriceAdjustmentType.Surcharge, "Service", new[] { 0.10m, 0.20m }));
                Assert.Equal(0, printer.SinglePurposeVoucher("GIFT-1", 5m, 1, SpecialRegulationType.NotUsed));
                Assert.Equal(0, printer.PrintRecAdvancePaymentDeduct("Advance", 1m, 1, SpecialRegulationType.NotUsed, "", "Order 7"));
                Assert.Equal(0, printer.PrintReceiptMessage(ReceiptMessageType.FreeText1, "Have a nice day"));
                Assert.Equal(0, printer.PrintReceiptSubtotal(9.30m, "Subtotal"));
                Assert.Equal(0, printer.SetCustomer(EFoxCustomerType.Ico, "12345678"));
                Assert.Equal(0, printer.SetCustomerEmailAddress("buyer@example.sk"));
                // The running total traces as 2.40 - 0.40 + 3.00 + 0.10 + 0.20 + 5.00 - 1.00 =
                // 9.30, read back as text with two decimals.
                printer.GetData(EFoxData.CurrentTotal, 0, out var total);
                Assert.Equal("9.30", total);

                // Only 5 of the 9.30 is paid, with entry 2, so closing fails with NotPaid. A
                // further 5 in cash makes 10 paid and 0.70 change due. PaymentChange hands that
                // back before the receipt closes and the printer returns to Monitor.
                Assert.Equal(0, printer.Payment(9.30m, 5m, 2));
                Assert.Equal(NotPaid, printer.EndFiscalReceipt(true));
                Assert.Equal(0, printer.PrintRecCash(5m, 1));
                printer.GetProperty(EFoxProperty.ChangeDue, out string change);
                Assert.Equal("0.70", change);
                Assert.Equal(0, printer.PaymentChange(9.30m, 0.70m, 1));
                Assert.Equal(0, printer.EndFiscalReceipt(true));
                printer.GetProperty(EFoxProperty.PrinterState, out int state);
                Assert.Equal((int)PrinterState.Monitor, state);
            }
        }

        [Fact]
        public void ObsoletePaymentFormsAndVoidCloseAReceipt()
        {
            using (var printer = Connect())
            {
#pragma warning disable 618
                Assert.Equal(0, printer.BeginFiscalReceipt(FiscalReceiptType.Sale, FiscalReceiptSettings.PrintedForm));
                Assert.Equal(0, printer.SaleItem(ReceiptItemType.Sale, new EFoxItemValues("Roll", 1m, 1)));
                Assert.Equal(BadParameter, printer.Payment(2m, 1m, 1));
                Assert.Equal(0, printer.Payment(1m, 0.50m, "Meal ticket"));
                Assert.Equal(0, printer.PrintRecCash(0.50m));
#pragma warning restore 618
                Assert.Equal(0, printer.EndFiscalReceipt(false));

                Assert.Equal(0, printer.BeginFiscalReceipt(FiscalReceiptType.Sale, FiscalReceiptSettings.PrintedForm, "ORDER-VOID"));
                Assert.Equal(0, printer.SaleItem(ReceiptItemType.Sale, new EFoxItemValues("Roll", 1m, 1)));
                // Voiding leaves the transaction Voided. With the receipt gone, a second void
                // gives WrongState.
                Assert.Equal(0, printer.VoidReceipt("Customer left"));
                Assert.Equal(0, printer.GetTransactionStatus("ORDER-VOID", out var info));
                Assert.Equal(EFoxTransactionState.Voided, info.State);
                Assert.Equal(WrongState, printer.VoidReceipt(""));
            }
        }

        [Fact]
        public void ReportsTransactionAndRegisteredReceipt()
        {
            using (var printer = Connect())
            {
                Assert.Equal(0, printer.BeginFiscalReceipt(FiscalReceiptType.Sale, FiscalReceiptSettings.PrintedForm, "ORDER-2"));
                // A transaction reads Started once its receipt is begun and Done after it closes.
                // An id never sent returns 0 with state Unknown.
                Assert.Equal(0, printer.GetTransactionStatus("ORDER-2", out var info));
                Assert.Equal(EFoxTransactionState.Started, info.State);
                Sell(printer, new EFoxItemValues("Cake", 4.50m, 1));
                Assert.Equal(0, printer.GetLastTransactionStatus(out info));
                Assert.Equal("ORDER-2", info.TransactionId);
                Assert.Equal(EFoxTransactionState.Done, info.State);
                Assert.Equal(0, printer.GetTransactionStatus("NEVER-SENT", out info));
                Assert.Equal(EFoxTransactionState.Unknown, info.State);

                Assert.Equal(0, printer.GetLastRegisteredReceiptInfo(out var receipt));
                Assert.Equal(ServerRegistrationStatus.Registered, receipt.RegistrationStatus);
                Assert.True(Math.Abs((receipt.CreatedDateTime.Value - DateTime.Now).TotalMinutes) < 10);
                var refund = new EFoxItemValues("Cake", 4.50m, 1);
                // Each of the three reference forms the registered receipt reports is accepted by
                // the setter in turn. The last one, the OKP, is what the refund keeps.
                foreach (var reference in new[] { receipt.ReceiptNumber.ToString(), receipt.ReceiptId, receipt.Okp })
                    refund.OriginalDocumentReference = reference;

                Assert.Equal(0, printer.BeginFiscalReceipt(FiscalReceiptType.Refund, FiscalReceiptSettings.PrintedForm));
                // A refund item without an original document reference is refused.
                Assert.Equal(BadParameter, printer.SaleItem(ReceiptItemType.Refund, new EFoxItemValues("Cake", 4.50m, 1)));
                Assert.Equal(0, printer.SaleItem(ReceiptItemType.Refund, refund));
                Assert.Equal(0, printer.Payment(4.50m, 4.50m, 1));
                Assert.Equal(0, printer.EndFiscalReceipt(false));
                printer.GetLastRegisteredReceiptInfo(out var next);
                // The refund is the next registered receipt: its number is one higher and its OKP
                // differs.
                Assert.Equal(receipt.ReceiptNumber + 1, next.ReceiptNumber);
                Assert.NotEqual(receipt.Okp, next.Okp);
            }
        }

        [Fact]
        public void PrintsNonFiscalDocuments()
        {
            using (var printer = Connect())
            {
                // NonFiscalRecCount carries over from earlier tests, so it is compared before and
                // after. The begun-and-ended document and PrintNonFiscalDocument add 2.
                printer.GetData(EFoxData.NonFiscalRecCount, 0, out var before);
                // Printing lines needs an open non-fiscal document, and a second BeginNonFiscal
                // while one is open is refused.
                Assert.Equal(WrongState, printer.PrintNormal("no document"));
                Assert.Equal(0, printer.BeginNonFiscal());
                Assert.Equal(WrongState, printer.BeginNonFiscal());
                // Empty and null lines are accepted.
                Assert.Equal(0, printer.PrintNormal("Order 7", "", null));
                Assert.Equal(0, printer.PrintBarcode("5901234123457", EFoxBarcodeSymbology.Ean13, EFoxBarcodeWidth.Barcode423um, 50, EFoxBarcodeAlignment.Centre, EFoxBarcodeTextPosition.Below));
                // EAN-13 data must be digits, so 12 characters with an X are refused.
                Assert.Equal(BadParameter, printer.PrintBarcode("59012341234X", EFoxBarcodeSymbology.Ean13, EFoxBarcodeWidth.Barcode423um, 50, EFoxBarcodeAlignment.Centre, EFoxBarcodeTextPosition.Below));
                Assert.Equal(0, printer.EndNonFiscal(true));
                Assert.Equal(0, printer.PrintNonFiscalDocument(false, "Line 1", "Line 2"));
                printer.GetData(EFoxData.NonFiscalRecCount, 0, out var after);
                Assert.Equal(int.Parse(before) + 2, int.Parse(after));
            }
        }

        [Fact]
        public void WritesToTheCustomerDisplay()
        {
            using (var printer = Connect())
            {
                Assert.Equal(0, printer.DisplayTextAt(15, 2, "123456"));
                Assert.Equal(BadParameter, printer.DisplayTextAt(15, 2, "1234567"));
                Assert.Equal(OutOfRange, printer.DisplayTextAt(1, 3, "x"));
                Assert.Equal(0, printer.DisplayDateAndTime());
                Assert.Equal(0, printer.ClearDisplayLine(2));
            }
        }

        [Fact]
        public void ReadsAndSetsProperties()
        {
            using (var printer = Connect())
            {
                Assert.Equal(0, printer.GetProperty(EFoxProperty.PrinterState, out int state));
                Assert.Equal((int)PrinterState.Monitor, state);
                // CashRoundPlace is set to 2 and read back, then set to 1, the value the rest of
                // the run sees.
                Assert.Equal(0, printer.SetProperty(EFoxProperty.CashRoundPlace, 2));
                printer.GetProperty(EFoxProperty.CashRoundPlace, out int place);
                Assert.Equal(2, place);
                Assert.Equal(0, printer.SetProperty(EFoxProperty.CashRoundPlace, 1));
                // A bool property is written as true and reads back as the int 1.
                Assert.Equal(0, printer.SetProperty(EFoxProperty.AutomaticDrawerOpening, true));
                printer.GetProperty(EFoxProperty.AutomaticDrawerOpening, out int opening);
                Assert.Equal(1, opening);
                Assert.Equal(0, printer.SetProperty(EFoxProperty.CurrSymbol, "€"));
                printer.GetProperty(EFoxProperty.CurrSymbol, out string symbol);
                Assert.Equal("€", symbol);
                // SerialNumber is read-only and property 25 is out of range. Reading the text
                // property ManufacturerName as an int fails in the wrapper with
                // WrapperInternalCodeValueParsingError and -1.
                Assert.Equal(ReadOnly, printer.SetProperty(EFoxProperty.SerialNumber, "X"));
                Assert.Equal(OutOfRange, printer.GetProperty((EFoxProperty)25, out string _));
                Assert.Equal(FiscalPrinter.WrapperInternalCodeValueParsingError, printer.GetProperty(EFoxProperty.ManufacturerName, out int name));
                Assert.Equal(-1, name);
            }
        }

        [Fact]
        public void CountsTotalsDataAndDates()
        {
            using (var printer = Connect())
            {
                // The before values include earlier tests' sales, so only the differences are
                // checked.
                printer.GetCounter(EFoxCounterType.Daily, EFoxCounterName.ItemCount, 0, out var itemsBefore);
                printer.GetTotalizer(EFoxCounterType.Daily, EFoxTotalizerName.ItemTotal, 1, out var totalBefore);
                printer.GetData(EFoxData.FiscalRecCount, 0, out var receiptsBefore);
                Assert.Equal(0, printer.BeginFiscalReceipt(FiscalReceiptType.Sale, FiscalReceiptSettings.PrintedForm));
                Sell(printer, new EFoxItemValues("Bread", 1.23m, 1), new EFoxItemValues("Milk", 0.99m, 2));

                Assert.Equal(0, printer.GetCounter(EFoxCounterType.Daily, EFoxCounterName.ItemCount, 0, out var items));
                Assert.Equal(itemsBefore + 2, items);
                // Index 1 matches the one item with VAT id 1, Bread.
                printer.GetCounter(EFoxCounterType.Receipt, EFoxCounterName.ItemCount, 1, out var receiptItems);
                Assert.Equal(1, receiptItems);
                Assert.Equal(0, printer.GetTotalizer(EFoxCounterType.Daily, EFoxTotalizerName.ItemTotal, 1, out var total));
                Assert.Equal(totalBefore + 1.23m, total);
                printer.GetTotalizer(EFoxCounterType.Receipt, EFoxTotalizerName.VatTotal, 1, out var vat);
                // Bread's 1.23 at the 23.00 rate of VAT entry 1 holds 0.23 VAT. The net total with
                // index 0 is 2.22 less both items' VAT, 0.23 and 0.16, giving 1.83.
                Assert.Equal(0.23m, vat);
                printer.GetTotalizer(EFoxCounterType.Receipt, EFoxTotalizerName.NetTotal, 0, out var net);
                Assert.Equal(2.22m - 0.23m - 0.16m, net);
                // Counter name 2 is out of range.
                Assert.Equal(OutOfRange, printer.GetCounter(EFoxCounterType.Daily, (EFoxCounterName)2, 0, out _));
                Assert.Equal(0, printer.GetData(EFoxData.FiscalRecCount, 0, out var receipts));
                Assert.Equal(int.Parse(receiptsBefore) + 1, int.Parse(receipts));

                Assert.Equal(0, printer.GetDate(EFoxDate.LastReceipt, out var last));
                Assert.True(Math.Abs((last.Value - DateTime.Now).TotalMinutes) < 10);
                var later = DateTime.Now.AddMinutes(5);
                // The clock accepts a time five minutes ahead and reads back within a minute of
                // it, but a time a day back is refused.
                Assert.Equal(0, printer.SetCurrentDate(later));
                printer.GetDate(EFoxDate.CurrentTime, out var now);
                Assert.True(Math.Abs((now.Value - later).TotalSeconds) < 60);
                Assert.Equal(BadParameter, printer.SetCurrentDate(DateTime.Now.AddDays(-1)));
                Assert.Equal(OutOfRange, printer.GetDate((EFoxDate)5, out _));
            }
        }

        [Fact]
        public void KeepsPaymentAndVatTables()
        {
            using (var printer = Connect())
            {
                // The obsolete SetPaymentType renames entry 3 to Check without changing its Cheque
                // type.
                Assert.Equal(0, printer.SetPaymentEntry(3, PaymentType.Cheque, "Cheque"));
                Assert.Equal(0, printer.GetPaymentEntry(3, out var type, out var name));
                Assert.Equal(PaymentType.Cheque, type);
                Assert.Equal("Cheque", name);
#pragma warning disable 618
                Assert.Equal(0, printer.SetPaymentType(3, "Check"));
                printer.GetData(EFoxData.TenderName, 3, out name);
                Assert.Equal("Check", name);
                Assert.Equal(OutOfRange, printer.GetData(EFoxData.TenderName, -1, out _));
#pragma warning restore 618
                printer.GetPaymentEntry(3, out type, out name);
                Assert.Equal(PaymentType.Cheque, type);
                Assert.Equal("Check", name);
                // Entry 11 is out of range and leaves the name null. VAT entry 1 is Vat at 23.00,
                // and entry 8 is not used.
                Assert.Equal(OutOfRange, printer.GetPaymentEntry(11, out type, out name));
                Assert.Null(name);
                Assert.Equal(0, printer.GetVatEntry(1, out var taxType, out var rate));
                Assert.Equal(TaxType.Vat, taxType);
                Assert.Equal("23.00", rate);
                printer.GetVatEntry(8, out taxType, out rate);
                Assert.Equal(TaxType.NotUsed, taxType);
            }
        }

        [Fact]
        public void SetsHeaderAndTrailerText()
        {
            using (var printer = Connect())
            {
                // The header is saved first and written back at the end because it outlives this
                // test. An empty middle line survives the round trip.
                printer.GetTextLogo(TextLogoType.Header, out var header);
                Assert.Equal(0, printer.SetTextLogo(TextLogoType.Header, new[] { "Shop", "", "Main street 2" }));
                Assert.Equal(0, printer.GetTextLogo(TextLogoType.Header, out var lines));
                Assert.Equal(new[] { "Shop", "", "Main street 2" }, lines);
                Assert.Equal(0, printer.SetTextLogo(TextLogoType.Header, header));
                // Ten trailer lines and logo type 3 throw ArgumentOutOfRangeException in the
                // wrapper.
                Assert.Throws<ArgumentOutOfRangeException>(() => printer.SetTextLogo(TextLogoType.Trailer, new string[10]));
                Assert.Throws<ArgumentOutOfRangeException>(() => printer.GetTextLogo((TextLogoType)3, out _));
            }
        }

        [Fact]
        public void UploadsAndClearsABitmap()
        {
            using (var printer = Connect())
            using (var image = new Bitmap(600, 10))
            {
                var progress = new List<int>();
                // WorkerReportsProgress is set because BackgroundWorker.ReportProgress throws
                // without it. SetBitmap sends 11 reports running from 0 to 100.
                var worker = new BackgroundWorker { WorkerReportsProgress = true };
                worker.ProgressChanged += (sender, e) => progress.Add(e.ProgressPercentage);

                Assert.Equal(0, printer.SetBitmap(image, 1, worker));
                printer.GetProperty(EFoxProperty.BitmapMemoryFreeSpace, out int free);
                // The 600-pixel-wide image takes 512 / 8 = 64 bytes per row over 10 rows, 640
                // bytes in all, so 64896 of the 65536 bytes stay free.
                Assert.Equal(65536 - 512 / 8 * 10, free);
                Assert.Equal(0, progress.First());
                Assert.Equal(100, progress.Last());
                Assert.Equal(11, progress.Count);
                // A null image clears bitmap 1 and frees all 65536 bytes, and bitmap index 9
                // throws.
                Assert.Equal(0, printer.SetBitmap(null, 1, null));
                printer.GetProperty(EFoxProperty.BitmapMemoryFreeSpace, out free);
                Assert.Equal(65536, free);
                Assert.Throws<ArgumentOutOfRangeException>(() => printer.SetBitmap(image, 9, null));
            }
        }

        [Fact]
        public void SetsAndReadsFontAttributes()
        {
            using (var printer = Connect())
            {
                // Attributes are flags and combine, and each line reads back what was set.
                // SalesPointAddress, not set here, reads None.
                Assert.Equal(0, printer.SetFontAttributes(EFoxLineGroup.Payment, 0, EFoxFontAttributes.Bold | EFoxFontAttributes.Underline));
                Assert.Equal(0, printer.GetFontAttribute(EFoxLineGroup.Payment, 0, out var attributes));
                Assert.Equal(EFoxFontAttributes.Bold | EFoxFontAttributes.Underline, attributes);
                Assert.Equal(0, printer.SetFontAttributes(EFoxIdentificationDataLine.SalesPointName, EFoxFontAttributes.DoubleHeight));
                Assert.Equal(0, printer.GetFontAttribute(EFoxIdentificationDataLine.SalesPointName, out attributes));
                Assert.Equal(EFoxFontAttributes.DoubleHeight, attributes);
                printer.GetFontAttribute(EFoxIdentificationDataLine.SalesPointAddress, out attributes);
                Assert.Equal(EFoxFontAttributes.None, attributes);
                // Line group 2 is out of range.
                Assert.Equal(OutOfRange, printer.SetFontAttributes((EFoxLineGroup)2, 0, EFoxFontAttributes.Bold));
            }
        }

        [Fact]
        public void AffirmsAndResetsInspections()
        {
            using (var printer = Connect())
            {
                // The battery request cannot be reset until it is affirmed. After the reset it
                // falls due about 30 days on.
                Assert.Equal(0, printer.GetInspectionRequest(InspectionRequestType.LowBackupBatteryPower, out var battery));
                Assert.Equal(InspectionRequestType.LowBackupBatteryPower, battery.RequestType);
                Assert.Equal(WrongState, printer.ResetBackupBatteryInspectionRequest());
                Assert.Equal(0, printer.AffirmInspectionRequest(InspectionRequestType.LowBackupBatteryPower));
                Assert.Equal(0, printer.ResetBackupBatteryInspectionRequest());
                printer.GetInspectionRequest(InspectionRequestType.LowBackupBatteryPower, out battery);
                Assert.True(Math.Abs((battery.DueDateTime - DateTime.Now.AddDays(30)).TotalHours) < 1);

                // With no request fired, asking with Fired gives NoData and a null info.
                Assert.Equal(NoData, printer.GetInspectionRequest(InspectionRequestType.Fired, out var fired));
                Assert.Null(fired);
                var due = new DateTime(2026, 1, 2, 3, 4, 0);
                // Affirming the scheduled request and resetting it with a due time makes it the
                // fired request with that time. The second reset moves it a year ahead.
                printer.AffirmInspectionRequest(InspectionRequestType.ScheduledCheckup);
                Assert.Equal(0, printer.ResetScheduledInspectionRequest(due));
                Assert.Equal(0, printer.GetInspectionRequest(InspectionRequestType.Fired, out fired));
                Assert.Equal(InspectionRequestType.ScheduledCheckup, fired.RequestType);
                Assert.Equal(due, fired.DueDateTime);
                printer.AffirmInspectionRequest(InspectionRequestType.ScheduledCheckup);
                Assert.Equal(0, printer.ResetScheduledInspectionRequest(DateTime.Now.AddYears(1)));
                Assert.Throws<ArgumentNullException>(() => printer.ResetInspectionRequest(InspectionRequestType.ScheduledCheckup, null));
            }
        }

        [Fact]
        public void DefersAndRunsTheFirmwareUpdate()
        {
            using (var printer = Connect())
            {
                // The printer offers 3.2.0 as pending with a future mandatory time. Deferring by 1
                // hides it, 73 is out of range, and 0 is accepted before the update runs.
                Assert.Equal(0, printer.GetFirmwareUpdateRequest(out var update));
                Assert.Equal("3.2.0", update.Version);
                Assert.True(update.MandatoryDateTime > DateTime.Now);
                Assert.Equal(0, printer.DeferFirmwareUpdateRequest(1));
                printer.GetFirmwareUpdateRequest(out update);
                Assert.Null(update);
                Assert.Equal(OutOfRange, printer.DeferFirmwareUpdateRequest(73));
                Assert.Equal(0, printer.DeferFirmwareUpdateRequest(0));

                // While the update runs, other commands give WrongState. ObtainProgress is polled,
                // with the loop's progress variable as its out value, and reports 25, 50, 75 and
                // 100.
                Assert.Equal(0, printer.SendSimpleCommand(SimpleCommand.UpdateFirmware));
                Assert.Equal(WrongState, printer.BeginNonFiscal());
                var steps = new List<int>();
                for (var progress = 0; progress < 100;)
                {
                    Assert.Equal(0, printer.ObtainProgress(out progress));
                    steps.Add(progress);
                }

                Assert.Equal(new[] { 25, 50, 75, 100 }, steps);
                printer.GetProperty(EFoxProperty.FiscalPrinterFirmwareVersion, out string version);
                Assert.Equal("3.2.0", version);
                // Afterwards the version is 3.2.0, nothing is pending, and another update gives
                // NoData.
                printer.GetFirmwareUpdateRequest(out update);
                Assert.Null(update);
                Assert.Equal(NoData, printer.SendSimpleCommand(SimpleCommand.UpdateFirmware));
            }
        }

        [Fact]
        public void RegistersTheLocation()
        {
            using (var printer = Connect())
            {
                // An address registers and reads back Registered with a recent time, and a
                // description registers too. An empty street is refused and a null definition
                // throws.
                Assert.Equal(0, printer.RegisterLocation(new EFoxLocationDefinition("Main", "1", "Bratislava", "81101")));
                Assert.Equal(0, printer.GetLastRegisteredLocationInfo(out var info));
                Assert.Equal(ServerRegistrationStatus.Registered, info.RegistrationStatus);
                Assert.True(Math.Abs((info.CreatedDateTime.Value - DateTime.Now).TotalMinutes) < 10);
                Assert.Equal(0, printer.RegisterLocation(new EFoxLocationDefinition("Market stall 4")));
                Assert.Equal(BadParameter, printer.RegisterLocation(new EFoxLocationDefinition("", "1", "Bratislava", "81101")));
                Assert.Throws<ArgumentNullException>(() => printer.RegisterLocation(null));
            }
        }

        [Fact]
        public void RunsEverySimpleCommandAndReport()
        {
            using (var printer = Connect())
            {
                Assert.Equal(0, printer.BeginFiscalReceipt(FiscalReceiptType.Sale, FiscalReceiptSettings.PrintedForm));
                Sell(printer, new EFoxItemValues("Bread", 1m, 1));
                printer.GetData(EFoxData.ReportCount, 0, out var reports);
                // UpdateFirmware is run through to its end by the firmware test.
                foreach (SimpleCommand command in Enum.GetValues(typeof(SimpleCommand)))
                    if (command != SimpleCommand.UpdateFirmware)
                        Assert.Equal(0, printer.SendSimpleCommand(command));

                // An undefined command value is refused by the wrapper with
                // WrapperInternalCodeUnknownCommand.
                Assert.Equal(FiscalPrinter.WrapperInternalCodeUnknownCommand, printer.SendSimpleCommand((SimpleCommand)99));
                Assert.Equal(0, printer.PrintUnsentDataMessagesReport(DateTime.Now.AddDays(-1), DateTime.Now));
                // A report range whose start is after its end is refused.
                Assert.Equal(BadParameter, printer.PrintUnsentDataMessagesReport(DateTime.Now, DateTime.Now.AddDays(-1)));
                printer.GetData(EFoxData.ReportCount, 0, out var after);
                // The report count rises by three over the commands and report calls. Afterwards
                // the daily total is 0.00 and DayOpened is 0, although a receipt was sold at the
                // start.
                Assert.Equal(int.Parse(reports) + 3, int.Parse(after));
                printer.GetData(EFoxData.DailyTotal, 0, out var daily);
                Assert.Equal("0.00", daily);
                printer.GetProperty(EFoxProperty.DayOpened, out int opened);
                Assert.Equal(0, opened);
            }
        }

        [Fact]
        public void ReadsTheLogRecordByRecord()
        {
            using (var printer = Connect())
            {
                Assert.Equal(0, printer.GetNextLogRecord(0, out var first));
                Assert.Contains("Connected", first);
                var count = 0;
                // Records are read by index from 0 until the first non-zero return. The first
                // record mentions Connected, and the last ends with ResetPrinter, sent by Connect.
                while (printer.GetNextLogRecord(count, out _) == 0)
                    count++;
                Assert.Equal(0, printer.GetNextLogRecord(count - 1, out var last));
                Assert.EndsWith("ResetPrinter", last);
                Assert.Equal(OutOfRange, printer.GetNextLogRecord(count, out _));
            }
        }

        [Fact]
        public void ReadsLicencesNoneActive()
        {
            using (var printer = Connect())
            {
                // Two licences are held, each parsing as valid and none Active. The index equal to
                // the count is out of range and gives an Invalid record.
                printer.GetProperty(EFoxProperty.LicenceCount, out int count);
                Assert.Equal(2, count);
                for (var i = 0; i < count; i++)
                {
                    Assert.Equal(0, printer.GetLicenceData(i, out var licence));
                    Assert.False(licence.Invalid);
                    Assert.NotEqual(LicenceStateOnCloud.Active, licence.State);
                }

                Assert.Equal(OutOfRange, printer.GetLicenceData(count, out var missing));
                Assert.True(missing.Invalid);
            }
        }

        [Fact]
        public void SetsPosIdsAndParagon()
        {
            using (var printer = Connect())
            {
                // The POS id and cashier id read back through GetData.
                Assert.Equal(0, printer.SetPosId("POS-0001", "Anna"));
                printer.GetData(EFoxData.PosId, 0, out var pos);
                printer.GetData(EFoxData.CashierId, 0, out var cashier);
                Assert.Equal("POS-0001", pos);
                Assert.Equal("Anna", cashier);

                var written = new DateTime(2026, 12, 1, 9, 15, 0);
                // SetParagon takes a paragon number and the time it was written, and that time
                // becomes the next receipt's created time. A time in the future is refused.
                Assert.Equal(0, printer.SetParagon(57, written));
                Assert.Equal(BadParameter, printer.SetParagon(58, DateTime.Now.AddDays(1)));
                Assert.Equal(0, printer.BeginFiscalReceipt(FiscalReceiptType.Sale, FiscalReceiptSettings.PrintedForm));
                Sell(printer, new EFoxItemValues("Bread", 1m, 1));
                printer.GetLastRegisteredReceiptInfo(out var receipt);
                Assert.Equal(written, receipt.CreatedDateTime);
            }
        }

        [Fact]
        public void OpensTheDrawer()
        {
            // This test has no using block: CloseConnection ends the connection, after which
            // OpenDrawer throws ObjectDisposedException. Drawer 1 opens and reads back as opened,
            // and drawer 4 is out of range.
            var printer = Connect();
            Assert.Equal(0, printer.OpenDrawer(1));
            printer.GetProperty(EFoxProperty.DrawerOpened, out int opened);
            Assert.Equal(1, opened);
            Assert.Equal(OutOfRange, printer.OpenDrawer(4));
            printer.CloseConnection();
            Assert.Throws<ObjectDisposedException>(() => printer.OpenDrawer(1));
        }

        [Fact]
        public void RefusesItemsOutsideAReceipt()
        {
            using (var printer = Connect())
            {
                // Items and closing need an open receipt, and a second receipt cannot begin over
                // the first. VAT id 5 is refused by the printer though the wrapper allows it, and
                // an unpaid receipt cannot close.
                Assert.Equal(WrongState, printer.SaleItem(ReceiptItemType.Sale, new EFoxItemValues("Bread", 1m, 1)));
                Assert.Equal(WrongState, printer.EndFiscalReceipt(false));
                // A null item throws ArgumentNullException in the wrapper.
                Assert.Throws<ArgumentNullException>(() => printer.SaleItem(ReceiptItemType.Sale, null));
                Assert.Equal(0, printer.BeginFiscalReceipt(FiscalReceiptType.Sale, FiscalReceiptSettings.PrintedForm));
                Assert.Equal(WrongState, printer.BeginFiscalReceipt(FiscalReceiptType.Sale, FiscalReceiptSettings.PrintedForm));
                Assert.Equal(BadParameter, printer.SaleItem(ReceiptItemType.Sale, new EFoxItemValues("Bread", 1m, 5)));
                Assert.Equal(NotPaid, printer.EndFiscalReceipt(false));
                // Nine package amounts throw, while two were accepted in the receipt test.
                Assert.Throws<ArgumentOutOfRangeException>(() => printer.PackageAdjustment(PriceAdjustmentType.Discount, "x", new decimal[9]));
            }
        }
    }
}
