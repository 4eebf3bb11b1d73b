/*
 * Stand-in for the Intel PRO/Wireless 2100 card, its driver (CTW010P.dll) and the radio world
 * around it, built as libCTW010P.so. The air is a text file named by SEBRING_AIR, read again on
 * every call that reports on the card or the air (format in shared/DESIGN.md). It also answers,
 * for the host stand-in, what Windows would tell the host about the adapter.
 */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef int BOOL;

#define MAX_ADAP_STR_LEN 61
#define MAX_STR_LEN 33
#define MAX_BIG_STR_LEN 256
#define MAX_MAC_STR_LEN 13
#define MAX_WEP_STR_LEN 27
#define MAX_IP_STR_LEN 16
#define MAX_ITEMS 32

enum { e_Proto_802_11A, e_Proto_802_11B, e_Proto_802_11G_CCK, e_Proto_802_11G_Mixed, e_Proto_802_11G_OFDM };
enum { OM_INFRASTRUCTURE, OM_ADHOC };
enum { eSigQuality_OutOfRange = 1, eSigQuality_InRange = 2 };

typedef struct {
    char szAdapterName[MAX_ADAP_STR_LEN];
    char szAdapterMacAddress[MAX_MAC_STR_LEN];
    char szFirmwareVersion[MAX_STR_LEN];
    char szDriverVersion[MAX_STR_LEN];
} SEBRING_WLAN_ADAPTERINFO;

typedef struct {
    char szAPName[MAX_STR_LEN];
    char szAPMACAddress[MAX_MAC_STR_LEN];
    char szChannel[MAX_STR_LEN];
    unsigned dwSignalStrengthPercent;
    BOOL bSecurityON;
    BOOL bAssociated;
    int ProtocolType;
    int enOpMode;
} SEBRING_WLAN_APINFO;

typedef struct {
    unsigned dwSignalStrengthPercent;
    int dwSignalQuality;
} SEBRING_WLAN_CONNECTIONINFO;

typedef struct {
    char szProfileName[MAX_STR_LEN];
    char szSSID[MAX_STR_LEN];
    char szWEPKey[MAX_WEP_STR_LEN];
    char sz1xRoamingUsername[MAX_BIG_STR_LEN];
    BOOL bAutoDNSEnabled;
    BOOL bDHCPEnabled;
    BOOL bSSOAvailable;
    int EncryMethod;
    int WepAlgorithm;
    int enOpMode;
} SEBRING_WLAN_PROFILE_V1;

typedef struct {
    unsigned dwInUcastPkts;
    unsigned dwOutUcastPkts;
    unsigned dwOutNUcastPkts;
    unsigned dwOutErrors;
    unsigned char bDescr[256];
} MIB_IFROW;

struct ap {
    char ssid[MAX_STR_LEN], bssid[MAX_MAC_STR_LEN], key[MAX_WEP_STR_LEN], address[MAX_IP_STR_LEN];
    int channel, rssi, protocol, mode, hidden;
};

struct air {
    SEBRING_WLAN_ADAPTERINFO adapters[MAX_ITEMS];
    struct ap aps[MAX_ITEMS];
    int adapter_count, ap_count, switch_off;
    unsigned traffic[4];
};

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int radio_on = 1;
static char associated[MAX_MAC_STR_LEN]; /* BSSID of the associated AP, "" when none */
static SEBRING_WLAN_PROFILE_V1 profiles[MAX_ITEMS];
static int profile_count;

/* Copies the next '|'-separated field of *line into out (at most size - 1 characters). */
static void field(char **line, char *out, size_t size)
{
    size_t n = strcspn(*line, "|");
    snprintf(out, size, "%.*s", (int)n, *line);
    *line += n + ((*line)[n] == '|');
}

static int number(char **line)
{
    char text[16];
    field(line, text, sizeof text);
    return atoi(text);
}

static void read_air(struct air *a)
{
    const char *path = getenv("SEBRING_AIR");
    FILE *file = path ? fopen(path, "r") : NULL;
    char buffer[512], kind[16], text[16];
    memset(a, 0, sizeof *a);
    while (file && fgets(buffer, sizeof buffer, file)) {
        char *line = buffer;
        line[strcspn(line, "#\r\n")] = 0;
        field(&line, kind, sizeof kind);
        if (!strcmp(kind, "adapter") && a->adapter_count < MAX_ITEMS) {
            SEBRING_WLAN_ADAPTERINFO *d = &a->adapters[a->adapter_count++];
            field(&line, d->szAdapterName, sizeof d->szAdapterName);
            field(&line, d->szAdapterMacAddress, sizeof d->szAdapterMacAddress);
            field(&line, d->szFirmwareVersion, sizeof d->szFirmwareVersion);
            field(&line, d->szDriverVersion, sizeof d->szDriverVersion);
        } else if (!strcmp(kind, "ap") && a->ap_count < MAX_ITEMS) {
            struct ap *p = &a->aps[a->ap_count++];
            field(&line, p->ssid, sizeof p->ssid);
            field(&line, p->bssid, sizeof p->bssid);
            p->channel = number(&line);
            p->rssi = number(&line);
            field(&line, text, sizeof text);
            p->protocol = text[0] == 'a' ? e_Proto_802_11A : text[0] == 'b' ? e_Proto_802_11B : e_Proto_802_11G_Mixed;
            field(&line, text, sizeof text);
            p->mode = strcmp(text, "adhoc") ? OM_INFRASTRUCTURE : OM_ADHOC;
            field(&line, p->key, sizeof p->key);
            field(&line, p->address, sizeof p->address);
            field(&line, text, sizeof text);
            p->hidden = !strcmp(text, "hidden");
        } else if (!strcmp(kind, "traffic")) {
            for (int i = 0; i < 4; i++)
                a->traffic[i] = (unsigned)number(&line);
        } else if (!strcmp(kind, "radio")) {
            field(&line, text, sizeof text);
            a->switch_off = !strcmp(text, "off");
        }
    }
    if (file)
        fclose(file);
}

static int radio_is_on(const struct air *a)
{
    return radio_on && !a->switch_off;
}

/* Reads the air under the lock and returns the associated AP, dropping an association whose AP
   has left the air or whose radio is off. */
static struct ap *look(struct air *a)
{
    read_air(a);
    for (int i = 0; associated[0] && radio_is_on(a) && i < a->ap_count; i++)
        if (!strcmp(a->aps[i].bssid, associated))
            return &a->aps[i];
    associated[0] = 0;
    return NULL;
}

/* The signal as a percentage: -100 dBm or less is 0, -50 dBm or more is 100. */
static unsigned percent(int rssi)
{
    int value = 2 * (rssi + 100);
    return (unsigned)(value < 0 ? 0 : value > 100 ? 100 : value);
}

static void describe(const struct ap *p, SEBRING_WLAN_APINFO *e)
{
    memset(e, 0, sizeof *e);
    strcpy(e->szAPName, p->ssid);
    strcpy(e->szAPMACAddress, p->bssid);
    snprintf(e->szChannel, sizeof e->szChannel, "%d", p->channel);
    e->dwSignalStrengthPercent = percent(p->rssi);
    e->bSecurityON = p->key[0] != 0;
    e->bAssociated = !strcmp(p->bssid, associated);
    e->ProtocolType = p->protocol;
    e->enOpMode = p->mode;
}

BOOL LoadSebringAPI(void)
{
    return 1;
}

void Terminate(void)
{
}

BOOL EnumerateDevices(SEBRING_WLAN_ADAPTERINFO **list, unsigned *count)
{
    static __thread struct air a;
    pthread_mutex_lock(&lock);
    read_air(&a);
    pthread_mutex_unlock(&lock);
    *list = a.adapters;
    *count = (unsigned)a.adapter_count;
    return 1;
}

BOOL ScanAPList(SEBRING_WLAN_APINFO **list, unsigned *count)
{
    static __thread SEBRING_WLAN_APINFO entries[MAX_ITEMS];
    struct air a;
    int n = 0;
    pthread_mutex_lock(&lock);
    look(&a);
    for (int i = 0; radio_is_on(&a) && i < a.ap_count; i++, n++) {
        describe(&a.aps[i], &entries[n]);
        if (a.aps[i].hidden)
            entries[n].szAPName[0] = 0;
    }
    pthread_mutex_unlock(&lock);
    *list = entries;
    *count = (unsigned)n;
    return 1;
}

BOOL GetAPInfo(SEBRING_WLAN_APINFO *info)
{
    struct air a;
    pthread_mutex_lock(&lock);
    struct ap *p = look(&a);
    memset(info, 0, sizeof *info);
    if (p)
        describe(p, info);
    pthread_mutex_unlock(&lock);
    return p != NULL;
}

BOOL GetConnectionInfo(SEBRING_WLAN_CONNECTIONINFO *info)
{
    struct air a;
    pthread_mutex_lock(&lock);
    struct ap *p = look(&a);
    info->dwSignalStrengthPercent = p ? percent(p->rssi) : 0;
    info->dwSignalQuality = p && p->rssi >= -89 ? eSigQuality_InRange : eSigQuality_OutOfRange;
    pthread_mutex_unlock(&lock);
    return 1;
}

BOOL GetRadioState(unsigned char *radio)
{
    struct air a;
    pthread_mutex_lock(&lock);
    look(&a);
    *radio = (unsigned char)radio_is_on(&a);
    pthread_mutex_unlock(&lock);
    return 1;
}

/* 0 turns the radio on, 1 turns it off. */
BOOL SetRadioState(unsigned char radio)
{
    struct air a;
    pthread_mutex_lock(&lock);
    radio_on = radio == 0;
    look(&a);
    pthread_mutex_unlock(&lock);
    return 1;
}

BOOL CreateNewProfile(SEBRING_WLAN_PROFILE_V1 profile)
{
    int i;
    pthread_mutex_lock(&lock);
    for (i = 0; i < profile_count && strcmp(profiles[i].szProfileName, profile.szProfileName); i++)
        ;
    if (i < MAX_ITEMS) {
        profiles[i] = profile;
        if (i == profile_count)
            profile_count++;
    }
    pthread_mutex_unlock(&lock);
    return i < MAX_ITEMS;
}

/* Applies a stored profile: the card associates with the AP of its SSID when the radio is on
   and the profile's WEP key is the AP's key; otherwise it is not associated. */
BOOL SetProfile(const char *name)
{
    struct air a;
    int i;
    pthread_mutex_lock(&lock);
    for (i = 0; i < profile_count && strcmp(profiles[i].szProfileName, name); i++)
        ;
    if (i < profile_count) {
        associated[0] = 0;
        read_air(&a);
        for (int j = 0; radio_is_on(&a) && j < a.ap_count; j++)
            if (!strcmp(a.aps[j].ssid, profiles[i].szSSID) && !strcmp(a.aps[j].key, profiles[i].szWEPKey)) {
                strcpy(associated, a.aps[j].bssid);
                break;
            }
    }
    pthread_mutex_unlock(&lock);
    return i < profile_count;
}

BOOL EnableTcpip(void)
{
    return 1;
}

BOOL DisableTcpip(void)
{
    return 1;
}

/* For the host stand-in: the associated BSSID (12 hex digits), "" when not associated. */
BOOL GetAssociatedBSSID(char *bssid)
{
    struct air a;
    pthread_mutex_lock(&lock);
    struct ap *p = look(&a);
    strcpy(bssid, p ? p->bssid : "");
    pthread_mutex_unlock(&lock);
    return p != NULL;
}

/* For the host stand-in: the address that the associated AP's DHCP hands out, "" when none. */
BOOL GetDhcpAddress(char *address)
{
    struct air a;
    pthread_mutex_lock(&lock);
    struct ap *p = look(&a);
    strcpy(address, p ? p->address : "");
    pthread_mutex_unlock(&lock);
    return address[0] != 0;
}

/* For the host stand-in: associated to an AP that hands out an address. */
BOOL IsInternetReachable(void)
{
    char address[MAX_IP_STR_LEN];
    return GetDhcpAddress(address);
}

/* For the host stand-in: one row per adapter, as Windows' GetIfTable lays them out. */
unsigned GetIfTable(void *table, unsigned *size, BOOL order)
{
    struct air a;
    (void)order;
    pthread_mutex_lock(&lock);
    read_air(&a);
    pthread_mutex_unlock(&lock);
    unsigned needed = 4 + (unsigned)(sizeof(MIB_IFROW) * a.adapter_count);
    if (!table || *size < needed) {
        *size = needed;
        return 122; /* ERROR_INSUFFICIENT_BUFFER */
    }
    *(unsigned *)table = (unsigned)a.adapter_count;
    MIB_IFROW *rows = (MIB_IFROW *)((char *)table + 4);
    for (int i = 0; i < a.adapter_count; i++) {
        memset(&rows[i], 0, sizeof rows[i]);
        rows[i].dwOutUcastPkts = a.traffic[0];
        rows[i].dwOutNUcastPkts = a.traffic[1];
        rows[i].dwOutErrors = a.traffic[2];
        rows[i].dwInUcastPkts = a.traffic[3];
        snprintf((char *)rows[i].bDescr, sizeof rows[i].bDescr, "%s", a.adapters[i].szAdapterName);
    }
    return 0;
}
