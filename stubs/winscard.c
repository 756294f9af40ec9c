/*
 * Stand-in for WinSCard.dll off Windows: exports the eight functions frmMain calls, with exactly
 * the signatures it declares (32-bit handles and DWORDs, 257-byte BytArray buffers, ushort lengths
 * in SCardTransmit, its own SCARD_READERSTATE with a 36-byte ATR), and hands each one on to
 * pcsc-lite, whose handles and DWORDs are longs. pcsc-lite is opened with dlopen so that its
 * functions of the same names are not shadowed by these.
 */
#include <dlfcn.h>
#include <stdint.h>
#include <string.h>
#include <PCSC/pcsclite.h>

static void *pcsc(const char *name)
{
	static void *lib;
	if (!lib)
		lib = dlopen("libpcsclite.so.1", RTLD_NOW | RTLD_LOCAL);
	return dlsym(lib, name);
}

#define PCSC(name, args) LONG (*p##name) args = pcsc(#name)
#define HANDLE(h) ((LONG)(uint32_t)(h))

/* frmMain's SCARD_READERSTATE */
typedef struct {
	const char *szReader;
	void *pvUserData;
	uint32_t dwCurrentState;
	uint32_t dwEventState;
	uint32_t cbAtr;
	unsigned char rgbAtr[36];
} WIN_READERSTATE;

int32_t SCardEstablishContext(uint32_t dwScope, int32_t reserved1, int32_t reserved2, int32_t *phContext)
{
	PCSC(SCardEstablishContext, (DWORD, const void *, const void *, SCARDCONTEXT *));
	SCARDCONTEXT context = 0;
	LONG rv = pSCardEstablishContext(dwScope, NULL, NULL, &context);
	*phContext = (int32_t)context;
	return (int32_t)rv;
}

int32_t SCardReleaseContext(int32_t hContext)
{
	PCSC(SCardReleaseContext, (SCARDCONTEXT));
	return (int32_t)pSCardReleaseContext(HANDLE(hContext));
}

uint32_t SCardListReaders(int32_t hContext, const char *mszGroups, char **readerList, uint32_t *pcchReaders)
{
	PCSC(SCardListReaders, (SCARDCONTEXT, const char *, char *, DWORD *));
	DWORD length = *pcchReaders == 0xFFFFFFFF ? SCARD_AUTOALLOCATE : *pcchReaders;
	LONG rv = pSCardListReaders(HANDLE(hContext), mszGroups, (char *)readerList, &length);
	*pcchReaders = (uint32_t)length;
	return (uint32_t)rv;
}

int32_t SCardConnect(int32_t hContext, const char *szReader, uint32_t dwShareMode, uint32_t dwPreferredProtocols, int32_t *phCard, int32_t *pdwActiveProtocol)
{
	PCSC(SCardConnect, (SCARDCONTEXT, const char *, DWORD, DWORD, SCARDHANDLE *, DWORD *));
	SCARDHANDLE card = 0;
	DWORD protocol = 0;
	LONG rv = pSCardConnect(HANDLE(hContext), szReader, dwShareMode, dwPreferredProtocols, &card, &protocol);
	if (rv == SCARD_S_SUCCESS) {
		*phCard = (int32_t)card;
		*pdwActiveProtocol = (int32_t)protocol;
	}
	return (int32_t)rv;
}

int32_t SCardDisconnect(int32_t hCard, int32_t dwDisposition)
{
	PCSC(SCardDisconnect, (SCARDHANDLE, DWORD));
	return (int32_t)pSCardDisconnect(HANDLE(hCard), (DWORD)dwDisposition);
}

uint32_t SCardGetStatusChange(int32_t hContext, int32_t dwTimeout, WIN_READERSTATE *states, uint32_t cReaders)
{
	PCSC(SCardGetStatusChange, (SCARDCONTEXT, DWORD, SCARD_READERSTATE *, DWORD));
	SCARD_READERSTATE lite[cReaders ? cReaders : 1];
	uint32_t i;
	memset(lite, 0, sizeof lite);
	for (i = 0; i < cReaders; i++) {
		lite[i].szReader = states[i].szReader;
		lite[i].pvUserData = states[i].pvUserData;
		lite[i].dwCurrentState = states[i].dwCurrentState;
	}
	LONG rv = pSCardGetStatusChange(HANDLE(hContext), (DWORD)(uint32_t)dwTimeout, lite, cReaders);
	for (i = 0; i < cReaders; i++) {
		states[i].dwEventState = (uint32_t)lite[i].dwEventState;
		states[i].cbAtr = (uint32_t)lite[i].cbAtr;
		memcpy(states[i].rgbAtr, lite[i].rgbAtr, lite[i].cbAtr);
	}
	return (uint32_t)rv;
}

/* The ANSI SCardStatus. The reader name goes in and is never written; the ATR comes back in the
 * 257-byte buffer, and the state as Windows numbers it (the index of pcsc-lite's highest bit). */
static LONG status(int32_t hCard, DWORD *readerLength, DWORD *state, DWORD *protocol, unsigned char *atr, DWORD *atrLength)
{
	PCSC(SCardStatus, (SCARDHANDLE, char *, DWORD *, DWORD *, DWORD *, unsigned char *, DWORD *));
	*atrLength = MAX_ATR_SIZE;
	return pSCardStatus(HANDLE(hCard), NULL, readerLength, state, protocol, atr, atrLength);
}

int32_t SCardStatusA(int32_t hCard, const char *szReaderName, int32_t *pcchReaderLen, int32_t *pdwState, int32_t *pdwProtocol, unsigned char *pbAtr, int32_t *pcbAtrLen)
{
	unsigned char atr[MAX_ATR_SIZE];
	DWORD readerLength = 0, state = 0, protocol = 0, atrLength;
	LONG rv = status(hCard, &readerLength, &state, &protocol, atr, &atrLength);
	if (rv != SCARD_S_SUCCESS)
		return (int32_t)rv;
	if (atrLength > (DWORD)*pcbAtrLen)
		return (int32_t)SCARD_E_INSUFFICIENT_BUFFER;
	memcpy(pbAtr, atr, atrLength);
	*pcbAtrLen = (int32_t)atrLength;
	*pcchReaderLen = (int32_t)readerLength;
	for (*pdwState = 6; *pdwState > 0 && !(state & (1UL << *pdwState)); (*pdwState)--)
		;
	*pdwProtocol = (int32_t)protocol;
	return 0;
}

/* frmMain passes 0 for both PCIs: the send PCI is taken from the card's active protocol. */
uint32_t SCardTransmit(int32_t hCard, uint16_t pioSendRequest, const unsigned char *pbSendBuffer, uint16_t cbSendLength, uint16_t pioRecvRequest, unsigned char *pbRecvBuffer, uint16_t *pcbRecvLength)
{
	PCSC(SCardTransmit, (SCARDHANDLE, const SCARD_IO_REQUEST *, const unsigned char *, DWORD, SCARD_IO_REQUEST *, unsigned char *, DWORD *));
	unsigned char atr[MAX_ATR_SIZE];
	DWORD readerLength = 0, state = 0, atrLength, received = *pcbRecvLength;
	SCARD_IO_REQUEST pci = { 0, sizeof(SCARD_IO_REQUEST) };
	LONG rv = status(hCard, &readerLength, &state, &pci.dwProtocol, atr, &atrLength);
	if (rv != SCARD_S_SUCCESS)
		return (uint32_t)rv;
	rv = pSCardTransmit(HANDLE(hCard), &pci, pbSendBuffer, cbSendLength, NULL, pbRecvBuffer, &received);
	*pcbRecvLength = (uint16_t)received;
	return (uint32_t)rv;
}
