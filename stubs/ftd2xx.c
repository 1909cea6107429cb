/* Stand-in for the FTDI D2XX driver (FTD2XX.dll) and the device behind it, built as libFTD2XX.so,
 * which Mono loads for DllImport("FTD2XX.dll"). It simulates one attached FT232R with serial number
 * FT000001, wired to the robot's AVR: 32 KiB of flash, boot section from 0x7000. The application
 * listens at 9600 baud and enters the bootloader on "GU;"; the bootloader listens at 57600 baud.
 * Every answer is computed from what the program writes. When the environment variable
 * FTD2XX_FLASH names a file, FT_Close writes the whole flash image there.
 * The stand-in's own library version is 1.2.0, given by FT_GetLibraryVersion as 0x00010200. */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef unsigned int DWORD;

enum { FT_OK, FT_INVALID_HANDLE, FT_DEVICE_NOT_FOUND };

#define FT_OPEN_BY_SERIAL_NUMBER 1
#define FT_PURGE_RX 1
#define SERIAL_NUMBER "FT000001"
#define DESCRIPTION "FT232R USB UART"
#define LIBRARY_VERSION 0x00010200
#define HANDLE 0x232
#define APP_BAUD 9600
#define BOOT_BAUD 57600
#define FLASH_SIZE 0x8000
#define BOOT_START 0x7000

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int is_open;
static DWORD baud_rate;
static unsigned char rx_queue[4096];
static DWORD rx_count;

static unsigned char flash[FLASH_SIZE];
static int in_bootloader;
static char wake[3];
static char line[2 * (5 + 255)];
static int line_length = -1; /* -1 while no line is being received */

/* Every call on a handle takes the lock with lock_device, which tells whether the handle is the
 * open device's, and gives it back with unlock_with. */
static int lock_device(DWORD handle)
{
    pthread_mutex_lock(&lock);
    return is_open && handle == HANDLE ? FT_OK : FT_INVALID_HANDLE;
}

static int unlock_with(int status)
{
    pthread_mutex_unlock(&lock);
    return status;
}

static void reply(char c)
{
    if (rx_count < sizeof rx_queue)
        rx_queue[rx_count++] = (unsigned char)c;
}

static int hex_digit(char c)
{
    if (c >= '0' && c <= '9') return c - '0';
    if (c >= 'A' && c <= 'F') return c - 'A' + 10;
    if (c >= 'a' && c <= 'f') return c - 'a' + 10;
    return -1;
}

/* Checks one Intel HEX record (the text after ':') and answers with the bootloader's status byte. */
static char check_record(void)
{
    unsigned char record[5 + 255];
    int count = 0, sum = 0, address, i;

    if (line_length > (int)sizeof line || line_length % 2)
        return 'E';
    for (i = 0; i < line_length; i += 2) {
        int high = hex_digit(line[i]), low = hex_digit(line[i + 1]);
        if (high < 0 || low < 0)
            return 'E';
        record[count] = (unsigned char)(high << 4 | low);
        sum += record[count++];
    }
    if (count < 5 || count != record[0] + 5)
        return 'E';
    if (sum & 0xFF)
        return 'C';
    if (record[3] == 1)
        return '*';
    if (record[3] != 0)
        return 'E';
    address = record[1] << 8 | record[2];
    if (address + record[0] > BOOT_START)
        return 'F';
    memcpy(flash + address, record + 4, record[0]);
    return '.';
}

/* One byte that reaches the AVR over the line. */
static void robot_receive(char c)
{
    if (!in_bootloader) {
        memmove(wake, wake + 1, 2);
        wake[2] = c;
        in_bootloader = memcmp(wake, "GU;", 3) == 0;
        return;
    }
    if (line_length >= 0) {
        if (c != '\n') {
            if (line_length < (int)sizeof line)
                line[line_length] = c;
            line_length++;
            return;
        }
        reply(check_record());
        reply('D');
        line_length = -1;
        return;
    }
    switch (c) {
    case 'b': reply('B'); break;
    case 'u': memset(flash, 0xFF, sizeof flash); reply('U'); break;
    case ':': line_length = 0; break;
    case 'x': in_bootloader = 0; memset(wake, 0, sizeof wake); break;
    }
}

int FT_OpenEx(void *arg, DWORD flags, DWORD *handle)
{
    int status = FT_DEVICE_NOT_FOUND;
    pthread_mutex_lock(&lock);
    if (flags == FT_OPEN_BY_SERIAL_NUMBER && strcmp((const char *)arg, SERIAL_NUMBER) == 0) {
        is_open = 1;
        *handle = HANDLE;
        status = FT_OK;
    }
    pthread_mutex_unlock(&lock);
    return status;
}

int FT_Close(DWORD handle)
{
    const char *image = getenv("FTD2XX_FLASH");
    int status = lock_device(handle);
    if (status == FT_OK) {
        FILE *file = image ? fopen(image, "wb") : NULL;
        if (file) {
            fwrite(flash, 1, sizeof flash, file);
            fclose(file);
        }
        is_open = 0;
    }
    return unlock_with(status);
}

int FT_SetBaudRate(DWORD handle, DWORD baud)
{
    int status = lock_device(handle);
    if (status == FT_OK)
        baud_rate = baud;
    return unlock_with(status);
}

int FT_Purge(DWORD handle, DWORD mask)
{
    int status = lock_device(handle);
    if (status == FT_OK && (mask & FT_PURGE_RX))
        rx_count = 0;
    return unlock_with(status);
}

int FT_SetDataCharacteristics(DWORD handle, unsigned char bits, unsigned char stop_bits, unsigned char parity)
{
    return unlock_with(lock_device(handle));
}

int FT_SetFlowControl(DWORD handle, unsigned short flow_control, unsigned char xon, unsigned char xoff)
{
    return unlock_with(lock_device(handle));
}

int FT_SetTimeouts(DWORD handle, DWORD read_timeout, DWORD write_timeout)
{
    return unlock_with(lock_device(handle));
}

int FT_GetQueueStatus(DWORD handle, DWORD *queued)
{
    int status = lock_device(handle);
    if (status == FT_OK)
        *queued = rx_count;
    return unlock_with(status);
}

int FT_Read(DWORD handle, void *buffer, DWORD wanted, DWORD *read)
{
    int status = lock_device(handle);
    if (status == FT_OK) {
        DWORD count = wanted < rx_count ? wanted : rx_count;
        memcpy(buffer, rx_queue, count);
        memmove(rx_queue, rx_queue + count, rx_count - count);
        rx_count -= count;
        *read = count;
    }
    return unlock_with(status);
}

/* Bytes sent at a baud rate other than the one the AVR listens at are lost, as on a real line. */
int FT_Write(DWORD handle, void *buffer, DWORD count, DWORD *written)
{
    DWORD i;
    int status = lock_device(handle);
    if (status == FT_OK) {
        for (i = 0; i < count; i++)
            if (baud_rate == (in_bootloader ? BOOT_BAUD : APP_BAUD))
                robot_receive(((char *)buffer)[i]);
        *written = count;
    }
    return unlock_with(status);
}

/* One node of the device list, in the packed layout of FTDIClass.DeviceInformation. */
struct device_information {
    DWORD flags, type, id, location_id;
    char serial_number[16];
    char description[64];
    DWORD handle;
};

int FT_CreateDeviceInfoList(DWORD *count)
{
    *count = 1;
    return FT_OK;
}

int FT_GetDeviceInfoList(struct device_information *list, DWORD *count)
{
    pthread_mutex_lock(&lock);
    memset(list, 0, sizeof *list);
    list->flags = is_open;          /* bit 0: opened */
    list->type = 5;                 /* FT232R */
    list->id = 0x04036001;          /* vendor and product id */
    strcpy(list->serial_number, SERIAL_NUMBER);
    strcpy(list->description, DESCRIPTION);
    list->handle = is_open ? HANDLE : 0;
    *count = 1;
    pthread_mutex_unlock(&lock);
    return FT_OK;
}

int FT_GetLibraryVersion(DWORD *version)
{
    *version = LIBRARY_VERSION;
    return FT_OK;
}

int FT_EE_ReadEx(DWORD handle, void *program_data, char *manufacturer, char *manufacturer_id,
                 char *description, char *serial_number)
{
    int status = lock_device(handle);
    if (status == FT_OK) {
        strcpy(manufacturer, "FTDI");
        strcpy(manufacturer_id, "FT");
        strcpy(description, DESCRIPTION);
        strcpy(serial_number, SERIAL_NUMBER);
    }
    return unlock_with(status);
}
