/*
 * Feeds sample firmware responses to the internal parsers and formats, checking the fields and
 * types they yield and the cases that fail. Responses are tab-separated strings. Dates use
 * ddMMyyyy, with HHmm or HHmmss appended where a time is carried.
 */
using System;
using System.Globalization;
using Telbetec.FiscalPrinterComm;
using Xunit;

namespace Telbetec.Tests
{
    public class ParsingTests
    {
        [Fact]
        public void CultureWritesAndReadsNumbersWithoutGroups()
        {
            var culture = new EFoxCulture();

            Assert.Equal("1234.50", string.Format(culture, "{0:N2}", 1234.5m));
            Assert.Equal(1234.5m, decimal.Parse("1234.50", NumberStyles.Number, culture));
            // Dates are day, month and year, zero-padded: 1 February 2027 is 01022027.
            Assert.Equal("01022027", new DateTime(2027, 2, 1).ToString("ddMMyyyy", culture));
        }

        [Fact]
        public void FirmwareUpdateInfoIsReadOnlyWhenPending()
        {
            var info = FirmwareUpdateInfo.TryParse("1\t3.2.0\t01022027103000");

            Assert.Equal("3.2.0", info.Version);
            Assert.Equal(new DateTime(2027, 2, 1, 10, 30, 0), info.MandatoryDateTime);
            // A flag of 0 gives null. So does a date of 10 digits, because ddMMyyyyHHmmss needs
            // 14.
            Assert.Null(FirmwareUpdateInfo.TryParse("0"));
            Assert.Null(FirmwareUpdateInfo.TryParse("1\t3.2.0\t0102202710"));
            Assert.Null(FirmwareUpdateInfo.TryParse(null));
        }

        [Fact]
        public void ServiceEventInfoNeedsTheTypeAskedFor()
        {
            // Asked with Fired, any known type is accepted. Type 2 reads as ScheduledCheckup, and
            // 010220271030 reads as 1 February 2027 10:30.
            Assert.True(EFoxServiceEventInfo.TryParse("2\t010220271030", InspectionRequestType.Fired, out var info));
            Assert.Equal(InspectionRequestType.ScheduledCheckup, info.RequestType);
            Assert.Equal(new DateTime(2027, 2, 1, 10, 30, 0), info.DueDateTime);
            Assert.True(EFoxServiceEventInfo.TryParse("1\t010220271030", InspectionRequestType.LowBackupBatteryPower, out info));
            // When a type is asked for, a response naming the other type fails, and a type of 0
            // fails even for Fired.
            Assert.False(EFoxServiceEventInfo.TryParse("2\t010220271030", InspectionRequestType.LowBackupBatteryPower, out info));
            Assert.False(EFoxServiceEventInfo.TryParse("0\t010220271030", InspectionRequestType.Fired, out info));
            // A date without its HHmm part fails, and a failed parse leaves info null.
            Assert.False(EFoxServiceEventInfo.TryParse("1\t01022027", InspectionRequestType.Fired, out info));
            Assert.Null(info);
        }

        [Fact]
        public void RegisteredReceiptInfoReadsTheDocumentAndTheReceipt()
        {
            // The fields are the created time, registration status 1 (Registered), server error
            // code 0, an empty server message, receipt number 42, the id and the OKP. The id and
            // OKP are taken as they stand, without the format checks of OriginalDocumentReference.
            Assert.True(EFoxRegisteredReceiptInfo.TryParse("01022027103000\t1\t0\t\t42\tO-ID\tOKP", out var info));
            Assert.Equal(new DateTime(2027, 2, 1, 10, 30, 0), info.CreatedDateTime);
            Assert.Equal(ServerRegistrationStatus.Registered, info.RegistrationStatus);
            Assert.Equal(42, info.ReceiptNumber);
            Assert.Equal("O-ID", info.ReceiptId);
            Assert.Equal("OKP", info.Okp);
            Assert.False(EFoxRegisteredReceiptInfo.TryParse("01022027103000\t1\t0\t\tx\tO-ID\tOKP", out info));
            // Four fields are only the document part, too few for a receipt.
            Assert.False(EFoxRegisteredReceiptInfo.TryParse("01022027103000\t1\t0\t", out info));
            Assert.False(EFoxRegisteredReceiptInfo.TryParse(null, out info));
        }

        [Fact]
        public void TransactionInfoReadsIdAndState()
        {
            Assert.True(EFoxTransactionInfo.TryParse("T1\t2", out var info));
            Assert.Equal("T1", info.TransactionId);
            Assert.Equal(EFoxTransactionState.Done, info.State);
            // The state must be numeric: 2 reads as Done, the word "done" fails, and a missing
            // state field fails.
            Assert.False(EFoxTransactionInfo.TryParse("T1\tdone", out info));
            Assert.False(EFoxTransactionInfo.TryParse("T1", out info));
        }

        [Fact]
        public void LicenceDataIsInvalidWhenItDoesNotParse()
        {
            var data = EFoxLicenceData.Parse(3, "Cloud\t1\t31122027");

            Assert.False(data.Invalid);
            Assert.Equal(3, data.Index);
            Assert.Equal("Cloud", data.Name);
            Assert.Equal(LicenceStateOnCloud.Active, data.State);
            Assert.Equal(new DateTime(2027, 12, 31), data.ValidTo);
            // An empty validity date is allowed and gives a null ValidTo. A short date or a
            // non-numeric state makes the record Invalid.
            Assert.Null(EFoxLicenceData.Parse(0, "Cloud\t2\t").ValidTo);
            Assert.True(EFoxLicenceData.Parse(0, "Cloud\tx\t").Invalid);
            Assert.True(EFoxLicenceData.Parse(0, "Cloud\t2\t2027").Invalid);
            Assert.True(EFoxLicenceData.Parse(0, null).Invalid);
        }

        [Fact]
        public void LocationGivesTypeAndDataAsParameters()
        {
            // Type 1 is an address followed by four fields; type 2 is followed by one free
            // description.
            Assert.Equal("1\tMain\t1\tBratislava\t81101", new EFoxLocationDefinition("Main", "1", "Bratislava", "81101").GetCommandParameters());
            Assert.Equal("2\tMarket stall", new EFoxLocationDefinition("Market stall").GetCommandParameters());
        }
    }
}
