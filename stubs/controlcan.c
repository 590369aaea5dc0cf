/*
 * Stand-in for the USB-CAN adapter's controlcan library, for running the tool's CAN code where no
 * adapter is attached. It is not the adapter's driver: it acts as an adapter in self-test mode on
 * a bus with no radar, so every frame sent with VCI_Transmit comes back, in order, through
 * VCI_GetReceiveNum and VCI_Receive. Open, init, start, reset and close always succeed; reset
 * empties the receive queue. Only the functions that CanInterface calls are here.
 *
 * Built by the test project: gcc -shared -fPIC -o libcontrolcan.so controlcan.c -lpthread
 */
#include <pthread.h>
#include <string.h>

#pragma pack(push, 1)
typedef struct
{
    unsigned int ID;
    unsigned int TimeStamp;
    unsigned char TimeFlag;
    unsigned char SendType;
    unsigned char RemoteFlag;
    unsigned char ExternFlag;
    unsigned char DataLen;
    unsigned char Data[8];
    unsigned char Reserved[3];
} VCI_CAN_OBJ;
#pragma pack(pop)

typedef struct
{
    unsigned int ErrCode;
    unsigned char Passive_ErrData[3];
    unsigned char ArLost_ErrData;
} VCI_ERR_INFO;

#define QUEUE_SIZE 1024

static VCI_CAN_OBJ queue[QUEUE_SIZE];
static unsigned int head = 0, count = 0;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

unsigned int VCI_OpenDevice(unsigned int type, unsigned int index, unsigned int reserved) { return 1; }
unsigned int VCI_CloseDevice(unsigned int type, unsigned int index) { return 1; }
unsigned int VCI_InitCAN(unsigned int type, unsigned int index, unsigned int can, void *config) { return 1; }
unsigned int VCI_StartCAN(unsigned int type, unsigned int index, unsigned int can) { return 1; }

unsigned int VCI_ResetCAN(unsigned int type, unsigned int index, unsigned int can)
{
    pthread_mutex_lock(&lock);
    head = count = 0;
    pthread_mutex_unlock(&lock);
    return 1;
}

unsigned int VCI_GetReceiveNum(unsigned int type, unsigned int index, unsigned int can)
{
    pthread_mutex_lock(&lock);
    unsigned int n = count;
    pthread_mutex_unlock(&lock);
    return n;
}

unsigned int VCI_ReadErrInfo(unsigned int type, unsigned int index, unsigned int can, VCI_ERR_INFO *info)
{
    memset(info, 0, sizeof(*info));
    return 1;
}

/* Queues the frames; a full queue takes no more and the count sent says so. */
unsigned int VCI_Transmit(unsigned int type, unsigned int index, unsigned int can, VCI_CAN_OBJ *send, unsigned int len)
{
    unsigned int n;
    pthread_mutex_lock(&lock);
    for (n = 0; n < len && count < QUEUE_SIZE; n++, count++)
    {
        queue[(head + count) % QUEUE_SIZE] = send[n];
    }
    pthread_mutex_unlock(&lock);
    return n;
}

unsigned int VCI_Receive(unsigned int type, unsigned int index, unsigned int can, VCI_CAN_OBJ *receive, unsigned int len, int waitTime)
{
    unsigned int n;
    pthread_mutex_lock(&lock);
    for (n = 0; n < len && count > 0; n++, count--)
    {
        receive[n] = queue[head];
        head = (head + 1) % QUEUE_SIZE;
    }
    pthread_mutex_unlock(&lock);
    return n;
}
