/*
 * Stand-in for Atmel's AtUsbHid.dll, the RFID reader behind it (USB 03EB/2013) and the
 * two user32 calls the program makes. None of them can be had away from Windows; Mono's
 * dllmap in USB_HID_1.exe.config points both DllImport names here.
 *
 * The reader is simulated with one ISO 15693 tag on its antenna: UID E0 07 00 00 1A 2B
 * 3C 4D, 32 blocks of 4 bytes, all 00 at start. Frames go both ways as
 * 01, length, 00, 10, bytes..., LRC low (XOR of all before it), LRC high (low XOR FF);
 * a reply carries the status at byte 4 (00: done) and the request's code at byte 5.
 * The reader's LED and buzzer are off (00) at start.
 * The reader counts as unplugged while HID_READER_UNPLUGGED is set.
 */
#include <stdlib.h>
#include <string.h>

#define BLOCKS 32

static int deviceOpen;
static unsigned char frame[256 + 16];       /* request gathered from 16-byte reports */
static int frameLen;
static unsigned char reply[256];            /* queued reply */
static int replyLen, replyPos;
static unsigned char tag[BLOCKS][4];
static unsigned char led, buzzer;
static const unsigned char uid[8] = { 0x4D, 0x3C, 0x2B, 0x1A, 0x00, 0x00, 0x07, 0xE0 };

static void queueReply(unsigned char status, unsigned char code, const unsigned char *data, int len)
{
    unsigned char x = 0;
    int i;

    reply[0] = 0x01;
    reply[1] = (unsigned char)(len + 8);
    reply[2] = 0x00;
    reply[3] = 0x10;
    reply[4] = status;
    reply[5] = code;
    memcpy(reply + 6, data, len);
    for (i = 0; i < len + 6; i++)
        x ^= reply[i];
    reply[len + 6] = x;
    reply[len + 7] = x ^ 0xFF;
    replyLen = len + 8;
    replyPos = 0;
}

/* Carries out one checked command: cmd, code, then len bytes of data. */
static void execute(unsigned char cmd, unsigned char code, const unsigned char *data, int len)
{
    unsigned char out[8 + BLOCKS * 4];
    int first = len > 0 ? data[0] : 0;
    int count = len > 1 ? data[1] : 0;

    if (cmd == 0x83 && code == 0x01 && len == 1)
    {
        out[0] = 1;                         /* one tag */
        out[1] = 0;
        memcpy(out + 2, uid, 8);
        queueReply(0, code, out, 10);
    }
    else if (cmd == 0x83 && code == 0x20 && len == 1 && first < BLOCKS)
    {
        memcpy(out, tag[first], 4);
        out[4] = 0;
        out[5] = (unsigned char)first;
        queueReply(0, code, out, 6);
    }
    else if (cmd == 0x83 && code == 0x21 && len == 5 && first < BLOCKS)
    {
        memcpy(tag[first], data + 1, 4);
        queueReply(0, code, NULL, 0);
    }
    else if (cmd == 0x83 && code == 0x23 && len == 2 && first + count <= BLOCKS)
    {
        out[0] = (unsigned char)first;
        out[1] = (unsigned char)count;
        memcpy(out + 2, tag[first], count * 4);
        queueReply(0, code, out, 2 + count * 4);
    }
    else if (cmd == 0x83 && code == 0x24 && len == 2 + count * 4 && first + count <= BLOCKS)
    {
        memcpy(tag[first], data + 2, count * 4);
        queueReply(0, code, NULL, 0);
    }
    else if (cmd == 0x80 && code == 0xE0 && len == 0)
    {
        out[0] = 0x03;                      /* version 1.03 */
        out[1] = 0x01;
        queueReply(0, code, out, 2);
    }
    else if (cmd == 0x80 && code == 0xE1 && len == 0)
    {
        out[0] = led;
        out[1] = buzzer;
        queueReply(0, code, out, 2);
    }
    else if (cmd == 0x80 && (code == 0xE2 || code == 0xE3) && len == 0)
    {
        if (code == 0xE2)
            led = 0x01;
        else
            buzzer = 0x01;
        queueReply(0, code, NULL, 0);
    }
    else
    {
        queueReply(0x01, code, NULL, 0);
    }
}

/* Checks the gathered frame as the program builds it and answers it; a bad frame gets no reply. */
static void takeFrame(void)
{
    int n = frame[1], i;
    unsigned char x = 0;

    if (n < 6 || frame[0] != 0x01 || frame[2] != 0x00 || frame[3] != 0x10)
        return;
    for (i = 0; i < n - 2; i++)
        x ^= frame[i];
    if (frame[n - 2] != x || frame[n - 1] != (unsigned char)(x ^ 0xFF))
        return;
    execute(frame[4], n > 6 ? frame[5] : 0, frame + 6, n > 8 ? n - 8 : 0);
}

int findHidDevice(unsigned int vendorId, unsigned int productId)
{
    deviceOpen = vendorId == 0x03EB && productId == 0x2013 && getenv("HID_READER_UNPLUGGED") == NULL;
    return deviceOpen;
}

void closeDevice(void)
{
    deviceOpen = 0;
    frameLen = 0;
    replyLen = 0;
}

int writeData(const unsigned char *buf)
{
    if (!deviceOpen)
        return 0;
    memcpy(frame + frameLen, buf, 16);
    frameLen += 16;
    if (frameLen >= frame[1])
    {
        takeFrame();
        frameLen = 0;
    }
    return 1;
}

int readData(unsigned char *buf)
{
    int i;

    if (!deviceOpen || replyPos >= replyLen)
        return 0;
    for (i = 0; i < 16; i++, replyPos++)
        buf[i] = replyPos < replyLen ? reply[replyPos] : 0;
    return 1;
}

void *RegisterDeviceNotification(void *hRecipient, void *notificationFilter, int flags)
{
    return (void *)1;
}

int UnregisterDeviceNotification(void *handle)
{
    return handle != NULL;
}

int isMyDeviceNotification(unsigned int dwData)
{
    return dwData != 0;
}

void hidUnregisterDeviceNotification(void *hWnd)
{
}
