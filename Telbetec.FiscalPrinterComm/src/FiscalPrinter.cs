using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace Telbetec.FiscalPrinterComm
{
    /// <summary>
    /// Employed communication with eKasa EFox FW.
    /// </summary>
    public sealed class FiscalPrinter : IDisposable
    {
        /// <summary>
        /// Represent a code which is used internally by library when an unknown simple command is requested,
        /// see <see cref="FiscalPrinter.SendSimpleCommand"/>.
        /// </summary>
        public static readonly int WrapperInternalCodeUnknownCommand = -9902;

        /// <summary>
        /// Represent a code which is used internally by wrapper to propagate problems with value parsing.
        /// </summary>
        public static readonly int WrapperInternalCodeValueParsingError = -9901;

        // TimeOut code is constant
        private const int TimeOutErrorCode = -301;

        // InspectionDateAndTimeFormat is constant
        internal const string InspectionDateTimeFormat = "ddMMyyyyHHmm";
        // FullDateAndTimeFormat is constant
        private const string FullDateAndTimeFormat = "ddMMyyyyHHmmss";
        // ReportDateAndTimeFormat is constant
        private const string ReportDateTimeFormat = "ddMMyyyyHHmm";
        // DefaultOutputTextLength is constant
        private const int defaultOutputTextLength = 250;
        // LibraryValueDecimalPlaces is constant
        private const int LibraryValueDecimalPlaces = 3;
        // PriceValueDecimalPlaces is constant
        private const int PriceValueDecimalPlaces = 2;
        // PriceValueMultiplication is constant
        private const int PriceValueMultiplication = 1000;

        // ThreeParametersFormat is constant
        private const string ThreeParametersFormat = "{0}\t{1}\t{2}";
        // TwoParametersFormat is constant
        private const string TwoParametersFormat = "{0}\t{1}";

        /// <summary>
        /// Code page 1250 is used both ways: for outgoing command text and for decoding responses
        /// and error texts.
        /// </summary>
        private static readonly Encoding encoding = Encoding.GetEncoding(1250);
        private static readonly EFoxCulture efoxFormats = new EFoxCulture();
        private static readonly byte[] emptyArray = new byte[1];

        /// <summary>
        /// 0 means closed or disposed. Every command checks it and throws ObjectDisposedException.
        /// </summary>
        private int handle;

        /// <summary>
        /// Instances exist only through the TryConnect methods, so the handle is never 0 at
        /// construction.
        /// </summary>
        private FiscalPrinter(int handle)
        {
            this.handle = handle;
        }

        /// <summary>
        /// Starts Costura's loader once, before the driver is first used: it extracts the embedded
        /// native library and preloads it.
        /// </summary>
        static FiscalPrinter()
        {
            Costura.AssemblyLoader.Attach();
        }

        internal const int MaximalVatRateIndex = 8;

        /// <summary>
        /// Gets or sets communication language.
        /// </summary>
        public MessageLanguage Language { get; set; }

        /// <summary>
        /// Gets last command system error message.
        /// </summary>
        public string LastCommandSystemException { get; private set; }

        /// <summary>
        /// Gets error message for the given code. This method may be used when there is no connection (for example connection could not be established).
        /// </summary>
        /// <param name="language">Language to get error message.</param>
        /// <param name="errorCode">Code of error.</param>
        /// <param name="errorText">Error description or null.</param>
        /// <returns>Request execution result.</returns>
        public static int GetErrorMessage(MessageLanguage language, int errorCode, out string errorText)
        {
            // Handle 0 lets error texts be looked up without any open connection.
            return GetErrorText(0, language, errorCode, out errorText);
        }

        /// <summary>
        /// Establishes communication with EFox firmware, using RS232 communication.
        /// </summary>
        /// <param name="rs232Port">RS232 port name to use. Usually "COM1" or similar.</param>
        /// <param name="speed">Communication speed, zero for default.</param>
        /// <param name="linkAddress">Address of eKasa FW to use, default is 0.</param>
        /// <param name="fiscalPrinter">FiscalPrinter instance, if successful, otherwise it is null.</param>
        /// <param name="errorCode">Error code, we should check error code after every call mainly for TimeOut error code, <see cref="FiscalPrinter.TimeOutErrorCode"/>.</param>
        /// <param name="libraryErrorMessage">Error message or null.</param>
        /// <param name="systemErrorMessage">System error message or null.</param>
        /// <returns>True, if communication is loaded, false otherwise.</returns>
        public static bool TryConnectRS232(string rs232Port, int speed, byte linkAddress, out FiscalPrinter fiscalPrinter, out int errorCode, out string libraryErrorMessage, out string systemErrorMessage)
        {
            return ProcessConnectionResult(NativeMethods.ConnectRS232(GetBinaryData(rs232Port), speed, linkAddress), out fiscalPrinter, out errorCode, out libraryErrorMessage, out systemErrorMessage);
        }

        /// <summary>
        /// Establishes communication with OF, using TCP/IP communication.
        /// </summary>
        /// <param name="tcpHost">Tcp/Ip address to connect.</param>
        /// <param name="fiscalPrinter">FiscalPrinter instance, if successful, otherwise it is null.</param>
        /// <param name="errorCode">Error code, we should check error code after every call mainly for TimeOut error code, <see cref="FiscalPrinter.TimeOutErrorCode"/>.</param>
        /// <param name="libraryErrorMessage">Error message or null.</param>
        /// <param name="systemErrorMessage">System error message or null.</param>
        /// <returns>True, if communication is loaded, false otherwise.</returns>
        public static bool TryConnectTcp(string tcpHost, out FiscalPrinter fiscalPrinter, out int errorCode, out string libraryErrorMessage, out string systemErrorMessage)
        {
            return ProcessConnectionResult(NativeMethods.ConnectTCP(GetBinaryData(tcpHost)), out fiscalPrinter, out errorCode, out libraryErrorMessage, out systemErrorMessage);
        }

        /// <summary>
        /// Establishes communication with OF, using virtual serial port emulation by USB communication.
        /// </summary>
        /// <param name="virtualSerialPort">Virtual serial port name to use.</param>
        /// <param name="fiscalPrinter">FiscalPrinter instance, if successful, otherwise it is null.</param>
        /// <param name="errorCode">Error code, we should check error code after every call mainly for TimeOut error code, <see cref="FiscalPrinter.TimeOutErrorCode"/>.</param>
        /// <param name="libraryErrorMessage">Error message or null.</param>
        /// <param name="systemErrorMessage">System error message or null.</param>
        /// <returns>True, if communication is loaded, false otherwise.</returns>
        public static bool TryConnectUsb(string virtualSerialPort, out FiscalPrinter fiscalPrinter, out int errorCode, out string libraryErrorMessage, out string systemErrorMessage)
        {
            return ProcessConnectionResult(NativeMethods.ConnectUSB(GetBinaryData(virtualSerialPort)), out fiscalPrinter, out errorCode, out libraryErrorMessage, out systemErrorMessage);
        }

        /// <summary>
        /// Post request for service event inspection limiter reset.
        /// </summary>
        /// <param name="type">Type of inspection request.</param>
        /// <returns>Request execution result.</returns>
        public int AffirmInspectionRequest(InspectionRequestType type)
        {
            return SendPrinterCommand("AffirmInspectionRequest", ((int)type).ToString(efoxFormats));
        }

        /// <summary>
        /// Begins processing of a receipt.
        /// </summary>
        /// <param name="type">Receipt type to print.</param>
        /// <param name="settings">Receipt backup setting.</param>
        /// <returns>Request execution result.</returns>
        public int BeginFiscalReceipt(FiscalReceiptType type, FiscalReceiptSettings settings)
        {
            if (this.handle == 0)
                throw new ObjectDisposedException("FiscalPrinter");

            int returnValue = NativeMethods.BeginReceipt(this.handle, (int)type, (int)settings, null);

            this.LastCommandSystemException = GetSystemErrorMessage();
            return returnValue;
        }

        /// <summary>
        /// Begins fiscal receipt with special transaction code argument.
        /// </summary>
        /// <param name="type">Receipt type to print.</param>
        /// <param name="settings">Receipts settings related to data backup.</param>
        /// <param name="transactionIdentifier">Client own transaction identifier.</param>
        /// <returns>Request execution result.</returns>
        public int BeginFiscalReceipt(FiscalReceiptType type, FiscalReceiptSettings settings, string transactionIdentifier)
        {
            if (this.handle == 0)
                throw new ObjectDisposedException("FiscalPrinter");

            int returnValue = NativeMethods.BeginReceipt(this.handle, (int)type, (int)settings, GetBinaryData(transactionIdentifier));

            this.LastCommandSystemException = GetSystemErrorMessage();
            return returnValue;
        }

        /// <summary>
        /// Begins processing of a non-fiscal documents
        /// </summary>
        /// <returns>Request execution result.</returns>
        public int BeginNonFiscal()
        {
            return SendPrinterCommand("BeginNonFiscal", null);
        }

        /// <summary>
        /// Clears displayed line.
        /// </summary>
        /// <param name="row">Line number</param>
        /// <returns>Request execution result</returns>
        public int ClearDisplayLine(int row)
        {
            return SendPrinterCommand("clearDisplay", row.ToString(efoxFormats));
        }

        /// <summary>
        /// Closes communication with eKasa firmware.
        /// </summary>
        /// <returns>Request execution result.</returns>
        public int CloseConnection()
        {
            if (this.handle == 0)
                throw new ObjectDisposedException("FiscalPrinter");

            int returnValue = NativeMethods.Disconnect(this.handle);

            this.LastCommandSystemException = GetSystemErrorMessage();
            // The handle is cleared even if Disconnect failed, so the instance is unusable
            // afterwards either way.
            handle = 0;
            return returnValue;
        }

        /// <summary>
        /// Gets defer time for firmware update.
        /// </summary>
        /// <param name="deferTime">Time in hours, may be between 0-72 hours.</param>
        /// <returns>Request execution result.</returns>
        public int DeferFirmwareUpdateRequest(int deferTime)
        {
            return SendPrinterCommand("DeferFirmwareUpdateRequest", deferTime.ToString(efoxFormats));
        }

        /// <summary>
        /// Displays date and time on customer displayed.
        /// </summary>
        /// <returns>Request execution result.</returns>
        public int DisplayDateAndTime()
        {
            // Column 0 and row 0 with no text is the request to show date and time.
            return SendPrinterCommand("DisplayTextAt", "0\t0\t");
        }

        /// <summary>
        /// Displays text on a specified position (column/row) of a customer display.
        /// </summary>
        /// <param name="column">Column of text to start.</param>
        /// <param name="row">Row of text to start.</param>
        /// <param name="text">Text to display.</param>
        /// <returns>Request execution result.</returns>
        public int DisplayTextAt(int column, int row, string text)
        {
            // Row goes first on the wire even though column is the first parameter. The text
            // follows the second tab and may be empty.
            var parameters = string.Format(efoxFormats, "{1}\t{0}\t", column, row);
            if (!string.IsNullOrEmpty(text))
                parameters += text;
            return SendPrinterCommand("DisplayTextAt", parameters);
        }

        /// <summary>
        /// Disposes <see cref="FiscalPrinter" /> object.
        /// </summary>
        public void Dispose()
        {
            // Safe to call repeatedly. After the first close the handle is 0 and later calls do
            // nothing.
            if (handle == 0)
                return;
            CloseConnection();
        }

        /// <summary>
        /// Ends processing of a fiscal receipt.
        /// </summary>
        /// <param name="separation">Value indicating whether receipt would be cut or not.</param>
        /// <returns>Request execution result.</returns>
        public int EndFiscalReceipt(bool separation)
        {
            return SendPrinterCommand("EndFiscalReceipt", separation ? "1" : "0");
        }

        /// <summary>
        /// Ends processing of a non-fiscal documents.
        /// </summary>
        /// <param name="separation">Value indicating whether document would be cut or not.</param>
        /// <returns>Request execution result.</returns>
        public int EndNonFiscal(bool separation)
        {
            return SendPrinterCommand("EndNonFiscal", separation ? "1" : "0");
        }

        /// <summary>
        /// Gets EFox firmware counter.
        /// </summary>
        /// <param name="counterType">EFox firmware counter type.</param>
        /// <param name="counterName">Counter name.</param>
        /// <param name="vatId">Vat index.</param>
        /// <param name="value">Counter value.</param>
        /// <returns>Request execution result.</returns>
        public int GetCounter(EFoxCounterType counterType, EFoxCounterName counterName, int vatId, out int value)
        {
            var arguments = string.Format(efoxFormats, ThreeParametersFormat, (int)counterType, vatId, (int)counterName);

            var firstError = SendPrinterCommand("GetCounter", arguments, out var response);

            // The whole response is parsed as one number, unlike the getters that split on tabs. A
            // null response (read error) gives a parse failure. That failure is reported only if
            // the send succeeded.
            var secondError = !int.TryParse(response, NumberStyles.Number, efoxFormats, out value);

            return GetFirstOrSecondError(firstError, WrapperInternalCodeValueParsingError, secondError);
        }

        /// <summary>
        /// Gets last EFox firmware expanded data.
        /// </summary>
        /// <param name="dataId">Data type.</param>
        /// <param name="optData">Optional data. May be EFox paragon document type (-1 - last document).</param>
        /// <param name="value">String value for this type of data.</param>
        /// <returns>Request execution result.</returns>
        public int GetData(EFoxData dataId, int optData, out string value)
        {
            string arguments;
            if (optData != 0)
                arguments = string.Format(efoxFormats, TwoParametersFormat, (int)dataId, optData);
            else
                arguments = string.Format(efoxFormats, "{0}\t", (int)dataId);

            return SendPrinterCommand("getData", arguments, out value);
        }

        /// <summary>
        /// Gets date details from EFox firmware.
        /// </summary>
        /// <param name="dateId">Date type.</param>
        /// <param name="value">Date value.</param>
        /// <returns>Request execution result.</returns>
        public int GetDate(EFoxDate dateId, out DateTime? value)
        {
            var arguments = ((int)dateId).ToString(efoxFormats);

            int firstError;
            firstError = SendPrinterCommand("getDate", arguments, out var response);

            // A response made only of '0' characters (or empty) is treated as "no date set". The
            // send error is returned, which may be 0, and value is null.
            if (firstError != 0 || string.IsNullOrEmpty(response.Trim('0')))
            {
                value = null;
                return firstError;
            }

            // The date is the second tab-separated field. A response without a tab throws
            // IndexOutOfRangeException.
            if (TryParseDate(response.Split('\t')[1], out var dt))
            {
                value = dt;
                return 0;
            }

            value = null;
            return WrapperInternalCodeValueParsingError;
        }

        /// <summary>
        /// Gets error message for the given code in the communication language <see cref="FiscalPrinter.Language"/>.
        /// </summary>
        /// <param name="errorCode">Code of error.</param>
        /// <param name="errorText">Error description or null.</param>
        /// <returns>Request execution result.</returns>
        public int GetErrorMessage(int errorCode, out string errorText)
        {
            return GetErrorText(this.handle, this.Language, errorCode, out errorText);
        }

        /// <summary>
        /// Gets firmware update info.
        /// </summary>
        /// <param name="updateInfo">FirmwareUpdateInfo instance, if successful, otherwise it is null.</param>
        /// <returns>Request execution result.</returns>
        public int GetFirmwareUpdateRequest(out FirmwareUpdateInfo updateInfo)
        {
            var returnValue = SendPrinterCommand("GetFirmwareUpdateRequest", null, out var response);
            updateInfo = FirmwareUpdateInfo.TryParse(response);
            return returnValue;
        }

        /// <summary>
        /// Gets font attribute of document line.
        /// </summary>
        /// <param name="group">Type of line.</param>
        /// <param name="optionalArgument">Optional paragon according to group.</param>
        /// <param name="attributes">Font settings.</param>
        /// <returns>Request execution result.</returns>
        public int GetFontAttribute(EFoxLineGroup group, int optionalArgument, out EFoxFontAttributes attributes)
        {
            var arguments = string.Format(efoxFormats, TwoParametersFormat, (int)group, optionalArgument);

            int firstError;
            firstError = SendPrinterCommand("GetFontAttribute", arguments, out var response);
            // An empty or null response is not a parse error. The send result is returned with
            // attributes None.
            if (string.IsNullOrEmpty(response))
            {
                attributes = EFoxFontAttributes.None;
                return firstError;
            }

            // The attribute is the second tab-separated field of the response.
            if (!VariantParse.TryParseFromArray(response.Split('\t'), 1, out int? fontAttribute) ||
                !fontAttribute.HasValue)
            {
                attributes = EFoxFontAttributes.None;
                return GetFirstOrSecondError(firstError, WrapperInternalCodeValueParsingError, true);
            }

            attributes = (EFoxFontAttributes)fontAttribute.Value;
            return firstError;
        }

        /// <summary>
        /// Gets font attribute from document identification data.
        /// </summary>
        /// <param name="identityLine">Type of identification data.</param>
        /// <param name="attributes">Font settings.</param>
        /// <returns>Request execution result.</returns>
        public int GetFontAttribute(EFoxIdentificationDataLine identityLine, out EFoxFontAttributes attributes)
        {
            return GetFontAttribute(EFoxLineGroup.IdentityData, (int)identityLine, out attributes);
        }

        /// <summary>
        /// Gets service inspection details.
        /// </summary>
        /// <param name="getType">Type of inspection request to get.</param>
        /// <param name="serviceEventInfo">Service event info, if successful, otherwise it is null.</param>
        /// <returns>Request execution result.</returns>
        public int GetInspectionRequest(InspectionRequestType getType, out EFoxServiceEventInfo serviceEventInfo)
        {
            int requestType = GetInspectionRequestNumber(getType);

            var firstError = SendPrinterCommand("GetInspectionRequest", requestType.ToString(efoxFormats), out var response);

            // An empty response counts as a parse error only when the send itself succeeded.
            if (string.IsNullOrEmpty(response))
            {
                serviceEventInfo = null;
                return GetFirstOrSecondError(firstError, WrapperInternalCodeValueParsingError, true);
            }

            var secondError = !EFoxServiceEventInfo.TryParse(response, getType, out serviceEventInfo);

            return GetFirstOrSecondError(firstError, WrapperInternalCodeValueParsingError, secondError);
        }

        /// <summary>
        /// Gets last communication com error if we do have a communication and last library call is not succeeded.
        /// </summary>
        /// <returns>Communication com error, zero otherwise.</returns>
        public int GetLastCommunicationError()
        {
            if (handle == 0)
                throw new ObjectDisposedException("FiscalPrinter");

            return NativeMethods.GetLastComError(handle);
        }

        /// <summary>
        /// Gets last registered business location info.
        /// </summary>
        /// <param name="info">Registered business location info instance, if successful, otherwise it is null.</param>
        /// <returns>Request execution result.</returns>
        public int GetLastRegisteredLocationInfo(out RegisteredDocumentInfo info)
        {
            var returnValue = SendPrinterCommand("GetLastRegisteredLocationInfo", "", out var response);
            info = RegisteredDocumentInfo.TryParse(response);
            return returnValue;
        }

        /// <summary>
        /// Gets last registered fiscal receipt data.
        /// </summary>
        /// <returns>Request execution result.</returns>
        public int GetLastRegisteredReceiptInfo(out EFoxRegisteredReceiptInfo info)
        {
            var firstError = SendPrinterCommand("GetLastRegisteredReceiptInfo", "", out var response);

            var secondError = !EFoxRegisteredReceiptInfo.TryParse(response, out info);

            return GetFirstOrSecondError(firstError, WrapperInternalCodeValueParsingError, secondError);
        }

        /// <summary>
        /// Gets last fiscal receipt processing state.
        /// </summary>
        /// <param name="state">Last known state.</param>
        /// <returns>Request execution result.</returns>
        public int GetLastTransactionStatus(out EFoxTransactionInfo state)
        {
            return GetTransactionStatus("", out state);
        }

        /// <summary>
        /// Gets next EFox firmware system log record.
        /// </summary>
        /// <param name="nextLogIndex">Index is the count of records already read. For first record query should be 0.</param>
        /// <param name="logRecord">String value for this type of data.</param>
        /// <returns>Request execution result.</returns>
        public int GetNextLogRecord(int nextLogIndex, out string logRecord)
        {
            return SendPrinterCommand("GetNextLogRecord", nextLogIndex.ToString(efoxFormats), out logRecord);
        }

        /// <summary>
        /// Gets license data value.
        /// </summary>
        /// <param name="index">Index value from zero to infinity if there is for every license item.</param>
        /// <param name="data">License value instance, if successful, otherwise is null.</param>
        /// <returns>Request execution result.</returns>
        public int GetLicenceData(int index, out EFoxLicenceData data)
        {
            int returnValue = SendPrinterCommand("GetLicenceData", index.ToString(efoxFormats), out var response);

            data = EFoxLicenceData.Parse(index, response);
            // Parse failure becomes a wrapper error only when the command succeeded, so a firmware
            // error code is never masked.
            if (data.Invalid && returnValue == 0)
                returnValue = WrapperInternalCodeValueParsingError;

            return returnValue;
        }

        /// <summary>
        /// Retrieves value of firmware property in EFox firmware.
        /// </summary>
        /// <param name="property">Property enumeration value which is used to retrieve value.</param>
        /// <param name="value">Integer value of the property, -1 if request failed.</param>
        /// <returns>Request execution result.</returns>
        public int GetProperty(EFoxProperty property, out int value)
        {
            var returnValue = GetProperty(property, out string response);

            // value is -1 on a command error and on a parse error.
            if (returnValue != 0)
            {
                value = -1;
                return returnValue;
            }

            // NumberStyles.None rejects signs and whitespace, so a property such as "-1" or " 5"
            // is reported as a parsing error.
            if (!int.TryParse(response, NumberStyles.None, efoxFormats, out value))
            {
                value = -1;
                return WrapperInternalCodeValueParsingError;
            }

            return 0;
        }

        /// <summary>
        /// Retrieves value of firmware property in EFox firmware.
        /// </summary>
        /// <param name="property">Property enumeration value which is used to retrieve value.</param>
        /// <param name="value">String which represents returned value from variant argument.</param>
        /// <returns>Request execution result.</returns>
        public int GetProperty(EFoxProperty property, out string value)
        {
            var arguments = ((int)property).ToString(efoxFormats);

            var returnValue = SendPrinterCommand("GetProperty", arguments, out var response);

            if (string.IsNullOrEmpty(response))
            {
                value = null;
                return returnValue;
            }

            var arr = response.Split('\t');

            // The value is the second tab-separated field. A non-empty response with no tab
            // throws.
            value = arr[1];

            return returnValue;
        }

        /// <summary>
        /// Retrieves information about firmware logo.
        /// </summary>
        /// <param name="logoType">Logo type.</param>
        /// <param name="logo">String[] array which consists of all text lines for
        /// logo type provided. Array size will assuming size from <see cref="FiscalPrinter.GetProperty(EFoxProperty, out int)"/>
        /// and string itself could be empty.</param>
        /// <returns>Request execution result.</returns>
        public int GetTextLogo(TextLogoType logoType, out string[] logo)
        {
            EFoxProperty firmwareProperty;
            string logoCommand;
            switch (logoType)
            {
                case TextLogoType.Header:
                    firmwareProperty = EFoxProperty.NumHeaderLines;
                    logoCommand = "getHeaderLine";
                    break;
                case TextLogoType.Trailer:
                    firmwareProperty = EFoxProperty.NumTrailerLines;
                    logoCommand = "getTrailerLine";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(logoType));
            }

            var firstError = GetProperty(firmwareProperty, out int logoLinesCount);

            if (firstError != 0)
            {
                logo = null;
                return firstError;
            }

            // The array is sized from the firmware's line-count property. Lines are then fetched
            // one by one by 1-based number.
            logo = new string[logoLinesCount];

            for (var i = 0; i < logoLinesCount; i++)
            {
                firstError = SendPrinterCommand(logoCommand, (i + 1).ToString(efoxFormats), out var response);
                // On a failure partway through, logo keeps the lines already read and nulls for
                // the rest.
                if (firstError != 0)
                    return firstError;

                var arr = response.Split('\t');
                logo[i] = arr[1];
            }

            return firstError;
        }

        /// <summary>
        /// Gets EFox firmware totalizer.
        /// </summary>
        /// <param name="counterType">EFox firmware counter type.</param>
        /// <param name="counterName">Totalizer name.</param>
        /// <param name="vatId">Vat index.</param>
        /// <param name="value">Totalizer value.</param>
        /// <returns>Request execution result.</returns>
        public int GetTotalizer(EFoxCounterType counterType, EFoxTotalizerName counterName, int vatId, out decimal value)
        {
            var arguments = string.Format(efoxFormats, ThreeParametersFormat, (int)counterType, vatId, (int)counterName);

            var firstError = SendPrinterCommand("GetTotalizer", arguments, out var response);

            var secondError = !decimal.TryParse(response, NumberStyles.Number, efoxFormats, out value);

            return GetFirstOrSecondError(firstError, WrapperInternalCodeValueParsingError, secondError);
        }

        /// <summary>
        /// Gets fiscal receipt processing state.
        /// </summary>
        /// <param name="transactionIdentifier">Our own transaction identifier or empty.</param>
        /// <param name="state">Last known state.</param>
        /// <returns>Request execution result.</returns>
        public int GetTransactionStatus(string transactionIdentifier, out EFoxTransactionInfo state)
        {
            var returnValue = SendPrinterCommand("GetTransactionStatus", transactionIdentifier, out string response);

            var secondError = !EFoxTransactionInfo.TryParse(response, out state);
            return GetFirstOrSecondError(returnValue, WrapperInternalCodeValueParsingError, secondError);
        }

        /// <summary>
        /// Retrieves information about firmware payments.
        /// </summary>
        /// <param name="id">Payment index.</param>
        /// <param name="type">Class of payment.</param>
        /// <param name="name">Payment entry name.</param>
        /// <returns>Request execution result.</returns>
        public int GetPaymentEntry(int id, out PaymentType type, out string name)
        {
            var arguments = id.ToString(efoxFormats);

            var firstError = SendPrinterCommand("GetPaymentEntry", arguments, out var response);

            if (firstError != 0)
            {
                type = PaymentType.NotUsed;
                name = null;
                return firstError;
            }

            var arr = response.Split('\t');

            // Response fields are: field 1 the name, field 2 the class. A response with fewer
            // fields throws.
            if (!int.TryParse(arr[2], NumberStyles.None, efoxFormats, out var paymentType))
            {
                type = PaymentType.NotUsed;
                name = null;
                return WrapperInternalCodeValueParsingError;
            }

            // The firmware payment class is 1-based and the enum is 0-based. SetPaymentEntry adds
            // the 1 back, so the two must stay in step.
            type = (PaymentType)(paymentType - 1);
            name = arr[1];

            return 0;
        }

        /// <summary>
        /// Retrieves information about firmwares tax entries.
        /// </summary>
        /// <param name="vatId">Tax index.</param>
        /// <param name="taxType">Tax type.</param>
        /// <param name="rate">Tax rate.</param>
        /// <returns>Request execution result.</returns>
        public int GetVatEntry(int vatId, out TaxType taxType, out string rate)
        {
            var arguments = vatId.ToString(efoxFormats);

            var firstError = SendPrinterCommand("GetVatEntry", arguments, out var response);
            if (firstError != 0)
            {
                taxType = TaxType.NotUsed;
                rate = null;
                return firstError;
            }

            var arr = response.Split('\t');
            // Field 1 is the tax type and field 2 the rate string. The rate is returned unparsed.
            if (!int.TryParse(arr[1], NumberStyles.None, efoxFormats, out var type))
            {
                taxType = TaxType.NotUsed;
                rate = null;
                return WrapperInternalCodeValueParsingError;
            }

            taxType = (TaxType)type;
            rate = arr[2];

            return firstError;
        }

        /// <summary>
        /// Adds adjustment to item price.
        /// </summary>
        /// <param name="type">Adjustment type.</param>
        /// <param name="description">Description (max.36 chars).</param>
        /// <param name="value">Adjustment value.</param>
        /// <param name="vatId">Reference to vat index used for sold goods.</param>
        /// <param name="specialRegulation">Participant of second-hand sales scheme or Tourist scheme.</param>
        /// <returns>Request execution result.</returns>
        public int ItemAdjustment(PriceAdjustmentType type, string description, decimal value, int vatId, SpecialRegulationType specialRegulation)
        {
            if (this.handle == 0)
                throw new ObjectDisposedException("FiscalPrinter");

            int returnValue = NativeMethods.ItemAdjustNum(this.handle, (int)type, GetBinaryData(description), GetTotalPrice(value), vatId, (int)specialRegulation, null, null);

            this.LastCommandSystemException = GetSystemErrorMessage();
            return returnValue;
        }

        /// <summary>
        /// Obtains progress value of last performed task.
        /// </summary>
        /// <param name="progress">Progress.</param>
        /// <returns>Request execution result.</returns>
        public int ObtainProgress(out int progress)
        {
            var firstError = SendPrinterCommand("ObtainProgress", "", out var response);

            var secondError = !int.TryParse(response, NumberStyles.None, efoxFormats, out progress);

            return GetFirstOrSecondError(firstError, WrapperInternalCodeValueParsingError, secondError);
        }

        /// <summary>
        /// Send drawer kick command.
        /// </summary>
        /// <param name="drawer">Drawer number 1-3.</param>
        /// <returns>Request execution result.</returns>
        public int OpenDrawer(int drawer)
        {
            var kickData = drawer.ToString(efoxFormats);

            return SendPrinterCommand("OpenDrawer", kickData);
        }

        /// <summary>
        /// Adds adjustment to total amount.
        /// </summary>
        /// <param name="type">Package adjustment type.</param>
        /// <param name="description">Description (max.36 chars).</param>
        /// <param name="values">Array of adjustment values, may be up to 8 elements.</param>
        /// <returns>Request execution result.</returns>
        public int PackageAdjustment(PriceAdjustmentType type, string description, decimal[] values)
        {
            if (this.handle == 0)
                throw new ObjectDisposedException("FiscalPrinter");

            if (values == null)
                throw new ArgumentNullException(nameof(values));

            if (values.Length > 8)
                throw new ArgumentOutOfRangeException(nameof(values));

            // The native call always takes exactly eight values. Slots not supplied stay 0, so a
            // shorter array sends zeros for the rest.
            var processedValues = new decimal[8];
            for (var i = 0; i < values.Length; i++)
            {
                processedValues[i] = values[i];
            }

            return NativeMethods.PackAdjust8Num(this.handle, (int)type, GetBinaryData(description),
                GetTotalPrice(processedValues[0]), GetTotalPrice(processedValues[1]),
                GetTotalPrice(processedValues[2]), GetTotalPrice(processedValues[3]), 
                GetTotalPrice(processedValues[4]), GetTotalPrice(processedValues[5]),
                GetTotalPrice(processedValues[6]), GetTotalPrice(processedValues[7]), 
                null, null);
        }

        /// <summary>
        /// Registers payment. Should be called only after BeginFiscalReceipt method.
        /// </summary>
        /// <param name="totalValue">value of purchase</param>
        /// <param name="paymentValue">customer entry of cash value</param>
        /// <param name="paymentDescription">payment description</param>
        /// <returns>Status code, when zero, request execution is successful.</returns>
        [Obsolete("No longer used by communication protocol from version 3.x; use alternate version with paymentId")]
        public int Payment(decimal totalValue, decimal paymentValue, string paymentDescription)
        {
            if (this.handle == 0)
                throw new ObjectDisposedException("FiscalPrinter");

            int returnValue = NativeMethods.PaymentNum(this.handle, GetTotalPrice(totalValue), GetTotalPrice(paymentValue), GetBinaryData(paymentDescription), null, null);

            this.LastCommandSystemException = GetSystemErrorMessage();
            return returnValue;
        }

        /// <summary>
        /// Registers payment. Should be called only after <see cref="BeginFiscalReceipt(FiscalReceiptType, FiscalReceiptSettings)"/> method.
        /// </summary>
        /// <param name="totalValue">Value of purchase.</param>
        /// <param name="exchangeValue">Customer entry (paid) of cash.</param>
        /// <param name="paymentId">Payment type identifier, see <see cref="FiscalPrinter.GetPaymentEntry"/>.</param>
        /// <returns>Status code, when zero, request execution is successful.</returns>
        public int Payment(decimal totalValue, decimal exchangeValue, int paymentId)
        {
            if (this.handle == 0)
                throw new ObjectDisposedException("FiscalPrinter");

            var returnValue = NativeMethods.PaymentIdNum(
                this.handle,
                GetTotalPrice(totalValue),
                GetTotalPrice(exchangeValue),
                paymentId,
                null,
                null);

            this.LastCommandSystemException = GetSystemErrorMessage();
            return returnValue;
        }

        /// <summary>
        /// Register payment change. Should be called only after <see cref="BeginFiscalReceipt(FiscalReceiptType, FiscalReceiptSettings)" /> method.
        /// </summary>
        /// <param name="totalValue">Value of purchase.</param>
        /// <param name="changeValue">Value of change.</param>
        /// <param name="paymentId">Payment type identifier, see <see cref="FiscalPrinter.GetPaymentEntry" />.</param>
        /// <returns>Status code, when zero, request execution is successful.</returns>
        public int PaymentChange(decimal totalValue, decimal changeValue, int paymentId)
        {
            if (this.handle == 0)
                throw new ObjectDisposedException("FiscalPrinter");

            var returnValue = NativeMethods.PaymentChangeIdNum(
                this.handle,
                GetTotalPrice(totalValue),
                GetTotalPrice(changeValue),
                paymentId,
                null,
                null);

            this.LastCommandSystemException = GetSystemErrorMessage();
            return returnValue;
        }

        /// <summary>
        /// Prints barcode.
        /// </summary>
        /// <param name="data">Data for barcode. They must comply with their terminology barcode specification.</param>
        /// <param name="terminology">Barcode terminology (code type).</param>
        /// <param name="width">Line width of barcode.</param>
        /// <param name="height">Height of barcode.</param>
        /// <param name="alignment">Barcode alignment.</param>
        /// <param name="textPosition">Position of text which is usually encoded with barcode.</param>
        /// <returns>Request execution result.</returns>
        public int PrintBarcode(string data, EFoxBarcodeSymbology terminology, EFoxBarcodeWidth width, int height, EFoxBarcodeAlignment alignment, EFoxBarcodeTextPosition textPosition)
        {
            string arguments = string.Format(efoxFormats, "{0}\t{1}\t{2}\t{3}\t{4}\t{5}", data, (int)terminology, height, (int)width, (int)alignment, (int)textPosition);

            return SendPrinterCommand("PrintBarcode", arguments);
        }

        /// <summary>
        /// Prints all arguments as a non-fiscal document. A convenient way to print all lines at once, instead of using PrintNormal, BeginNonFiscal and EndNonFiscal commands.
        /// </summary>
        /// <param name="separation">Value indicating whether document would be cut or not.</param>
        /// <param name="lines">Lines to print.</param>
        /// <returns>Request execution result.</returns>
        public int PrintNonFiscalDocument(bool separation, params string[] lines)
        {
            var firstError = BeginNonFiscal();
            if (firstError != 0)
                return firstError;

            firstError = PrintNormal(lines);
            // Only a timeout skips EndNonFiscal. For other print errors the document is still
            // closed, and the print error still wins over any close error.
            if (firstError == TimeOutErrorCode)
                return firstError;

            var secondError = EndNonFiscal(separation);

            return GetFirstOrSecondError(firstError, secondError, secondError != 0);
        }

        /// <summary>
        /// Adds a text to the receipt, document.
        /// </summary>
        /// <param name="lines">Lines of text to print.</param>
        /// <returns>Request execution result.</returns>
        public int PrintNormal(params string[] lines)
        {
            // Nothing is sent for null or empty input, and 0 (success) is returned.
            if (lines == null || lines.Length == 0)
                return 0;

            var firstError = 0;
            foreach (var line in lines)
            {
                // An empty or null line is sent as one space so that it prints as a blank line.
                firstError = SendPrinterCommand("PrintNormal", string.IsNullOrEmpty(line) ? " " : line);
                if (firstError != 0)
                    break;
            }

            return firstError;
        }

        /// <summary>
        /// Deducts an advance payment on the receipt.
        /// </summary>
        /// <param name="description">Description text - up to 36 chars.</param>
        /// <param name="amount">Payment volume. The payment is substracted from the income, if it is a fiscal receipt.</param>
        /// <param name="vatId">Reference to index used for sold goods.</param>
        /// <param name="specialRegulation">Participant of second-hand sales scheme or Tourist scheme.</param>
        /// <param name="preLine">Text printed before purchased goods.</param>
        /// <param name="postLine">Text printed after purchased goods.</param>
        /// <returns>Request execution result.</returns>
        public int PrintRecAdvancePaymentDeduct(string description, decimal amount, int vatId, SpecialRegulationType specialRegulation, string preLine, string postLine)
        {
            // N2 uses the efoxFormats group and decimal separators. Those must match what the
            // firmware parses.
            var arguments = string.Format(efoxFormats, "{0}\t{1:N2}\t{2}\t{3}\t{4}\t{5}", description, amount, vatId, (int)specialRegulation, preLine, postLine);

            return SendPrinterCommand("PrintRecAdvancePaymentDeduct", arguments);
        }

        /// <summary>
        /// Terminates receipt by payment. To close receipt, this method must be called.
        /// </summary>
        /// <param name="amount">Amount reecived from customer.</param>
        /// <returns>Request execution result.</returns>
        [Obsolete("No longer used by communication protocol from version 3.x; use the alternate function with paymentIndex")]
        public int PrintRecCash(decimal amount)
        {
            return SendPrinterCommand("PrintRecCash", amount.ToString("N2", efoxFormats));
        }

        /// <summary>
        /// Terminates receipt by payment. To close receipt, this method must be called.
        /// </summary>
        /// <param name="amount">Amount received from customer.</param>
        /// <param name="paymentIndex">Payment type index.</param>
        /// <returns>Request execution result.</returns>
        public int PrintRecCash(decimal amount, int paymentIndex)
        {
            return SendPrinterCommand("PrintRecCash", string.Format(efoxFormats, "{0:N2}\t{1}", amount, paymentIndex));
        }

        /// <summary>
        /// Adds a text message for printing to the receipt.
        /// </summary>
        /// <param name="type">Message type.</param>
        /// <param name="message">Message text. Maximum is 32 characters.</param>
        /// <returns>Request execution result.</returns>
        public int PrintReceiptMessage(ReceiptMessageType type, string message)
        {
            return SendPrinterCommand("pRM", string.Format(efoxFormats, TwoParametersFormat, (int)type, message));
        }

        /// <summary>
        /// Adds an amount subtotal of the receipt sold items to the receipt. Usage of this method is optional and does not directly affects to fiscal receipt.<br />
        /// This method calculates the subtotal and prints it with the message in the post_line argument.<br />
        /// Printer control codes in this message will be ignored. <br />
        /// Number of subtotals per receipt could be limited.<br />
        /// </summary>
        /// <param name="amount">Subtotal of sold items. It is not compared with original amount. Just printed.</param>
        /// <param name="postLine">Post-line message.</param>
        /// <returns>Request execution result.</returns>
        public int PrintReceiptSubtotal(decimal amount, string postLine)
        {
            return SendPrinterCommand("printRecSubtotal", amount.ToString("N2", efoxFormats) + "\t" + postLine);
        }

        /// <summary>
        /// Prints report of unsent messages on fiscal printer.
        /// </summary>
        /// <param name="from">Start date.</param>
        /// <param name="to">End date.</param>
        /// <returns>Request execution result.</returns>
        public int PrintUnsentDataMessagesReport(DateTime from, DateTime to)
        {
            // The two leading fixed fields are sent before the range. The range bounds use minute
            // precision.
            var arguments = string.Format(efoxFormats, "1\t1\t{0:" + ReportDateTimeFormat + "}\t{1:" + ReportDateTimeFormat + "}", from, to);

            return SendPrinterCommand("PrintUnsentDataMsgReport", arguments);
        }

        /// <summary>
        /// Sends business location registration message.
        /// </summary>
        /// <param name="location">Location data being registered.</param>
        /// <returns>Request execution result.</returns>
        public int RegisterLocation(EFoxLocationDefinition location)
        {
            if (location == null)
                throw new ArgumentNullException(nameof(location));

            return SendPrinterCommand("RegisterLocation", location.GetCommandParameters());
        }


        /// <summary>
        /// Post request for backup battery inspection limiter reset.
        /// </summary>
        /// <returns>Request execution result.</returns>
        public int ResetBackupBatteryInspectionRequest()
        {
            // The backup battery limiter is always reset to the fixed value "30".
            return this.ResetInspectionRequest(InspectionRequestType.LowBackupBatteryPower, "30");
        }

        /// <summary>
        /// Post request for service event inspection limiter reset. Should be called only after <see cref="AffirmInspectionRequest"/> method.
        /// </summary>
        /// <param name="type">Inspection request type.</param>
        /// <param name="limitValue">New inspection limiter setting.</param>
        /// <returns>Request execution result.</returns>
        public int ResetInspectionRequest(InspectionRequestType type, string limitValue)
        {
            if (limitValue == null)
                throw new ArgumentNullException(nameof(limitValue));

            // limitValue is sent verbatim after the type. Null is rejected instead of being sent
            // as an empty field.
            string arguments = ((int)type).ToString(efoxFormats) + '\t' + limitValue;

            return SendPrinterCommand("ResetInspectionRequest", arguments);
        }

        /// <summary>
        /// Post request for scheduled inspection time.
        /// </summary>
        /// <param name="scheduledDateTime">Inspection time and date.</param>
        /// <returns>Request execution result.</returns>
        public int ResetScheduledInspectionRequest(DateTime scheduledDateTime)
        {
            // Scheduled inspection time is sent with minute precision.
            return ResetInspectionRequest(InspectionRequestType.ScheduledCheckup, scheduledDateTime.ToString(InspectionDateTimeFormat, efoxFormats));
        }

        /// <summary>
        /// Adds item to a fiscal receipt. Item price and quantity appear on the receipt.
        /// </summary>
        /// <param name="type">Sale type.</param>
        /// <param name="item">Receipt item properties.</param>
        /// <returns>Request execution result.</returns>
        public int SaleItem(ReceiptItemType type, EFoxItemValues item)
        {
            if (this.handle == 0)
                throw new ObjectDisposedException("FiscalPrinter");

            if (item == null)
                throw new ArgumentNullException(nameof(item));

            int returnValue = NativeMethods.SaleItemNum(this.handle, (int)type, GetBinaryData(item.Name), GetTotalPrice(item.Price), GetNumberValue(item.Quantity), item.VatId, (int)item.SpecialRegulation, GetNumberValue(item.UnitPrice), GetBinaryData(item.UnitName), GetBinaryData(item.OriginalDocumentReference), GetBinaryData(item.PreLine), GetBinaryData(item.PostLine));

            this.LastCommandSystemException = GetSystemErrorMessage();
            return returnValue;
        }

        /// <summary>
        /// Sends simple firmware command.
        /// </summary>
        /// <param name="command">Command to send.</param>
        /// <returns>Request execution result.</returns>
        public int SendSimpleCommand(SimpleCommand command)
        {
            // An undefined enum value is never sent. The command name is the enum member name, so
            // renaming a member changes the wire command.
            if (Enum.IsDefined(typeof(SimpleCommand), command))
                return SendPrinterCommand(command.ToString(), null);

            return WrapperInternalCodeUnknownCommand;
        }

        /// <summary>
        /// Uploads a picture to EFox firmware (bitmap images).
        /// </summary>
        /// <param name="image">Image to upload.</param>
        /// <param name="index">Index of bitmap. Range 1-8.</param>
        /// <param name="worker">BackgroundWorker class instance that is used to report progress to the appointed UI thread, this parameter may null.</param>
        /// <returns>Request execution result.</returns>
        public int SetBitmap(Image image, int index, BackgroundWorker worker)
        {
            // Bitmap slots are 1 through 8. Anything else throws before contacting the printer.
            if (!ValidateMinMax(index, 1, 8))
                throw new ArgumentOutOfRangeException(nameof(index));

            // A null image clears the slot with a zero-size header ("0;0").
            if (image == null)
                return SendPrinterCommand("SetBitmap", index.ToString(efoxFormats) + "\t0\t0;0");

            int firstError;
            firstError = GetProperty(EFoxProperty.BitmapWidth, out int maximalWidth);
            if (firstError != 0)
                return firstError;

            // The width is capped at the printer-reported maximum and the height at 512 rows. The
            // image is then scaled, not cropped, to this size by the Bitmap constructor.
            var width = Math.Min(image.Width, maximalWidth);

            var height = Math.Min(image.Height, 512);

            // An image clipped to zero width or height is sent as an empty bitmap, the same as
            // passing null. This clears the slot instead of failing.
            if (Math.Min(width, height) <= 0)
                return SendPrinterCommand("SetBitmap", index.ToString(efoxFormats) + "\t0\t0;0");

            // The header command (row 0) announces the width and height before any row data is
            // sent. Rows are then numbered from 1. A failed header aborts before any row is sent.
            firstError = SendPrinterCommand("SetBitmap", string.Format(efoxFormats, "{0}\t0\t{1};{2}", index, width, height));
            if (firstError != 0)
                return firstError;

            worker?.ReportProgress(0);

            using (var workingBmp = new Bitmap(image, new Size(width, height)))
            {
                var rect = new Rectangle(0, 0, width, height);
                var data = workingBmp.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

                var ptr = data.Scan0;
                // Stride may include padding beyond width*4 bytes. Those padding bytes are also
                // passed to GetBitmapLine and become extra trailing pixels. With 32bpp the stride
                // equals width*4, so no padding occurs.
                var datalen = Math.Abs(data.Stride);
                var line = new byte[datalen];

                for (var i = 0; i < height; i++)
                {
                    // Rows are copied one at a time from the locked buffer. The offset assumes
                    // top-down rows, i * stride from Scan0.
                    Marshal.Copy((IntPtr)(ptr.ToInt64() + i * datalen), line, 0, datalen);
                    var arguments = string.Format(efoxFormats, "{0}\t{1}\t", index, i + 1) + GetBitmapLine(line);
                    firstError = SendPrinterCommand("SetBitmap", arguments);
                    // An early return leaves the bitmap locked, but the using block still disposes
                    // it.
                    if (firstError != 0)
                        return firstError;
                    // Progress runs from 0 to 100. Example: with height 200, row 50 reports 25.
                    worker?.ReportProgress(100 * (i + 1) / height);
                }

                workingBmp.UnlockBits(data);

                return firstError;
            }
        }

        /// <summary>
        /// Sets new time and date reference value.
        /// </summary>
        /// <param name="dateTime">New date and time.</param>
        /// <returns>Request execution result.</returns>
        public int SetCurrentDate(DateTime dateTime)
        {
            // The time is converted to local time before formatting. A DateTime of kind
            // Unspecified is treated as UTC by ToLocalTime and shifted.
            string arguments = dateTime.ToLocalTime().ToString(FullDateAndTimeFormat, efoxFormats);

            return SendPrinterCommand("SetDate", arguments);
        }

        /// <summary>
        /// Sets identifier for the customer.
        /// </summary>
        /// <param name="customerType">Identification type of the customer.</param>
        /// <param name="identifier">Customer identifier.</param>
        /// <returns>Request execution result.</returns>
        public int SetCustomer(EFoxCustomerType customerType, string identifier)
        {
            string arguments = string.Format(efoxFormats, TwoParametersFormat, (int)customerType, identifier);

            return SendPrinterCommand("SetCustomer", arguments);
        }

        /// <summary>
        /// Sets email for the customer.
        /// </summary>
        /// <param name="emailAddress">Customer email.</param>
        /// <returns>Request execution result.</returns>
        public int SetCustomerEmailAddress(string emailAddress)
        {
            return SendPrinterCommand("SetCustomerEmailAddress", emailAddress);
        }

        /// <summary>
        /// Sets EFox firmware identification line font attributes.
        /// </summary>
        /// <param name="group">Document line group.</param>
        /// <param name="optionalArgument">Optional paragon according to group.</param>
        /// <param name="attributes">Font settings.</param>
        /// <returns>Request execution result.</returns>
        public int SetFontAttributes(EFoxLineGroup group, int optionalArgument, EFoxFontAttributes attributes)
        {
            string arguments = string.Format(efoxFormats, ThreeParametersFormat, (int)group, optionalArgument, (int)attributes);

            return SendPrinterCommand("setFontAttribute", arguments);
        }

        /// <summary>
        /// Sets EFox firmware document line font attributes.
        /// </summary>
        /// <param name="identityLine">Type of identification data.</param>
        /// <param name="attributes">Font settings.</param>
        /// <returns>Request execution result.</returns>
        public int SetFontAttributes(EFoxIdentificationDataLine identityLine, EFoxFontAttributes attributes)
        {
            return SetFontAttributes(EFoxLineGroup.IdentityData, (int)identityLine, attributes);
        }

        /// <summary>
        /// Sets receipt number and date. Should be used only for special purpose.
        /// </summary>
        /// <param name="number">Receipt number below 2^32 - valid ASCII.</param>
        /// <param name="dateTime">Valid date and time.</param>
        /// <returns>Request execution result.</returns>
        public int SetParagon(int number, DateTime dateTime)
        {
            // The receipt date has minute precision ("ddMMyyyyHHmm"), so seconds are dropped.
            string arguments = string.Format(efoxFormats, "{0}\t{1:" + ReportDateTimeFormat + "}", number, dateTime);

            return SendPrinterCommand("SetParagon", arguments);
        }

        /// <summary>
        /// Sets payment information entry.
        /// </summary>
        /// <param name="id">Index of entry. It could be addressed later by PrintRecCash or Payment commands.</param>
        /// <param name="type">Type of payment.</param>
        /// <param name="name">Payment name.</param>
        /// <returns>Request execution result.</returns>
        public int SetPaymentEntry(int id, PaymentType type, string name)
        {
            // The wire order is id, name, class. The class is sent 1-based, matching
            // GetPaymentEntry.
            var arguments = string.Format(efoxFormats, ThreeParametersFormat, id, name, (int)type + 1);

            return SendPrinterCommand("SetPaymentEntry", arguments);
        }

        /// <summary>
        /// Sets payment information entry.
        /// </summary>
        /// <param name="id">Index of entry. It could be addressed later by PrintRecCash or Payment commands.</param>
        /// <param name="name">Payment name.</param>
        /// <returns>Request execution result.</returns>
        [Obsolete("No longer used by communication protocol from version 3.x; use the alternate function with SetPaymentEntry")]
        public int SetPaymentType(int id, string name)
        {
            string arguments = string.Format(efoxFormats, TwoParametersFormat, id, name);

            return SendPrinterCommand("SetPaymentType", arguments);
        }

        /// <summary>
        /// Sets POS identifier and cashier identifier.
        /// </summary>
        /// <param name="posId">POS identifier.</param>
        /// <param name="cashierId">Cashier identifier.</param>
        /// <returns>Request execution result.</returns>
        public int SetPosId(string posId, string cashierId)
        {
            return SendPrinterCommand("SetPosId", posId + '\t' + cashierId);
        }

        /// <summary>
        /// Sets value of firmware property in EFox firmware.
        /// </summary>
        /// <param name="property">Property enumeration value which is used to set value.</param>
        /// <param name="value">Boolean value to set in argument.</param>
        /// <returns>Request execution result.</returns>
        public int SetProperty(EFoxProperty property, bool value)
        {
            int arg = value ? 1 : 0;

            return SendPrinterCommand("SetProperty", string.Format(efoxFormats, TwoParametersFormat, (int)property, arg));
        }

        /// <summary>
        /// Sets value of firmware property in EFox firmware.
        /// </summary>
        /// <param name="property">Property enumeration value which is used to set value.</param>
        /// <param name="value">Integer value to set in argument.</param>
        /// <returns>Request execution result.</returns>
        public int SetProperty(EFoxProperty property, int value)
        {
            return SendPrinterCommand("SetProperty", string.Format(efoxFormats, TwoParametersFormat, (int)property, value));
        }

        /// <summary>
        /// Sets value of firmware property in EFox firmware.
        /// </summary>
        /// <param name="property">Property enumeration value which is used to set value.</param>
        /// <param name="value">String value to set in argument.</param>
        /// <returns>Request execution result.</returns>
        public int SetProperty(EFoxProperty property, string value)
        {
            return SendPrinterCommand("SetProperty", string.Format(efoxFormats, TwoParametersFormat, (int)property, value));
        }

        /// <summary>
        /// Sets EFox firmware logo.
        /// </summary>
        /// <param name="type">Logo type</param>
        /// <param name="lines">Array of logo string lines. Minimum is empty array, maximum is 9 lines.</param>
        /// <returns>Request execution result.</returns>
        public int SetTextLogo(TextLogoType type, string[] lines)
        {
            if (this.handle == 0)
                throw new ObjectDisposedException("FiscalPrinter");

            if (lines == null)
                throw new ArgumentNullException(nameof(lines));

            if (lines.Length > 9)
                throw new ArgumentOutOfRangeException(nameof(lines));

            // Nine slots are always passed. Missing entries stay null, and GetBinaryData turns
            // them into empty byte arrays.
            var processedLines = new string[9];
            for (var i = 0; i < lines.Length; i++)
            {
                processedLines[i] = lines[i];
            }

            return NativeMethods.SendTextLogo(this.handle, (int)type, GetBinaryData(processedLines[0]), GetBinaryData(processedLines[1]), GetBinaryData(processedLines[2]), GetBinaryData(processedLines[3]), GetBinaryData(processedLines[4]), GetBinaryData(processedLines[5]), GetBinaryData(processedLines[6]), GetBinaryData(processedLines[7]), GetBinaryData(processedLines[8]));
        }

        /// <summary>
        /// Prints a fiscal receipt for purchasing or exchange of a single-purpose voucher, that is not intended for paper reimbursement in change.
        /// </summary>
        /// <param name="voucherId">Voucher id.</param>
        /// <param name="amount">Amount.</param>
        /// <param name="vatId">Reference to vat index used for sold goods.</param>
        /// <param name="specialRegulation">Participant of second-hand sales scheme or Tourist scheme.</param>
        /// <returns>Request execution result.</returns>
        public int SinglePurposeVoucher(string voucherId, decimal amount, int vatId, SpecialRegulationType specialRegulation)
        {
            if (this.handle == 0)
                throw new ObjectDisposedException("FiscalPrinter");

            // This computes the same value as GetTotalPrice, written inline.
            var returnValue = NativeMethods.SinglePurposeVoucherNum(
                this.handle,
                GetBinaryData(voucherId),
                (int)(Math.Truncate(Math.Round(amount, PriceValueDecimalPlaces)
                    * PriceValueMultiplication)),
                vatId,
                (int)specialRegulation,
                null,
                null);

            this.LastCommandSystemException = GetSystemErrorMessage();
            return returnValue;
        }

        /// <summary>
        /// Treats every current item on the receipt as if it is signd by DEL key.
        /// Should only be used out of PaymentPendingState, otherwise Payment or TerminatePrint has to be used<br />
        /// </summary>
        /// <param name="message">Additional message which will be printed on the receipt as normal text<br />
        /// If message contains a printer control codes, prefixes ':' and '|' are ignored.
        /// This argument allow last second corrections, that are needed sometimes.</param>
        /// <returns>Request execution result.</returns>
        public int VoidReceipt(string message)
        {
            return SendPrinterCommand("PrintRecVoid", message);
        }

        /// <summary>
        /// Firmware timestamps are "ddMMyyyyHHmmss" read as local time. Example: "31122023235959".
        /// </summary>
        internal static bool TryParseDate(string dateTimeString, out DateTime dt)
        {
            return DateTime.TryParseExact(dateTimeString, FullDateAndTimeFormat, efoxFormats,
                DateTimeStyles.AssumeLocal, out dt);
        }

        /// <summary>
        /// A null string is sent as an empty zero-terminated string, never as a null pointer. Text
        /// is encoded as Windows-1250 for the firmware, with the terminating zero byte it reads.
        /// </summary>
        private static byte[] GetBinaryData(string value)
        {
            if (value == null)
                return emptyArray;

            return encoding.GetBytes(value + "\0");
        }

        /// <summary>
        /// Packs one ARGB row into a hex string, one bit per pixel, most significant bit first,
        /// eight pixels per byte. Input is 4 bytes per pixel in B, G, R, A order as produced by
        /// Format32bppArgb. A set bit means a dark pixel.
        /// </summary>
        private static string GetBitmapLine(byte[] buffer)
        {
            var sb = new StringBuilder(buffer.Length);
            var i = 0;
            byte bl = 0;
            var bit_index = 0;

            while (i < buffer.Length)
            {
                byte b = buffer[i++]; //B
                var g = buffer[i++]; //G
                var r = buffer[i++]; //R
                var alpha = buffer[i++]; //Alpha

                // Rec. 601 luma weights. Example: pure red (255, 0, 0) gives 76.245, below 128, so
                // the pixel prints dark.
                double luma = 0.299 * r + 0.587 * g + 0.114 * b;
                // Alpha scales luma toward zero, so a fully transparent pixel (alpha 0) always has
                // luma 0 and prints dark, whatever its colour.
                luma = Math.Round(luma * (alpha / 255d));
                bl <<= 1;
                if (luma < 128)
                    bl |= 1;

                bit_index++;
                if (bit_index == 8)
                {
                    sb.Append(bl.ToString("X2", efoxFormats));
                    bl = 0;
                    bit_index = 0;
                }
            }

            // A row whose width is not a multiple of eight leaves a partial byte. It is
            // left-aligned by padding with zero bits. Example: 3 pixels 1,0,1 become 10100000,
            // written as "A0".
            if (bit_index != 0)
            {
                bl <<= 8 - bit_index;
                sb.Append(bl.ToString("X2", efoxFormats));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Grows the buffer in steps of 250 bytes until the native return value (the text length)
        /// fits. A return equal to the buffer size is treated as possibly truncated, so the loop
        /// retries larger. A negative return is an error code and leaves errorText null.
        /// </summary>
        private static int GetErrorText(int connectionHandle, MessageLanguage language, int errorCode, out string errorText)
        {
            var estimatedLength = defaultOutputTextLength;
            byte[] buffer;
            int returnValue;
            while (true)
            {
                buffer = new byte[estimatedLength];
                returnValue = NativeMethods.GetErrorText(connectionHandle, (int)language, errorCode, buffer, buffer.Length);
                // A negative return also leaves the loop, because it is less than estimatedLength.
                if (returnValue < estimatedLength)
                    break;

                estimatedLength += defaultOutputTextLength;
            }

            if (returnValue >= 0)
            {
                errorText = encoding.GetString(buffer, 0, returnValue);
                return returnValue;
            }

            errorText = null;
            return returnValue;
        }

        /// <summary>
        /// The first error wins. The second code is used only when the first call succeeded and the
        /// second check failed. Example: (0, -9901, true) gives -9901 and (-301, -9901, true) gives
        /// -301.
        /// </summary>
        private static int GetFirstOrSecondError(int firstErrorCode, int secondErrorCode, bool secondErrorIsActive)
        {
            if (firstErrorCode != 0 || !secondErrorIsActive)
                return firstErrorCode;

            return secondErrorCode;
        }

        /// <summary>
        /// Fired maps to request number 0. Other negative enum values are rejected, and
        /// non-negative ones are sent as their numeric value.
        /// </summary>
        private static int GetInspectionRequestNumber(InspectionRequestType getType)
        {
            if (getType == InspectionRequestType.Fired)
                return 0;

            if ((int)getType < 0)
                throw new ArgumentOutOfRangeException(nameof(getType));

            return (int)getType;
        }

        private static int GetNumberValue(decimal value)
        {
            // Quantities keep 3 decimals. Example: 1.2345 rounds to 1.234 and becomes 1234. The
            // same int range limit applies as for prices.
            return (int)(Math.Truncate(Math.Round(value, LibraryValueDecimalPlaces) * PriceValueMultiplication));
        }

        /// <summary>
        /// An empty string means no system error. The parameterless Win32Exception reads the same
        /// last-error value.
        /// </summary>
        private static string GetSystemErrorMessage()
        {
            if (Marshal.GetLastWin32Error() == 0)
                return "";
            return new Win32Exception().Message;
        }

        private static int GetTotalPrice(decimal value)
        {
            // Prices are rounded to 2 decimals and then scaled by 1000, so the native side
            // receives thousandths with the last digit always 0. Example: 12.345 rounds to 12.34
            // (banker's rounding) and becomes 12340. A value above about 2,147,483 overflows the
            // int cast. In an unchecked context the result wraps.
            return (int)(Math.Truncate(Math.Round(value, PriceValueDecimalPlaces) * PriceValueMultiplication));
        }

        /// <summary>
        /// Error details are collected even for a zero handle. They report why the connection
        /// failed, and the native last-error query is called with the handle as given.
        /// </summary>
        private static bool ProcessConnectionResult(int connectionHandle, out FiscalPrinter fiscalPrinter, out int errorCode, out string libraryErrorMessage, out string systemErrorMessage)
        {
            systemErrorMessage = GetSystemErrorMessage();
            // The error code is queried with the handle as returned, which is 0 on failure.
            errorCode = NativeMethods.GetLastComError(connectionHandle);

            GetErrorText(connectionHandle, MessageLanguage.Default, errorCode, out libraryErrorMessage);

            // Zero is the "no connection" handle. The instance methods treat it as disposed.
            if (connectionHandle == 0)
            {
                fiscalPrinter = null;
                return false;
            }

            fiscalPrinter = new FiscalPrinter(connectionHandle);
            return true;
        }

        private static bool ValidateMinMax(int value, int minimum, int maximum)
        {
            return value >= minimum && value <= maximum;
        }

        /// <summary>
        /// Uses the same grow-and-retry loop as GetErrorText. A negative length is passed back as
        /// an error with a null response. Zero gives an empty string with result 0. A positive
        /// length also maps to result 0.
        /// </summary>
        private int GetCommandResponse(out string response, bool readingAfterError)
        {
            if (this.handle == 0)
                throw new ObjectDisposedException("FiscalPrinter");

            var estimatedLength = defaultOutputTextLength;
            byte[] buffer;
            int numericResponse;
            while (true)
            {
                buffer = new byte[estimatedLength];
                numericResponse = NativeMethods.GetLastCommandResponse(this.handle, buffer, buffer.Length);
                if (numericResponse < estimatedLength)
                    break;

                estimatedLength += defaultOutputTextLength;
            }

            if (numericResponse < 0)
            {
                response = null;
                return numericResponse;
            }

            if (numericResponse == 0)
            {
                response = "";
                return numericResponse;
            }

            response = encoding.GetString(buffer, 0, numericResponse);
            return 0;
        }

        private int SendPrinterCommand(string commandName, string commandParams)
        {
            if (this.handle == 0)
                throw new ObjectDisposedException("FiscalPrinter");

            // This is cleared first so a stale message from an earlier command cannot survive if
            // the native call throws.
            LastCommandSystemException = null;
            var returnValue = NativeMethods.SendCommand(
                this.handle,
                GetBinaryData(commandName),
                GetBinaryData(commandParams));

            // Relies on the native imports setting the last Win32 error. An unrelated earlier
            // error code could also show up here.
            this.LastCommandSystemException = GetSystemErrorMessage();
            return returnValue;
        }

        /// <summary>
        /// The response is read even after a failed command, so commandResponseData is always
        /// assigned. On failure the send error is returned, not the read result. On success a read
        /// failure is returned instead.
        /// </summary>
        private int SendPrinterCommand(string commandName, string commandParams, out string commandResponseData)
        {
            var returnValue = SendPrinterCommand(commandName, commandParams);

            if (returnValue == 0)
                return this.GetCommandResponse(out commandResponseData, false);

            this.GetCommandResponse(out commandResponseData, true);

            return returnValue;
        }
    }
}
