using System;

namespace Telbetec.FiscalPrinterComm
{
	/// <summary>
	/// A service inspection request. Response layout: "type\tddMMyyyyHHmm", the request's type (1
	/// or 2) and the date and time at which it falls due. Asked with Fired, the printer names the
	/// request that has fired; asked for a type, it answers with that type.
	/// </summary>
	public sealed class EFoxServiceEventInfo
	{
		public InspectionRequestType RequestType {
			get;
		}

		public DateTime DueDateTime {
			get;
		}

		internal EFoxServiceEventInfo(InspectionRequestType requestType, DateTime dueDateTime)
		{
			this.RequestType = requestType;
			this.DueDateTime = dueDateTime;
		}

		internal static bool TryParse(string response, InspectionRequestType getType, out EFoxServiceEventInfo info)
		{
			info = null;
			string[] fields = response.Split('\t');
			InspectionRequestType requestType;
			DateTime? dueDateTime;
			if (!VariantParse.TryParse(fields, 0, out requestType) || (getType != InspectionRequestType.Fired && requestType != getType)) {
				return false;
			}
			if (!VariantParse.TryParseFromArray(fields, 1, out dueDateTime, FiscalPrinter.InspectionDateTimeFormat, false)) {
				return false;
			}
			info = new EFoxServiceEventInfo(requestType, dueDateTime.Value);
			return true;
		}
	}
}
