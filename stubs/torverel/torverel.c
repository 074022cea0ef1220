/*
 * Stand-in for the card reader's native library (lib/torverel_x32), used off Windows where the
 * USB reader and its library are not available; see README.
 *
 * One Mifare Classic card lies in the field: the file named by the TORVEREL_CARD environment
 * variable, else torverel_card.bin in the current directory (no readable file means no card).
 * File format: byte 0 = UID length n (4 or 7), n UID bytes, 1 SAK byte (0x08 = 1K, 0x18 = 4K),
 * then the blocks, 16 bytes each (64 for 1K, 256 for 4K). The file is read again on every
 * connect/select, and every successful block write is saved back to it at once.
 *
 * Build: cc -shared -fPIC -O2 -o torverel_x32.so torverel.c (TorveRel.csproj does this)
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* Status values as in Native/Status.cs. */
enum { ST_ERROR = -1, ST_OK = 0 };

#define MAX_UID 10
#define MAX_BLOCKS 256
#define BLOCK_SIZE 16

/* Matches Native/CardInfo.cs (Pack = 1): all bytes, so no padding. */
typedef struct
{
    uint8_t atqa[2];
    uint8_t sak;
    uint8_t size;
    uint8_t uid[MAX_UID];
    uint8_t ats[64];
} CardInfo;

_Static_assert(sizeof(CardInfo) == 78, "CardInfo must be 78 bytes");

static struct
{
    char path[4096];
    uint8_t uidLen;
    uint8_t uid[MAX_UID];
    uint8_t sak;
    unsigned blockCount;
    uint8_t blocks[MAX_BLOCKS][BLOCK_SIZE];
    int connected;
    int authSector;  /* -1 when no sector is authenticated */
} card = { .authSector = -1 };

static void drop_card(void)
{
    card.connected = 0;
    card.authSector = -1;
}

/* Loads the card file into `card`; returns 0 when a valid card is in the field. */
static int load_card(void)
{
    const char *env = getenv("TORVEREL_CARD");
    const char *path = (env != NULL && env[0] != '\0') ? env : "torverel_card.bin";
    uint8_t buf[1 + MAX_UID + 1 + MAX_BLOCKS * BLOCK_SIZE + 1];
    size_t len, rest;
    FILE *f;

    drop_card();
    f = fopen(path, "rb");
    if (f == NULL)
        return -1;
    len = fread(buf, 1, sizeof buf, f);
    fclose(f);

    if (len < 1 || (buf[0] != 4 && buf[0] != 7) || len < 2u + buf[0])
        return -1;
    rest = len - 2 - buf[0];
    if (rest == 0 || rest % BLOCK_SIZE != 0 || rest / BLOCK_SIZE > MAX_BLOCKS)
        return -1;

    snprintf(card.path, sizeof card.path, "%s", path);
    card.uidLen = buf[0];
    memcpy(card.uid, buf + 1, card.uidLen);
    card.sak = buf[1 + card.uidLen];
    card.blockCount = (unsigned)(rest / BLOCK_SIZE);
    memcpy(card.blocks, buf + 2 + card.uidLen, rest);
    card.connected = 1;
    return 0;
}

static int save_card(void)
{
    FILE *f = fopen(card.path, "wb");
    int ok;

    if (f == NULL)
        return -1;
    ok = fputc(card.uidLen, f) != EOF
        && fwrite(card.uid, 1, card.uidLen, f) == card.uidLen
        && fputc(card.sak, f) != EOF
        && fwrite(card.blocks, BLOCK_SIZE, card.blockCount, f) == card.blockCount;
    return (fclose(f) == 0 && ok) ? 0 : -1;
}

static void fill_info(CardInfo *info)
{
    memset(info, 0, sizeof *info);
    info->atqa[0] = card.sak == 0x18 ? 0x02 : 0x04;
    info->atqa[1] = 0x00;
    info->sak = card.sak;
    info->size = card.uidLen;
    memcpy(info->uid, card.uid, card.uidLen);
    info->ats[0] = 0;  /* a Mifare Classic card has no ATS */
}

/* Sector layout as Cards/MifareUtil.cs: 4-block sectors below block 128, 16-block ones above. */
static int sector_of(unsigned blk)
{
    return blk < 128 ? (int)(blk >> 2) : (int)(32 + ((blk - 128) >> 4));
}

static unsigned trailer_of(unsigned blk)
{
    return blk < 128 ? (blk | 3) : (blk | 15);
}

/* A block may be read or written when the card is connected and its sector authenticated. */
static int block_usable(unsigned blk)
{
    return card.connected && blk < card.blockCount && card.authSector == sector_of(blk);
}

int elrolia_attach(void) { return ST_OK; }
void elrolia_detach(void) { }
int rfcom_set_mode(int extctl) { (void)extctl; return ST_OK; }
int cfg_beep(uint8_t vol, int dur, uint8_t rep) { (void)vol; (void)dur; (void)rep; return ST_OK; }

int cfg_led(uint8_t r, uint8_t g, uint8_t b, int msec)
{
    (void)r; (void)g; (void)b; (void)msec;
    return ST_OK;
}

int rfcom_connect(CardInfo *info)
{
    if (load_card() != 0)
        return ST_ERROR;
    fill_info(info);
    return ST_OK;
}

int rfcom_select(uint32_t uidsz, const uint8_t *uid, CardInfo *info)
{
    if (load_card() != 0)
        return ST_ERROR;
    if (uidsz != card.uidLen || memcmp(uid, card.uid, uidsz) != 0)
    {
        drop_card();
        return ST_ERROR;
    }
    fill_info(info);
    return ST_OK;
}

int rfcom_disconnect(void) { drop_card(); return ST_OK; }
int rfcom_RF_off(void) { drop_card(); return ST_OK; }

/* Only the reader's Ultralight and Plus checks send raw commands; a Classic card answers none. */
int rfcom_raw_command(uint16_t txlen, const uint8_t *txdat, uint32_t *rxlen, uint8_t *rxdat)
{
    (void)txlen; (void)txdat; (void)rxdat;
    *rxlen = 0;
    return ST_ERROR;
}

int mf_auth_cls(uint32_t blk, int keyType, const uint8_t *key)
{
    const uint8_t *trailer;

    if (!card.connected || blk >= card.blockCount || (keyType != 0 && keyType != 1))
    {
        card.authSector = -1;
        return ST_ERROR;
    }
    trailer = card.blocks[trailer_of(blk)];
    if (memcmp(key, keyType == 0 ? trailer : trailer + 10, 6) != 0)
    {
        card.authSector = -1;
        return ST_ERROR;
    }
    card.authSector = sector_of(blk);
    return ST_OK;
}

/* Reached only for the master card, which this stand-in never holds. */
int mf_auth_aes(uint32_t key_no, const uint8_t *key)
{
    (void)key_no; (void)key;
    return ST_ERROR;
}

int mf_read_block(uint32_t blk, uint8_t *data)
{
    if (!block_usable(blk))
        return ST_ERROR;
    memcpy(data, card.blocks[blk], BLOCK_SIZE);
    if (blk == trailer_of(blk))
        memset(data, 0, 6);  /* key A never reads back */
    return ST_OK;
}

int mf_write_block(uint32_t blk, const uint8_t *data)
{
    uint8_t old[BLOCK_SIZE];

    if (!block_usable(blk))
        return ST_ERROR;
    memcpy(old, card.blocks[blk], BLOCK_SIZE);
    memcpy(card.blocks[blk], data, BLOCK_SIZE);
    if (save_card() != 0)
    {
        memcpy(card.blocks[blk], old, BLOCK_SIZE);
        return ST_ERROR;
    }
    return ST_OK;
}
