/*
 * Stand-in for MAPI32.DLL, the mail client behind Simple MAPI, which this machine lacks.
 * Built by the ObjectModel project into libMAPI32.DLL.so beside the executable, where Mono
 * finds it for [DllImport("MAPI32.DLL")]. MAPISendMail does a mail client's work: it writes
 * each mail into a new folder below the outbox that MAPI_OUTBOX names: message.txt with
 * originator, recipients, subject, attachments and body, and a copy of every attached file.
 */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define SUCCESS_SUCCESS 0
#define MAPI_E_FAILURE 2
#define MAPI_E_ATTACHMENT_NOT_FOUND 11

/* The layouts of Mapi.cs's MapiRecipDesc, MapiFileDesc and MapiMessage. */
typedef struct {
    unsigned int ulReserved;
    unsigned int ulRecipClass;
    char *lpszName;
    char *lpszAddress;
    unsigned int ulEIDSize;
    void *lpEntryID;
} MapiRecipDesc;

typedef struct {
    unsigned int ulReserved;
    unsigned int flFlags;
    int nPosition;
    char *lpszPathName;
    char *lpszFileName;
    void *lpFileType;
} MapiFileDesc;

typedef struct {
    unsigned int ulReserved;
    char *lpszSubject;
    char *lpszNoteText;
    char *lpszMessageType;
    char *lpszDateReceived;
    char *lpszConversationID;
    unsigned int flFlags;
    MapiRecipDesc *lpOriginator;
    unsigned int nRecipCount;
    MapiRecipDesc *lpRecips;
    unsigned int nFileCount;
    MapiFileDesc *lpFiles;
} MapiMessage;

static const char *text(const char *s) { return s ? s : ""; }

static void write_recipient(FILE *out, const MapiRecipDesc *r)
{
    static const char *classes[] = { "From", "To", "Cc", "Bcc" };
    fprintf(out, "%s: %s <%s>\n", r->ulRecipClass < 4 ? classes[r->ulRecipClass] : "To",
            text(r->lpszName), text(r->lpszAddress));
}

static int copy_file(const char *from, const char *to)
{
    char buffer[65536];
    size_t n;
    FILE *in = fopen(from, "rb"), *out;
    if (!in)
        return -1;
    out = fopen(to, "wb");
    if (!out) {
        fclose(in);
        return -1;
    }
    while ((n = fread(buffer, 1, sizeof buffer, in)) > 0)
        fwrite(buffer, 1, n, out);
    fclose(in);
    return fclose(out);
}

unsigned int MAPISendMail(void *session, void *hwnd, MapiMessage *msg, unsigned int flags, unsigned int reserved)
{
    static unsigned int count;
    const char *outbox = getenv("MAPI_OUTBOX");
    char folder[4096], path[4096];
    unsigned int i;
    FILE *out;
    (void)session; (void)hwnd; (void)flags; (void)reserved;

    if (!msg || !outbox || !*outbox)
        return MAPI_E_FAILURE;
    for (i = 0; msg->lpFiles && i < msg->nFileCount; i++)
        if (access(text(msg->lpFiles[i].lpszPathName), R_OK) != 0)
            return MAPI_E_ATTACHMENT_NOT_FOUND;

    mkdir(outbox, 0777);
    snprintf(folder, sizeof folder, "%s/mail-%ld-%d-%u", outbox, (long)time(NULL), (int)getpid(), ++count);
    if (mkdir(folder, 0777) != 0 && errno != EEXIST)
        return MAPI_E_FAILURE;
    snprintf(path, sizeof path, "%s/message.txt", folder);
    if (!(out = fopen(path, "w")))
        return MAPI_E_FAILURE;
    if (msg->lpOriginator)
        write_recipient(out, msg->lpOriginator);
    for (i = 0; msg->lpRecips && i < msg->nRecipCount; i++)
        write_recipient(out, &msg->lpRecips[i]);
    fprintf(out, "Subject: %s\n", text(msg->lpszSubject));
    for (i = 0; msg->lpFiles && i < msg->nFileCount; i++) {
        const MapiFileDesc *file = &msg->lpFiles[i];
        const char *name = file->lpszFileName ? file->lpszFileName : strrchr(text(file->lpszPathName), '/');
        name = name ? (*name == '/' ? name + 1 : name) : text(file->lpszPathName);
        fprintf(out, "Attachment: %s\n", name);
        snprintf(path, sizeof path, "%s/%s", folder, name);
        if (copy_file(file->lpszPathName, path) != 0) {
            fclose(out);
            return MAPI_E_ATTACHMENT_NOT_FOUND;
        }
    }
    fprintf(out, "\n%s\n", text(msg->lpszNoteText));
    return fclose(out) == 0 ? SUCCESS_SUCCESS : MAPI_E_FAILURE;
}
