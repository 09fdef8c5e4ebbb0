/*
 * Stand-in for the fiscal printer and its native driver eKasaEFoxComm.dll. It is not the real
 * driver and talks to no device: one printer is kept in memory, computed from what it was sent.
 * What the printer prints (receipts, documents, barcodes, reports, display text) goes to
 * standard output as it was received, in Windows-1250. It exports the functions that
 * NativeMethods (Telbetec.FiscalPrinterComm/src/ecrcomcs.cs) declares; the library's project
 * builds it with gcc into libeKasaEFoxComm.so, the name Mono finds for that DllImport.
 * Amounts and quantities of the *Num functions are thousandths; those of commands are text.
 */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

#define API __attribute__((visibility("default")))
#define S(p) ((p) ? (p) : "")
#define FULL "%d%m%Y%H%M%S"
#define MINUTES "%d%m%Y%H%M"
#define NUM(i, lo, hi, v) do { int r_ = num(nf, f, i, lo, hi, &v); if (r_) return r_; } while (0)
#define NEED(cond, code) do { if (!(cond)) return code; } while (0)

/* The version block a Windows DLL carries, read by LibraryInformation: signature, format word,
   then the version 1.0.2.0 as two words, twice. */
__attribute__((used, aligned(4))) static const unsigned int version_block[6] = {
	0xFEEF04BDu, 0x00010000u, 0x00010000u, 0x00020000u, 0x00010000u, 0x00020000u
};

enum {
	E_STATE = -101, E_UNKNOWN = -102, E_PARAM = -103, E_RANGE = -104, E_NOTPAID = -105,
	E_HANDLE = -106, E_READONLY = -107, E_NODATA = -108, E_CONNECT = -201, E_TIMEOUT = -301
};

/* Error texts in English (MessageLanguage Default and English) and in Slovak. */
static const struct { int code; const char *en, *sk; } texts[] = {
	{ 0, "No error", "Bez chyby" },
	{ E_STATE, "Command not allowed in the current printer state", "Pr\xEDkaz nie je v aktu\xE1lnom stave tla\xE8iarne povolen\xFD" },
	{ E_UNKNOWN, "Unknown command", "Nezn\xE1my pr\xEDkaz" },
	{ E_PARAM, "Bad command parameter", "Chybn\xFD parameter pr\xEDkazu" },
	{ E_RANGE, "Index out of range", "Index mimo rozsahu" },
	{ E_NOTPAID, "Receipt is not paid", "Doklad nie je zaplaten\xFD" },
	{ E_HANDLE, "Invalid connection handle", "Neplatn\xE9 spojenie" },
	{ E_READONLY, "Property is read-only", "Vlastnos\x9D je len na \xE8\xEDtanie" },
	{ E_NODATA, "No data available", "\xDA" "daje nie s\xFA k dispoz\xED" "cii" },
	{ E_CONNECT, "Cannot connect to the printer", "Pripojenie k tla\xE8iarni zlyhalo" },
	{ E_TIMEOUT, "Communication timeout", "\xC8" "asov\xFD limit komunik\xE1" "cie vypr\x9A" "al" }
};

enum { MONITOR = 1, RECEIPT, TOTAL, ENDING, NONFISCAL, REPORT, LOCKED, PROGRESS };

static int inited, open_h[65], conn_error, last_error, state = MONITOR, training, day_open;
static char resp[8192], fw[16] = "3.1.0", pos_id[32], cashier_id[32];
static const char *raw, *cmd_name;
static time_t clock_offset, t_init, t_report, t_reset, t_day, t_receipt, fw_mandatory, fw_defer, loc_time;
static int fw_pending = 1, progress, paragon_no, receipt_no, trans_n, log_n;
static time_t paragon_time;
/* getData values by EFoxData; counters and totalizers [daily, receipt][name][VAT index, 0 = all] */
static long long data[68], cnt[2][25][9], tot[2][25][9];
static struct { char name[21]; int cls; } pay[11];
static const struct { int type; int rate; } vat[9] = { { 0, 0 }, { 1, 2300 }, { 1, 1900 }, { 1, 500 }, { 2, 0 }, { 4, 0 }, { 4, 0 }, { 4, 0 }, { 4, 0 } };
static char logo[3][9][81];
static int logo_n[3];
static struct { int type, items; long long total, due, paid, last_item; unsigned long long digest; time_t time; char tid[41]; } rec;
static struct { int number; char id[40], okp[48]; long long total; time_t created; } last;
static struct { char id[41]; int state; } trans[64];
static char logbuf[4096][96];
static struct { int w, h, rows; } bmp[9];
static int font[27][11];
static struct { time_t due; int affirmed; } insp[3];
static const struct { const char *name; int state; } licences[2] = { { "Cloud", 2 }, { "Reports", 3 } };

/* Properties by EFoxProperty that keep a value; read-only ones SetProperty refuses. Those
   computed from the printer's state are in prop_value. */
static struct { int id, ro; char value[64]; } props[] = {
	{ 2, 1, "1" }, { 6, 0, "1" }, { 7, 1, "Stand-in" }, { 8, 1, "3.0" }, { 10, 1, "Printer stand-in" },
	{ 11, 1, "SN00000001" }, { 12, 0, "0" }, { 13, 0, "0" }, { 14, 0, "0" }, { 15, 1, "48" }, { 16, 1, "64" },
	{ 17, 1, "" }, { 20, 1, "8" }, { 22, 0, "1" }, { 23, 0, "EUR" }, { 24, 0, "1" }, { 27, 0, "0" },
	{ 28, 0, "0" }, { 29, 0, "0" }, { 31, 1, "65536" }, { 32, 1, "512" }, { 33, 1, "1" }, { 34, 0, "1" },
	{ 35, 0, "1" }, { 36, 1, "10" }, { 37, 0, "1" }, { 38, 0, "0" }, { 40, 1, "01012026120000" },
	{ 50, 0, "0" }, { 61, 1, "20" }, { 62, 1, "2" }, { 71, 0, "0" }, { 72, 0, "0" }, { 73, 0, "" },
	{ 74, 1, "0" }, { 75, 0, "12345678" }, { 76, 0, "2020123456" }, { 77, 0, "SK2020123456" },
	{ 78, 1, "88812345678900001" }, { 79, 1, "1.0" }, { 80, 1, "0" }, { 81, 1, "" }, { 82, 0, "0" },
	{ 83, 1, "1" }, { 85, 0, "1" }, { 86, 0, "4" }, { 87, 0, "1" },
	{ 1, 1, "" }, { 3, 1, "" }, { 4, 1, "" }, { 5, 1, "" }, { 9, 1, "" }, { 18, 1, "" }, { 19, 1, "" },
	{ 21, 1, "" }, { 30, 1, "" }, { 84, 1, "" }, { 88, 1, "" }, { 89, 1, "" }, { 90, 1, "" }
};

static const int counters[] = { 1, 3, 5, 7, 9, 11, 13, 14, 15, 16, 18, 20, 21, 22, 23, 24, 0 };
static const int totalizers[] = { 1, 2, 3, 5, 7, 9, 11, 13, 15, 16, 18, 20, 21, 22, 23, 24, 0 };
static const int groups[] = { 1, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 21, 23, 24, 25, 26, 0 };
static const int data_counts[] = { 41, 42, 45, 46, 47, 48, 49, 50, 61, 62, 63, 64, 65, 66, 67, 0 };
static const int day_data[] = { 2, 4, 6, 7, 8, 9, 11, 13, 17, 41, 42, 45, 46, 47, 48, 49, 50, 62, 64, 67, 0 };
/* A receipt's getData value and the daily one it joins when the receipt ends. */
static const int rec_to_day[8][2] = { { 10, 11 }, { 12, 13 }, { 14, 8 }, { 15, 9 }, { 16, 17 }, { 61, 62 }, { 63, 64 }, { 66, 67 } };
static const char *simple[] = {
	"ResetPrinter", "BeginTraining", "EndTraining", "PrintZReport", "PrintXReport", "PrintDuplicateReceipt", "SoundImmediate",
	"CutPaper", "CancelRest", "SetFiscalMode", "UpdateFirmware", "StoreAllBitmaps", "RegisterUnsentDataMessages", "SendCloudMessages"
};

static time_t now(void)
{
	return time(NULL) + clock_offset;
}

static void init(void)
{
	int i;
	if (inited++) {
		return;
	}
	t_init = now();
	fw_mandatory = t_init + 7 * 86400;
	insp[1].due = t_init + 30 * 86400;
	insp[2].due = t_init + 365 * 86400;
	for (i = 1; i < 11; i++) {
		pay[i].cls = 1;
	}
	strcpy(pay[1].name, "Hotovost");
	pay[1].cls = 3;
	strcpy(pay[2].name, "Karta");
	pay[2].cls = 4;
	strcpy(logo[1][0], "Stand-in shop");
	strcpy(logo[1][1], "Main street 1, Bratislava");
	strcpy(logo[2][0], "Thank you");
	logo_n[1] = 2;
	logo_n[2] = 1;
}

static int listed(const int *list, long long value)
{
	for (; *list; list++) {
		if (*list == value) {
			return 1;
		}
	}
	return 0;
}

static const char *when(time_t t, const char *format)
{
	static char buf[4][32];
	static int i;
	char *s = buf[i++ & 3];
	strftime(s, 32, format, localtime(&t));
	return s;
}

static const char *money(long long thousandths)
{
	static char buf[4][32];
	static int i;
	char *s = buf[i++ & 3];
	long long cents = (thousandths < 0 ? -thousandths : thousandths) / 10;
	sprintf(s, "%s%lld.%02lld", thousandths < 0 ? "-" : "", cents / 100, cents % 100);
	return s;
}

static void out(const char *format, ...)
{
	va_list a;
	va_start(a, format);
	vprintf(format, a);
	va_end(a);
	putchar('\n');
	fflush(stdout);
}

static void respond(const char *format, ...)
{
	va_list a;
	va_start(a, format);
	vsnprintf(resp, sizeof resp, format, a);
	va_end(a);
}

static void note(const char *format, ...)
{
	va_list a;
	int n;
	if (log_n == 4096) {
		return;
	}
	n = sprintf(logbuf[log_n], "%s ", when(now(), FULL));
	va_start(a, format);
	vsnprintf(logbuf[log_n++] + n, sizeof logbuf[0] - n, format, a);
	va_end(a);
}

static void feed(const char *s)
{
	for (; *s; s++) {
		rec.digest = (rec.digest ^ (unsigned char)*s) * 1099511628211ull;
	}
	rec.digest = (rec.digest ^ 9) * 1099511628211ull;
}

static int num(int nf, char **f, int i, long long lo, long long hi, long long *v)
{
	char *end;
	if (i >= nf || !(f[i][0] == '-' || (f[i][0] >= '0' && f[i][0] <= '9'))) {
		return E_PARAM;
	}
	*v = strtoll(f[i], &end, 10);
	if (*end) {
		return E_PARAM;
	}
	return *v < lo || *v > hi ? E_RANGE : 0;
}

/* "12.50" gives 12500 thousandths; at most three decimals. */
static int amount(int nf, char **f, int i, long long *v)
{
	const char *s = i < nf ? f[i] : "";
	int sign = 1, decimals = -1;
	if (*s == '-') {
		sign = -1;
		s++;
	}
	if (*s < '0' || *s > '9') {
		return E_PARAM;
	}
	for (*v = 0; *s; s++) {
		if (*s == '.' && decimals < 0) {
			decimals = 0;
		} else if (*s >= '0' && *s <= '9' && decimals < 3 && *v < 100000000000ll) {
			*v = *v * 10 + (*s - '0');
			decimals += decimals >= 0;
		} else {
			return E_PARAM;
		}
	}
	for (decimals = decimals < 0 ? 0 : decimals; decimals < 3; decimals++) {
		*v *= 10;
	}
	*v *= sign;
	return 0;
}

/* "ddMMyyyyHHmmss" or, with 12 digits, "ddMMyyyyHHmm", as local time. */
static int parse_time(const char *s, size_t digits, time_t *t)
{
	struct tm tm;
	size_t i;
	memset(&tm, 0, sizeof tm);
	if (strlen(s) != digits) {
		return E_PARAM;
	}
	for (i = 0; i < digits; i++) {
		if (s[i] < '0' || s[i] > '9') {
			return E_PARAM;
		}
	}
	if (sscanf(s, "%2d%2d%4d%2d%2d%2d", &tm.tm_mday, &tm.tm_mon, &tm.tm_year, &tm.tm_hour, &tm.tm_min, &tm.tm_sec) < 5) {
		return E_PARAM;
	}
	tm.tm_mon--;
	tm.tm_year -= 1900;
	tm.tm_isdst = -1;
	if (tm.tm_mday < 1 || tm.tm_mday > 31 || tm.tm_mon < 0 || tm.tm_mon > 11 || tm.tm_hour > 23 || tm.tm_min > 59 || tm.tm_sec > 59) {
		return E_PARAM;
	}
	*t = mktime(&tm);
	return 0;
}

static int vat_used(long long id)
{
	return id >= 1 && id <= 8 && vat[id].type != 4;
}

/* The VAT in a gross total (daily or receipt) of one VAT index or, with 0, of all. */
static long long vat_part(int type, int id)
{
	long long sum = 0;
	int i;
	if (id == 0) {
		for (i = 1; i < 9; i++) {
			sum += vat_part(type, i);
		}
		return sum;
	}
	return (long long)(tot[type][1][id] / 10.0 * vat[id].rate / (10000.0 + vat[id].rate) + 0.5) * 10;
}

static void set_transaction(const char *id, int st)
{
	int i;
	for (i = 0; i < trans_n && i < 64; i++) {
		if (!strcmp(trans[i].id, id)) {
			trans[i].state = st;
			return;
		}
	}
	snprintf(trans[trans_n % 64].id, sizeof trans[0].id, "%s", id);
	trans[trans_n++ % 64].state = st;
}

/* Counts one operation of the receipt in progress under a counter and, with its amount, under a
   totalizer, for its VAT index and for all; sign is its effect on the receipt total. */
static void account(int counter, int totalizer, int vatId, long long value, int sign)
{
	int i, v[2] = { 0, vatId };
	for (i = 0; i < (vatId ? 2 : 1); i++) {
		cnt[1][counter][v[i]]++;
		tot[1][totalizer][v[i]] += totalizer ? value : 0;
		tot[1][1][v[i]] += sign * value;
	}
	rec.total += sign * value;
}

static void print_lines(const char *pre, const char *line, const char *post)
{
	if (*pre) {
		out("%s", pre);
	}
	out("%s", line);
	if (*post) {
		out("%s", post);
	}
}

static int in_receipt(void)
{
	return state == RECEIPT || state == TOTAL || state == ENDING;
}

static int pay_in(long long total, long long value, int id, const char *name, const char *pre, const char *post)
{
	long long diff;
	char line[64];
	NEED(state == RECEIPT || state == TOTAL, E_STATE);
	NEED(id >= 0 && id <= 10 && (id == 0 || pay[id].cls > 1), E_PARAM);
	NEED(value >= 0, E_PARAM);
	if (state == RECEIPT) {
		/* The first payment fixes what is due. Cash operations have no items: their total is
		   what is paid in or out. Otherwise a difference up to 0.05 is cash rounding. */
		if (rec.type == 3 || rec.type == 4) {
			rec.total = total;
		}
		diff = llabs(total) - llabs(rec.total);
		NEED(llabs(diff) <= 50, E_PARAM);
		out("%-30s %10s", "TOTAL", money(rec.total));
		if (diff) {
			account(24, 24, 0, diff, 0);
			data[16] += diff;
			data[66]++;
			out("ROUNDING %s", money(diff));
		}
		rec.due = llabs(total);
	}
	rec.paid += value;
	account(15, 0, 0, 0, 0);
	data[10] += value;
	data[61]++;
	data[5] += value;
	data[14] += rec.type == 3 ? value : 0;
	data[15] += rec.type == 4 ? value : 0;
	snprintf(line, sizeof line, "%-30s %10s", name, money(value));
	print_lines(pre, line, post);
	state = rec.paid >= rec.due ? ENDING : TOTAL;
	if (state == ENDING && rec.paid > rec.due) {
		out("%-30s %10s", "CHANGE", money(rec.paid - rec.due));
	}
	return 0;
}

static void print_receipt_id(const char *title)
{
	out("%s %d  %s", title, last.number, when(last.created, "%d.%m.%Y %H:%M:%S"));
	out("ID %s", last.id);
	out("OKP %s", last.okp);
}

static int end_receipt(int cut)
{
	int i, n, v;
	unsigned long long h = rec.digest;
	NEED(state == ENDING, state == RECEIPT || state == TOTAL ? E_NOTPAID : E_STATE);
	if (training) {
		data[48]++;
		data[6] += rec.total;
	} else {
		if (rec.type == 5) {
			account(16, 16, 0, llabs(rec.total), 0);
			data[50]++;
		}
		for (n = 0; n < 25; n++) {
			for (v = 0; v < 9; v++) {
				cnt[0][n][v] += cnt[1][n][v];
				tot[0][n][v] += tot[1][n][v];
			}
		}
		for (i = 0; i < 8; i++) {
			data[rec_to_day[i][1]] += data[rec_to_day[i][0]];
		}
		data[2] += rec.total;
		data[3] += rec.total;
		data[46]++;
		data[41] += rec.type == 3;
		data[42] += rec.type == 4;
		/* Registered at once: the number counts up, the id and the OKP come from what the
		   receipt was sent. */
		last.number = ++receipt_no;
		last.total = rec.total;
		last.created = rec.time;
		h ^= (unsigned long long)last.number * 0x9E3779B97F4A7C15ull;
		sprintf(last.id, "O-%016llX%016llX", h, h * 0xBF58476D1CE4E5B9ull);
		sprintf(last.okp, "%08X-%08X-%08X-%08X-%08X", (unsigned)(h >> 32), (unsigned)h, (unsigned)(h * 3 >> 40),
			(unsigned)(h * 5), (unsigned)(h * 7 >> 16));
		print_receipt_id("RECEIPT");
	}
	for (i = 0; i < logo_n[2]; i++) {
		out("%s", logo[2][i]);
	}
	if (cut) {
		out("[cut]");
	}
	set_transaction(rec.tid, 2);
	t_receipt = now();
	state = MONITOR;
	return 0;
}

static void report(const char *kind)
{
	int i;
	state = REPORT;
	out("%s REPORT  %s", kind, when(now(), "%d.%m.%Y %H:%M"));
	out("Receipts %lld, voided %lld", data[46], data[47]);
	for (i = 1; i < 9; i++) {
		if (tot[0][1][i]) {
			out("VAT %d  %d.%02d%%  %s  VAT %s", i, vat[i].rate / 100, vat[i].rate % 100, money(tot[0][1][i]), money(vat_part(0, i)));
		}
	}
	out("%-30s %10s", "DAILY TOTAL", money(data[2]));
	data[65]++;
	t_report = now();
	state = MONITOR;
}

/* Bitmap memory left free by every bitmap but the one at index except (0 counts them all). */
static int bitmap_free(long long except)
{
	int k, free = 65536;
	for (k = 1; k < 9; k++) {
		free -= k == except ? 0 : (bmp[k].w + 7) / 8 * bmp[k].h;
	}
	return free;
}

static const char *prop_value(int i)
{
	static char buf[32];
	switch (props[i].id) {
	case 1: sprintf(buf, "%d", state); return buf;
	case 3: return day_open ? "1" : "0";
	case 4: return training ? "1" : "0";
	case 5: sprintf(buf, "%d", in_receipt() ? rec.type : 0); return buf;
	case 9: return fw;
	case 18: case 19: sprintf(buf, "%d", logo_n[props[i].id - 17]); return buf;
	case 21: return money(state == ENDING ? rec.paid - rec.due : 0);
	case 30: sprintf(buf, "%d", bitmap_free(0)); return buf;
	case 84: return fw_pending ? when(fw_mandatory, FULL) : "";
	case 88: case 90: return "0";
	case 89: return "2";
	}
	return props[i].value;
}

static void set_prop(int id, const char *value)
{
	size_t i;
	for (i = 0; props[i].id != id; i++) {
	}
	strcpy(props[i].value, value);
}

static int find_prop(int nf, char **f)
{
	long long id;
	size_t i;
	NUM(0, 1, 90, id);
	for (i = 0; i < sizeof props / sizeof props[0]; i++) {
		if (props[i].id == id) {
			return (int)i;
		}
	}
	return E_RANGE;
}

static int c_affirm(int nf, char **f)
{
	long long t;
	NUM(0, 1, 2, t);
	insp[t].affirmed = 1;
	return 0;
}

static int c_begin_nonfiscal(int nf, char **f)
{
	NEED(state == MONITOR, E_STATE);
	state = NONFISCAL;
	out("--- NON-FISCAL DOCUMENT ---");
	return 0;
}

static int c_clear_display(int nf, char **f)
{
	long long row;
	NUM(0, 1, 2, row);
	out("[display line %lld cleared]", row);
	return 0;
}

static int c_defer(int nf, char **f)
{
	long long hours;
	NUM(0, 0, 72, hours);
	NEED(fw_pending, E_NODATA);
	NEED(now() + hours * 3600 <= fw_mandatory, E_PARAM);
	fw_defer = now() + hours * 3600;
	return 0;
}

static int c_display(int nf, char **f)
{
	long long row, column;
	const char *text = nf > 2 ? f[2] : "";
	NUM(0, 0, 2, row);
	NUM(1, 0, 20, column);
	if (row == 0 && column == 0 && !*text) {
		out("[display] %s", when(now(), "%d.%m.%Y %H:%M"));
		return 0;
	}
	NEED(row > 0 && column > 0, E_RANGE);
	NEED((long long)strlen(text) <= 21 - column, E_PARAM);
	out("[display %lld,%lld] %s", row, column, text);
	return 0;
}

static int c_end_fiscal(int nf, char **f)
{
	long long cut;
	NUM(0, 0, 1, cut);
	return end_receipt((int)cut);
}

static int c_end_nonfiscal(int nf, char **f)
{
	long long cut;
	NUM(0, 0, 1, cut);
	NEED(state == NONFISCAL, E_STATE);
	data[45]++;
	state = MONITOR;
	out("--- END OF DOCUMENT ---%s", cut ? "\n[cut]" : "");
	return 0;
}

static int c_counter(int nf, char **f)
{
	long long type, vatId, name;
	NUM(0, 1, 2, type);
	NUM(1, 0, 8, vatId);
	NUM(2, 1, 24, name);
	NEED(listed(counters, name), E_RANGE);
	respond("%lld", cnt[type - 1][name][vatId]);
	return 0;
}

static int c_data(int nf, char **f)
{
	long long id, index;
	NUM(0, 1, 67, id);
	switch (id) {
	case 1: respond("%s", money(in_receipt() ? rec.total : 0)); return 0;
	case 26: NUM(1, 1, 10, index); respond("%s", pay[index].name); return 0;
	case 31: respond("%s", fw); return 0;
	case 34: respond("%s", pos_id); return 0;
	case 35: respond("%s", cashier_id); return 0;
	case 36: respond("1.0"); return 0;
	}
	if (id <= 17) {
		respond("%s", money(data[id]));
		return 0;
	}
	NEED(listed(data_counts, id), E_RANGE);
	respond("%lld", data[id]);
	return 0;
}

static int c_date(int nf, char **f)
{
	long long id;
	time_t t[11] = { 0, t_init, t_report, t_reset, now(), 0, t_day, t_receipt, 0, 0, t_receipt > t_report ? t_receipt : t_report };
	NUM(0, 1, 10, id);
	NEED(id != 5 && id != 8 && id != 9, E_RANGE);
	if (t[id]) {
		respond("%lld\t%s", id, when(t[id], FULL));
	}
	return 0;
}

static int c_firmware_request(int nf, char **f)
{
	if (fw_pending && now() >= fw_defer) {
		respond("1\t3.2.0\t%s", when(fw_mandatory, FULL));
	} else {
		respond("0");
	}
	return 0;
}

static int c_get_font(int nf, char **f)
{
	long long group, line;
	NUM(0, 1, 26, group);
	NEED(listed(groups, group), E_RANGE);
	NUM(1, 0, 10, line);
	respond("%lld\t%d", group, font[group][line]);
	return 0;
}

static int c_get_inspection(int nf, char **f)
{
	long long t;
	NUM(0, 0, 2, t);
	if (t == 0) {
		/* The request that has fired, if any: one whose time has come. */
		t = insp[1].due <= now() ? 1 : insp[2].due <= now() ? 2 : 0;
		NEED(t, E_NODATA);
	}
	respond("%lld\t%s", t, when(insp[t].due, MINUTES));
	return 0;
}

static int c_location_info(int nf, char **f)
{
	if (loc_time) {
		respond("%s\t1\t0\t", when(loc_time, FULL));
	} else {
		respond("\t2\t0\t");
	}
	return 0;
}

static int c_receipt_info(int nf, char **f)
{
	NEED(last.number, E_NODATA);
	respond("%s\t1\t0\t\t%d\t%s\t%s", when(last.created, FULL), last.number, last.id, last.okp);
	return 0;
}

static int c_log(int nf, char **f)
{
	long long i;
	NUM(0, 0, log_n - 1, i);
	respond("%s", logbuf[i]);
	return 0;
}

static int c_licence(int nf, char **f)
{
	long long i;
	NUM(0, 0, 1, i);
	respond("%s\t%d\t", licences[i].name, licences[i].state);
	return 0;
}

static int c_get_property(int nf, char **f)
{
	int i = find_prop(nf, f);
	NEED(i >= 0, i);
	respond("%d\t%s", props[i].id, prop_value(i));
	return 0;
}

static int logo_line(int nf, char **f, int type)
{
	long long i;
	NUM(0, 1, logo_n[type], i);
	respond("%lld\t%s", i, logo[type][i - 1]);
	return 0;
}

static int c_header_line(int nf, char **f)
{
	return logo_line(nf, f, 1);
}

static int c_trailer_line(int nf, char **f)
{
	return logo_line(nf, f, 2);
}

static int c_totalizer(int nf, char **f)
{
	long long type, vatId, name, value;
	NUM(0, 1, 2, type);
	NUM(1, 0, 8, vatId);
	NUM(2, 1, 24, name);
	NEED(listed(totalizers, name), E_RANGE);
	value = tot[type - 1][name][vatId];
	if (name == 2 || name == 15) {
		value = name == 15 ? vat_part((int)type - 1, (int)vatId) : tot[type - 1][1][vatId] - vat_part((int)type - 1, (int)vatId);
	}
	respond("%s", money(value));
	return 0;
}

static int c_transaction(int nf, char **f)
{
	int i;
	const char *id = f[0];
	NEED(*id || trans_n, E_NODATA);
	for (i = trans_n - 1; i >= 0 && i >= trans_n - 64; i--) {
		if (!*id || !strcmp(trans[i % 64].id, id)) {
			respond("%s\t%d", trans[i % 64].id, trans[i % 64].state);
			return 0;
		}
	}
	respond("%s\t1", id);
	return 0;
}

static int c_get_payment(int nf, char **f)
{
	long long i;
	NUM(0, 1, 10, i);
	respond("%lld\t%s\t%d", i, pay[i].name, pay[i].cls);
	return 0;
}

static int c_get_vat(int nf, char **f)
{
	long long i;
	NUM(0, 1, 8, i);
	respond("%lld\t%d\t%s", i, vat[i].type, vat[i].type == 4 ? "" : money(vat[i].rate * 10));
	return 0;
}

static int c_progress(int nf, char **f)
{
	if (state == PROGRESS && (progress += 25) == 100) {
		strcpy(fw, "3.2.0");
		fw_pending = 0;
		state = MONITOR;
		note("Firmware updated to %s", fw);
	}
	respond("%d", progress);
	return 0;
}

static int c_drawer(int nf, char **f)
{
	long long drawer;
	NUM(0, 1, 3, drawer);
	set_prop(72, "1");
	out("[drawer %lld opened]", drawer);
	return 0;
}

static int c_barcode(int nf, char **f)
{
	static const char *names[] = { "", "EAN-8", "EAN-13", "Code 39", "Code 128C", "Code 128B" };
	long long symbology, height, width, align, text;
	size_t len = strlen(f[0]), i, digits = strspn(f[0], "0123456789");
	NEED(state == NONFISCAL || state == RECEIPT, E_STATE);
	NUM(1, 1, 5, symbology);
	NUM(2, 1, 255, height);
	NUM(3, 1, 5, width);
	NUM(4, 1, 3, align);
	NUM(5, 1, 3, text);
	for (i = 0; i < len; i++) {
		NEED(f[0][i] > ' ' && f[0][i] < 127, E_PARAM);
	}
	NEED(len > 0, E_PARAM);
	NEED(symbology != 1 || (digits == len && (len == 7 || len == 8)), E_PARAM);
	NEED(symbology != 2 || (digits == len && (len == 12 || len == 13)), E_PARAM);
	NEED(symbology != 4 || (digits == len && len % 2 == 0), E_PARAM);
	out("[barcode %s %s]", names[symbology], f[0]);
	return 0;
}

static int c_print_normal(int nf, char **f)
{
	NEED(state == NONFISCAL || state == RECEIPT, E_STATE);
	out("%s", raw);
	return 0;
}

static int c_advance_payment(int nf, char **f)
{
	long long value, vatId, special;
	char line[128];
	NEED(state == RECEIPT, E_STATE);
	NEED(amount(nf, f, 1, &value) == 0 && value > 0, E_PARAM);
	NUM(2, 1, 8, vatId);
	NEED(vat_used(vatId), E_PARAM);
	NUM(3, -1, 6, special);
	NEED(nf == 6, E_PARAM);
	account(23, 23, (int)vatId, value, -1);
	snprintf(line, sizeof line, "%-30s %10s", f[0], money(-value));
	print_lines(f[4], line, f[5]);
	return 0;
}

static int c_rec_cash(int nf, char **f)
{
	long long value, id = 1;
	NEED(amount(nf, f, 0, &value) == 0, E_PARAM);
	if (nf > 1) {
		NUM(1, 1, 10, id);
	}
	return pay_in(rec.total, value, (int)id, pay[id].name, "", "");
}

static int c_message(int nf, char **f)
{
	long long type;
	const char *text = nf > 1 ? f[1] : "";
	NEED(state == RECEIPT || state == TOTAL, E_STATE);
	NUM(0, 1, 5, type);
	NEED(strlen(text) <= 32, E_PARAM);
	account(13, 0, 0, 0, 0);
	out("%s", type == 3 ? "" : type == 4 ? "--------------------------------" : type == 5 ? "................................" : text);
	return 0;
}

static int c_subtotal(int nf, char **f)
{
	long long value;
	NEED(state == RECEIPT, E_STATE);
	NEED(amount(nf, f, 0, &value) == 0, E_PARAM);
	account(14, 0, 0, 0, 0);
	out("%-30s %10s", "SUBTOTAL", money(value));
	if (nf > 1 && *f[1]) {
		out("%s", f[1]);
	}
	return 0;
}

static int c_unsent_report(int nf, char **f)
{
	long long a, b;
	time_t from, to;
	NEED(state == MONITOR, E_STATE);
	NUM(0, 1, 1, a);
	NUM(1, 1, 1, b);
	NEED(nf == 4 && !parse_time(f[2], 12, &from) && !parse_time(f[3], 12, &to) && from <= to, E_PARAM);
	out("UNSENT DATA MESSAGES %s - %s", when(from, "%d.%m.%Y %H:%M"), when(to, "%d.%m.%Y %H:%M"));
	out("none");
	data[65]++;
	return 0;
}

static int c_register_location(int nf, char **f)
{
	long long type;
	int i;
	NEED(state == MONITOR, E_STATE);
	NUM(0, 1, 2, type);
	NEED(nf == (type == 1 ? 5 : 2), E_PARAM);
	for (i = 1; i < nf; i++) {
		NEED(*f[i], E_PARAM);
	}
	loc_time = now();
	out("LOCATION REGISTERED: %s", raw + 2);
	return 0;
}

static int c_reset_inspection(int nf, char **f)
{
	long long type, days;
	time_t due;
	NUM(0, 1, 2, type);
	NEED(nf == 2, E_PARAM);
	NEED(insp[type].affirmed, E_STATE);
	if (type == 1) {
		NUM(1, 1, 999, days);
		due = now() + days * 86400;
	} else {
		NEED(!parse_time(f[1], 12, &due), E_PARAM);
	}
	insp[type].due = due;
	insp[type].affirmed = 0;
	return 0;
}

static int c_bitmap(int nf, char **f)
{
	long long index, row;
	int w, h, n;
	size_t len;
	NEED(state == MONITOR, E_STATE);
	NUM(0, 1, 8, index);
	NUM(1, 0, 512, row);
	NEED(nf == 3, E_PARAM);
	if (row == 0) {
		NEED(sscanf(f[2], "%d;%d%n", &w, &h, &n) == 2 && !f[2][n], E_PARAM);
		NEED((w == 0 && h == 0) || (w > 0 && w <= 512 && h > 0 && h <= 512 && (w + 7) / 8 * h <= bitmap_free(index)), E_PARAM);
		bmp[index].w = w;
		bmp[index].h = h;
		bmp[index].rows = 0;
		return 0;
	}
	/* Rows come in order after the header, each one bit a pixel in hex. */
	len = strlen(f[2]);
	NEED(row == bmp[index].rows + 1 && row <= bmp[index].h, E_STATE);
	NEED(len == (size_t)(bmp[index].w + 7) / 8 * 2 && strspn(f[2], "0123456789ABCDEFabcdef") == len, E_PARAM);
	bmp[index].rows++;
	return 0;
}

static int c_set_date(int nf, char **f)
{
	time_t t;
	NEED(state == MONITOR, E_STATE);
	NEED(!parse_time(f[0], 14, &t), E_PARAM);
	/* The clock may not go back before the last receipt or report. */
	NEED(t >= t_receipt && t >= t_report, E_PARAM);
	clock_offset = t - time(NULL);
	return 0;
}

static int c_customer(int nf, char **f)
{
	long long type;
	NEED(state == RECEIPT, E_STATE);
	NUM(0, 1, 4, type);
	NEED(nf == 2 && *f[1] && strlen(f[1]) <= 40, E_PARAM);
	out("CUSTOMER %s: %s", type == 1 ? "ICO" : type == 2 ? "DIC" : type == 3 ? "IC DPH" : "ID", f[1]);
	return 0;
}

static int c_email(int nf, char **f)
{
	NEED(state == RECEIPT || state == TOTAL, E_STATE);
	NEED(nf == 1 && strchr(f[0], '@') && strlen(f[0]) <= 64, E_PARAM);
	out("E-MAIL %s", f[0]);
	return 0;
}

static int c_set_font(int nf, char **f)
{
	long long group, line, attributes;
	NUM(0, 1, 26, group);
	NEED(listed(groups, group), E_RANGE);
	NUM(1, 0, 10, line);
	NUM(2, 0, 63, attributes);
	font[group][line] = (int)attributes;
	return 0;
}

static int c_paragon(int nf, char **f)
{
	long long number;
	time_t t;
	NEED(state == MONITOR, E_STATE);
	NUM(0, 1, 999999999, number);
	NEED(nf == 2 && !parse_time(f[1], 12, &t) && t <= now(), E_PARAM);
	paragon_no = (int)number;
	paragon_time = t;
	return 0;
}

static int set_payment(int nf, char **f, int with_class)
{
	long long id, cls = 0;
	NEED(state == MONITOR, E_STATE);
	NUM(0, 1, 10, id);
	NEED(nf == 2 + with_class && strlen(f[1]) <= 20, E_PARAM);
	if (with_class) {
		NUM(2, 1, 5, cls);
		pay[id].cls = (int)cls;
	}
	strcpy(pay[id].name, f[1]);
	return 0;
}

static int c_set_payment(int nf, char **f)
{
	return set_payment(nf, f, 1);
}

static int c_set_payment_type(int nf, char **f)
{
	return set_payment(nf, f, 0);
}

static int c_pos(int nf, char **f)
{
	NEED(state == MONITOR, E_STATE);
	NEED(nf == 2 && strlen(f[0]) < sizeof pos_id && strlen(f[1]) < sizeof cashier_id, E_PARAM);
	strcpy(pos_id, f[0]);
	strcpy(cashier_id, f[1]);
	return 0;
}

static int c_set_property(int nf, char **f)
{
	int i = find_prop(nf, f);
	NEED(i >= 0, i);
	NEED(!props[i].ro, E_READONLY);
	NEED(nf == 2 && strlen(f[1]) < sizeof props[0].value, E_PARAM);
	strcpy(props[i].value, f[1]);
	return 0;
}

static int c_void(int nf, char **f)
{
	NEED(in_receipt(), E_STATE);
	out("%s\nRECEIPT VOID", raw);
	data[training ? 49 : 47]++;
	data[training ? 7 : 4] += rec.total;
	set_transaction(rec.tid, 4);
	state = MONITOR;
	return 0;
}

static int simple_command(int i)
{
	NEED(state == MONITOR || i == 0 || i == 6 || i == 7 || i == 8, E_STATE);
	switch (i) {
	case 0:
		if (in_receipt()) {
			set_transaction(rec.tid, 3);
		}
		state = MONITOR;
		t_reset = now();
		out("[reset]");
		break;
	case 1: case 2: training = i == 1; break;
	case 3:
		report("Z");
		memset(cnt[0], 0, sizeof cnt[0]);
		memset(tot[0], 0, sizeof tot[0]);
		for (i = 0; day_data[i]; i++) {
			data[day_data[i]] = 0;
		}
		day_open = 0;
		break;
	case 4: report("X"); break;
	case 5:
		NEED(last.number, E_NODATA);
		out("DUPLICATE");
		print_receipt_id("RECEIPT");
		out("%-30s %10s", "TOTAL", money(last.total));
		break;
	case 6: out("[beep]"); break;
	case 7: out("[cut]"); break;
	case 9: set_prop(2, "1"); break;
	case 10:
		NEED(fw_pending, E_NODATA);
		state = PROGRESS;
		progress = 0;
		break;
	}
	return 0;
}

static const struct { const char *name; int (*run)(int, char **); } commands[] = {
	{ "AffirmInspectionRequest", c_affirm }, { "BeginNonFiscal", c_begin_nonfiscal }, { "clearDisplay", c_clear_display },
	{ "DeferFirmwareUpdateRequest", c_defer }, { "DisplayTextAt", c_display }, { "EndFiscalReceipt", c_end_fiscal },
	{ "EndNonFiscal", c_end_nonfiscal }, { "GetCounter", c_counter }, { "getData", c_data }, { "getDate", c_date },
	{ "GetFirmwareUpdateRequest", c_firmware_request }, { "GetFontAttribute", c_get_font },
	{ "GetInspectionRequest", c_get_inspection }, { "GetLastRegisteredLocationInfo", c_location_info },
	{ "GetLastRegisteredReceiptInfo", c_receipt_info }, { "GetNextLogRecord", c_log }, { "GetLicenceData", c_licence },
	{ "GetProperty", c_get_property }, { "getHeaderLine", c_header_line }, { "getTrailerLine", c_trailer_line },
	{ "GetTotalizer", c_totalizer }, { "GetTransactionStatus", c_transaction }, { "GetPaymentEntry", c_get_payment },
	{ "GetVatEntry", c_get_vat }, { "ObtainProgress", c_progress }, { "OpenDrawer", c_drawer }, { "PrintBarcode", c_barcode },
	{ "PrintNormal", c_print_normal }, { "PrintRecAdvancePaymentDeduct", c_advance_payment }, { "PrintRecCash", c_rec_cash },
	{ "pRM", c_message }, { "printRecSubtotal", c_subtotal }, { "PrintUnsentDataMsgReport", c_unsent_report },
	{ "RegisterLocation", c_register_location }, { "ResetInspectionRequest", c_reset_inspection }, { "SetBitmap", c_bitmap },
	{ "SetDate", c_set_date }, { "SetCustomer", c_customer }, { "SetCustomerEmailAddress", c_email },
	{ "setFontAttribute", c_set_font }, { "SetParagon", c_paragon }, { "SetPaymentEntry", c_set_payment },
	{ "SetPaymentType", c_set_payment_type }, { "SetPosId", c_pos }, { "SetProperty", c_set_property }, { "PrintRecVoid", c_void }
};

static int is_open(int h)
{
	return h > 0 && h < 65 && open_h[h];
}

static int valid(int h)
{
	init();
	resp[0] = 0;
	return is_open(h);
}

static int done(const char *what, int result)
{
	if (result == 0) {
		note("%s", what);
	}
	return last_error = result;
}

static int connect_to(const char *name, const char *how)
{
	int h = 1;
	init();
	while (h < 65 && open_h[h]) {
		h++;
	}
	if (!*name || h == 65) {
		conn_error = E_CONNECT;
		return 0;
	}
	open_h[h] = 1;
	conn_error = last_error = 0;
	note("Connected %s %s", how, name);
	return h;
}

API int ConnectRS232(const char *port, int speed, unsigned char linkAddress)
{
	(void)linkAddress;
	if (speed != 0 && speed != 9600 && speed != 19200 && speed != 38400 && speed != 57600 && speed != 115200) {
		conn_error = E_PARAM;
		return 0;
	}
	return connect_to(S(port), "RS232");
}

API int ConnectTCP(const char *host)
{
	return connect_to(S(host), "TCP");
}

API int ConnectUSB(const char *port)
{
	return connect_to(S(port), "USB");
}

API int Disconnect(int h)
{
	if (!valid(h)) {
		return E_HANDLE;
	}
	open_h[h] = 0;
	note("Disconnected");
	return 0;
}

API int GetLastComError(int h)
{
	init();
	return h == 0 ? conn_error : is_open(h) ? last_error : E_HANDLE;
}

static int copy_text(const char *text, char *buf, int len)
{
	int n = (int)strlen(text);
	if (buf && len > 0) {
		memcpy(buf, text, n < len ? n : len);
		if (n < len) {
			buf[n] = 0;
		}
	}
	return n;
}

API int GetErrorText(int h, int language, int code, char *buf, int len)
{
	size_t i;
	(void)h;
	for (i = 0; i < sizeof texts / sizeof texts[0]; i++) {
		if (texts[i].code == code && (language == 0 || language == 2057 || language == 1051)) {
			return copy_text(language == 1051 ? texts[i].sk : texts[i].en, buf, len);
		}
	}
	return E_PARAM;
}

API int GetLastCommandResponse(int h, char *buf, int len)
{
	init();
	if (!is_open(h)) {
		return E_HANDLE;
	}
	return copy_text(resp, buf, len);
}

API int SendCommand(int h, const char *name, const char *params)
{
	char buf[4096], *f[24], *p;
	int nf = 1;
	size_t i;
	if (!valid(h)) {
		return last_error = E_HANDLE;
	}
	cmd_name = S(name);
	raw = S(params);
	if (strlen(raw) >= sizeof buf) {
		return last_error = E_PARAM;
	}
	strcpy(buf, raw);
	f[0] = buf;
	for (p = buf; *p && nf < 24; p++) {
		if (*p == '\t') {
			*p = 0;
			f[nf++] = p + 1;
		}
	}
	if (in_receipt()) {
		feed(cmd_name);
		feed(raw);
	}
	for (i = 0; i < sizeof simple / sizeof simple[0]; i++) {
		if (!strcasecmp(simple[i], cmd_name)) {
			return done(cmd_name, simple_command((int)i));
		}
	}
	for (i = 0; i < sizeof commands / sizeof commands[0]; i++) {
		if (!strcasecmp(commands[i].name, cmd_name)) {
			int r = commands[i].run(nf, f);
			/* What was only read is not logged. */
			return strncasecmp(cmd_name, "get", 3) && strcasecmp(cmd_name, "ObtainProgress") ? done(cmd_name, r) : (last_error = r);
		}
	}
	return last_error = E_UNKNOWN;
}

API int BeginReceipt(int h, int type, int settings, const char *transactionID)
{
	static const char *names[] = { "", "SALE", "REFUND", "CASH IN", "CASH OUT", "SIMPLE INVOICE", "SINGLE-PURPOSE VOUCHER" };
	char id[41];
	int i;
	if (!valid(h)) {
		return last_error = E_HANDLE;
	}
	if (state != MONITOR) {
		return last_error = E_STATE;
	}
	if (type < 1 || type > 6 || settings < 0 || settings > 1 || strlen(S(transactionID)) > 40) {
		return last_error = E_PARAM;
	}
	if (*S(transactionID)) {
		strcpy(id, transactionID);
	} else {
		sprintf(id, "T%06d", trans_n + 1);
	}
	memset(&rec, 0, sizeof rec);
	memset(cnt[1], 0, sizeof cnt[1]);
	memset(tot[1], 0, sizeof tot[1]);
	for (i = 0; i < 8; i++) {
		data[rec_to_day[i][0]] = 0;
	}
	rec.type = type;
	strcpy(rec.tid, id);
	rec.digest = 14695981039346656037ull;
	rec.time = paragon_no ? paragon_time : now();
	feed(id);
	if (!day_open) {
		day_open = 1;
		t_day = now();
	}
	state = RECEIPT;
	set_transaction(id, 6);
	for (i = 0; i < logo_n[1]; i++) {
		out("%s", logo[1][i]);
	}
	if (paragon_no) {
		out("PARAGON %d  %s", paragon_no, when(paragon_time, "%d.%m.%Y %H:%M"));
		paragon_no = 0;
	}
	out("%s%s  %s", training ? "TRAINING " : "", names[type], id);
	return done("BeginReceipt", 0);
}

static int item(int type, const char *name, int price, int quantity, int vatId, int special, int unitPrice,
	const char *unitName, const char *reference, const char *pre, const char *post)
{
	char line[200];
	int n;
	NEED(state == RECEIPT, E_STATE);
	NEED(type == 1 || type == 3 || type == 5 || type == 7, E_RANGE);
	NEED(*name && price > 0 && quantity > 0 && unitPrice >= 0 && special >= -1 && special <= 6, E_PARAM);
	NEED(vat_used(vatId), E_PARAM);
	/* A refund and the corrections point at the document they change. */
	NEED(type == 1 || *reference, E_PARAM);
	account(type == 1 ? 3 : type == 3 ? 5 : type == 5 ? 20 : 21, type == 1 ? 5 : type == 3 ? 7 : type == 5 ? 20 : 21,
		vatId, price, type == 1 || type == 7 ? 1 : -1);
	rec.items++;
	rec.last_item = price;
	n = snprintf(line, sizeof line, "%-30s %10s %c", name, money(type == 1 || type == 7 ? price : -price), 'A' + vatId - 1);
	if (quantity != 1000 || unitPrice) {
		n += snprintf(line + n, sizeof line - n, "\n  %d.%03d %s x %s", quantity / 1000, quantity % 1000, unitName, money(unitPrice));
	}
	if (*reference) {
		snprintf(line + n, sizeof line - n, "\n  Ref. %s", reference);
	}
	print_lines(pre, line, post);
	return 0;
}

API int SaleItemNum(int h, int type, const char *itemName, int price, int quantity, int vatId, int specialRegulation,
	int unitPrice, const char *unitName, const char *originalDocumentReference, const char *preLine, const char *postLine)
{
	if (!valid(h)) {
		return last_error = E_HANDLE;
	}
	feed(S(itemName));
	return done("SaleItem", item(type, S(itemName), price, quantity, vatId, specialRegulation, unitPrice, S(unitName),
		S(originalDocumentReference), S(preLine), S(postLine)));
}

static int adjust(int type, const char *description, const int *values, int count, int special, const char *pre, const char *post)
{
	char line[128];
	int i;
	NEED(state == RECEIPT, E_STATE);
	NEED(rec.items, E_STATE);
	NEED(type == 1 || type == 2, E_RANGE);
	NEED(special >= -1 && special <= 6, E_PARAM);
	for (i = 0; i < count; i++) {
		NEED(values[i] >= 0 && (values[i] == 0 || vat_used(count == 1 ? values[1] : i + 1)), E_PARAM);
	}
	/* One item's adjustment names its VAT index after the value; a package has one per index. */
	NEED(count > 1 || type == 2 || values[0] <= rec.last_item, E_PARAM);
	for (i = 0; i < count; i++) {
		if (values[i]) {
			account(count == 1 ? (type == 1 ? 1 : 11) : (type == 1 ? 7 : 9), count == 1 ? (type == 1 ? 3 : 13) : (type == 1 ? 9 : 11),
				count == 1 ? values[1] : i + 1, values[i], type == 1 ? -1 : 1);
			snprintf(line, sizeof line, "%-30s %10s", description, money(type == 1 ? -values[i] : values[i]));
			print_lines(pre, line, post);
		}
	}
	return 0;
}

API int ItemAdjustNum(int h, int type, const char *description, int value, int vatId, int specialRegulation, const char *preLine, const char *postLine)
{
	int values[2] = { value, vatId };
	if (!valid(h)) {
		return last_error = E_HANDLE;
	}
	feed(S(description));
	return done("ItemAdjustment", adjust(type, S(description), values, 1, specialRegulation, S(preLine), S(postLine)));
}

API int PackAdjust8Num(int h, int type, const char *description, int value1, int value2, int value3, int value4, int value5,
	int value6, int value7, int value8, const char *preLine, const char *postLine)
{
	int values[8] = { value1, value2, value3, value4, value5, value6, value7, value8 };
	if (!valid(h)) {
		return last_error = E_HANDLE;
	}
	feed(S(description));
	return done("PackageAdjustment", adjust(type, S(description), values, 8, -1, S(preLine), S(postLine)));
}

API int PaymentNum(int h, int totalValue, int paymentValue, const char *paymentDescription, const char *preLine, const char *postLine)
{
	if (!valid(h)) {
		return last_error = E_HANDLE;
	}
	return done("Payment", *S(paymentDescription) ? pay_in(totalValue, paymentValue, 0, paymentDescription, S(preLine), S(postLine)) : E_PARAM);
}

API int PaymentIdNum(int h, int totalValue, int paymentValue, int paymentId, const char *preLine, const char *postLine)
{
	if (!valid(h)) {
		return last_error = E_HANDLE;
	}
	return done("Payment", paymentId >= 1 && paymentId <= 10 ? pay_in(totalValue, paymentValue, paymentId, pay[paymentId].name, S(preLine), S(postLine)) : E_RANGE);
}

API int PaymentChangeIdNum(int h, int totalValue, int paymentValue, int paymentId, const char *preLine, const char *postLine)
{
	char line[64];
	if (!valid(h)) {
		return last_error = E_HANDLE;
	}
	(void)totalValue;
	/* The change given back in a payment type, out of what was paid over the amount due. */
	if (state != ENDING) {
		return last_error = E_STATE;
	}
	if (paymentId < 1 || paymentId > 10 || pay[paymentId].cls <= 1) {
		return last_error = E_RANGE;
	}
	if (paymentValue <= 0 || paymentValue > rec.paid - rec.due) {
		return last_error = E_PARAM;
	}
	data[12] += paymentValue;
	data[63]++;
	snprintf(line, sizeof line, "%-30s %10s", pay[paymentId].name, money(-paymentValue));
	print_lines(S(preLine), line, S(postLine));
	return done("PaymentChange", 0);
}

API int SinglePurposeVoucherNum(int h, const char *voucherId, int value, int vatId, int specialRegulation, const char *preLine, const char *postLine)
{
	char line[128];
	if (!valid(h)) {
		return last_error = E_HANDLE;
	}
	if (state != RECEIPT) {
		return last_error = E_STATE;
	}
	if (!*S(voucherId) || value <= 0 || !vat_used(vatId) || specialRegulation < -1 || specialRegulation > 6) {
		return last_error = E_PARAM;
	}
	feed(voucherId);
	account(22, 22, vatId, value, 1);
	snprintf(line, sizeof line, "VOUCHER %-22s %10s", voucherId, money(value));
	print_lines(S(preLine), line, S(postLine));
	return done("SinglePurposeVoucher", 0);
}

API int SendTextLogo(int h, int type, const char *logoLine1, const char *logoLine2, const char *logoLine3, const char *logoLine4,
	const char *logoLine5, const char *logoLine6, const char *logoLine7, const char *logoLine8, const char *logoLine9)
{
	const char *lines[9] = { logoLine1, logoLine2, logoLine3, logoLine4, logoLine5, logoLine6, logoLine7, logoLine8, logoLine9 };
	int i, n = 0;
	if (!valid(h)) {
		return last_error = E_HANDLE;
	}
	if (state != MONITOR) {
		return last_error = E_STATE;
	}
	if (type < 1 || type > 2) {
		return last_error = E_RANGE;
	}
	for (i = 0; i < 9; i++) {
		if (strlen(S(lines[i])) > 48) {
			return last_error = E_PARAM;
		}
	}
	/* The logo has as many lines as reach to its last non-empty one. */
	for (i = 0; i < 9; i++) {
		strcpy(logo[type][i], S(lines[i]));
		n = *logo[type][i] ? i + 1 : n;
	}
	logo_n[type] = n;
	return done("SendTextLogo", 0);
}
