/*
 * Stand-in for the native encoder Milelix.Barcode1D.Encoding.bcgen1d.dll, which can't be had.
 * Built by the 004 project with gcc into libMilelix.Barcode1D.Encoding.bcgen1d.so, which Mono
 * finds next to the assembly. Code39, ITF25, Codabar and automatic Code128 are encoded by libzint;
 * Code128 in a forced code set (which zint 2.11 can't force) is encoded here. Results are one
 * width digit per bar or space, starting with a bar: '1' narrow / '2' wide, or 1-4 modules for
 * Code128. Returns the result length, or a negative number when the text can't be encoded.
 */
#include <ctype.h>
#include <string.h>
#include <zint.h>

#define ENC_CAP 890     /* capacities of BCGEN1D's StringBuilders */
#define TEXT_CAP 65
#define BUF_CAP 256

typedef int (*valid_fn)(int c);

static int c39_valid(int c) { return (c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c && strchr("-. $/+%", c)); }
static int itf_valid(int c) { return c >= '0' && c <= '9'; }
static int cbar_valid(int c) { return (c >= '0' && c <= '9') || (c && strchr("-$:/.+", c)); }
static int ascii_valid(int c) { return c > 0 && c < 128; }
static int c128a_valid(int c) { return c > 0 && c < 96; }
static int c128b_valid(int c) { return c >= 32 && c < 128; }
static int is_startstop(int c) { c = toupper(c); return c >= 'A' && c <= 'D'; }

/* Copies n bytes of src to dst, replacing each invalid character (a whole UTF-8 sequence counts
 * as one) by '0', or failing when invalidToDefault is false. */
static int clean(const char *src, int n, char *dst, valid_fn valid, int invalidToDefault)
{
    int len = 0;
    for (int i = 0; i < n; ++i) {
        unsigned char c = (unsigned char)src[i];
        if (!valid(c)) {
            if (!invalidToDefault) return -1;
            if (c >= 0xC0) while (i + 1 < n && ((unsigned char)src[i + 1] & 0xC0) == 0x80) ++i;
            c = '0';
        }
        if (len >= BUF_CAP - 1) return -1;
        dst[len++] = (char)c;
    }
    dst[len] = 0;
    return len;
}

static int put_text(char *shownText, const char *text, int skipEnds)
{
    int n = (int)strlen(text);
    if (skipEnds && n >= 2) { ++text; n -= 2; }
    if (n >= TEXT_CAP) return -1;
    memcpy(shownText, text, n);
    shownText[n] = 0;
    return 0;
}

/* Encodes data with zint and writes its bar and space runs as width digits. */
static int zint_encode(int symbology, int option2, const char *data, int moduleDigits,
    char *encodingResult, char *shownText, int hideEnds)
{
    struct zint_symbol *z = ZBarcode_Create();
    if (!z) return -1;
    z->symbology = symbology;
    z->option_2 = option2;
    int ret = ZBarcode_Encode(z, (const unsigned char *)data, (int)strlen(data));
    if (ret >= ZINT_ERROR) ret = -ret;
    else {
        int len = 0, run = 0;
        for (int i = 0; i <= z->width && ret >= 0; ++i) {
            int dark = i < z->width ? (z->encoded_data[0][i >> 3] >> (i & 7)) & 1 : -1;
            if (i > 0 && dark != (len & 1 ? 0 : 1)) {
                if (len >= ENC_CAP - 1) ret = -1;
                else encodingResult[len++] = (char)('0' + (moduleDigits ? run : (run > 1 ? 2 : 1)));
                run = 0;
            }
            ++run;
        }
        if (len % 2 == 0 && len > 0) --len;  /* a trailing space (zint's Codabar gap) is no element */
        encodingResult[len] = 0;
        if (ret >= 0) ret = shownText ? put_text(shownText, (const char *)z->text, hideEnds) : 0;
        if (ret >= 0) ret = len;
    }
    ZBarcode_Delete(z);
    return ret;
}

int DZ1DGenerateCode39(const char *csText, int invalidToDefault, int showStartStopChar,
    unsigned char verifyCharType, char *encodingResult, char *shownText)
{
    char data[BUF_CAP];
    if (verifyCharType > 1) return -2;  /* None or Mod43 */
    if (clean(csText, (int)strlen(csText), data, c39_valid, invalidToDefault) < 0) return -1;
    return zint_encode(BARCODE_CODE39, verifyCharType, data, 0, encodingResult, shownText, !showStartStopChar);
}

int DZ1DGenerateITF25(const char *csText, int invalidToDefault,
    unsigned char verifyCharType, char *encodingResult, char *shownText)
{
    char data[BUF_CAP];
    if (verifyCharType != 0 && verifyCharType != 2) return -2;  /* None or Mod10 */
    if (clean(csText, (int)strlen(csText), data, itf_valid, invalidToDefault) < 0) return -1;
    return zint_encode(BARCODE_C25INTER, verifyCharType ? 1 : 0, data, 0, encodingResult, shownText, 0);
}

/* A start or stop character at either end of the text is taken as such; a chosen leading or
 * tailing character replaces it, and Auto (0) keeps it or uses 'A'. */
int DZ1DGenerateCodabar(const char *csText, int invalidToDefault, int showStartStopChar,
    unsigned char verifyCharType, unsigned char leadingChar, unsigned char tailingChar,
    char *encodingResult, char *shownText)
{
    char data[BUF_CAP];
    int n = (int)strlen(csText);
    char lead = 'A', tail = 'A';
    if (verifyCharType != 0 && verifyCharType != 3) return -2;  /* None or Mod16 */
    if ((leadingChar && !is_startstop(leadingChar)) || (tailingChar && !is_startstop(tailingChar))) return -2;
    if (n > 0 && is_startstop(csText[0])) { lead = (char)toupper(csText[0]); ++csText; --n; }
    if (n > 0 && is_startstop(csText[n - 1])) { tail = (char)toupper(csText[n - 1]); --n; }
    if (leadingChar) lead = (char)leadingChar;
    if (tailingChar) tail = (char)tailingChar;
    if (n == 0 || n > BUF_CAP - 3) return -1;
    if (clean(csText, n, data + 1, cbar_valid, invalidToDefault) < 0) return -1;
    data[0] = lead;
    n = (int)strlen(data);
    data[n] = tail;
    data[n + 1] = 0;
    return zint_encode(BARCODE_CODABAR, verifyCharType ? 1 : 0, data, 0, encodingResult, shownText, !showStartStopChar);
}

/* Code 128 symbol values 0-102, then Start A, B, C and Stop, as bar/space module widths. */
static const char *const c128[] = {
    "212222", "222122", "222221", "121223", "121322", "131222", "122213", "122312", "132212", "221213",
    "221312", "231212", "112232", "122132", "122231", "113222", "123122", "123221", "223211", "221132",
    "221231", "213212", "223112", "312131", "311222", "321122", "321221", "312212", "322112", "322211",
    "212123", "212321", "232121", "111323", "131123", "131321", "112313", "132113", "132311", "211313",
    "231113", "231311", "112133", "112331", "132131", "113123", "113321", "133121", "313121", "211331",
    "231131", "213113", "213311", "213131", "311123", "311321", "331121", "312113", "312311", "332111",
    "314111", "221411", "431111", "111224", "111422", "121124", "121421", "141122", "141221", "112214",
    "112412", "122114", "122411", "142112", "142211", "241211", "221114", "413111", "241112", "134111",
    "111242", "121142", "121241", "114212", "124112", "124211", "411212", "421112", "421211", "212141",
    "214121", "412121", "111143", "111341", "131141", "114113", "114311", "411113", "411311", "113141",
    "114131", "311141", "411131", "211412", "211214", "211232", "2331112",
};

int DZ1DGenerateCode128(const char *csText, int invalidToDefault, unsigned char codeSet,
    char *encodingResult)
{
    char data[BUF_CAP];
    static const valid_fn valid[] = { ascii_valid, c128a_valid, c128b_valid, itf_valid };
    if (codeSet > 3) return -2;  /* Auto, A, B or C */
    int n = clean(csText, (int)strlen(csText), data, valid[codeSet], invalidToDefault);
    if (n < 0) return -1;
    if (codeSet == 0) return zint_encode(BARCODE_CODE128, 0, data, 1, encodingResult, NULL, 0);
    if (n == 0 || (codeSet == 3 && n % 2)) return -1;

    int values[BUF_CAP + 3], count = 0;
    values[count++] = 102 + codeSet;
    for (int i = 0; i < n; ++i) {
        int c = (unsigned char)data[i];
        if (codeSet == 3) { values[count++] = (c - '0') * 10 + data[i + 1] - '0'; ++i; }
        else values[count++] = c < 32 ? c + 64 : c - 32;
    }
    int check = values[0];
    for (int i = 1; i < count; ++i) check += i * values[i];
    values[count++] = check % 103;
    values[count++] = 106;
    if (count * 6 + 1 >= ENC_CAP) return -1;

    encodingResult[0] = 0;
    for (int i = 0; i < count; ++i) strcat(encodingResult, c128[values[i]]);
    return (int)strlen(encodingResult);
}
