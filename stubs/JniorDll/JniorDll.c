/*
 * A small working stand-in for the native JniorDll.dll, the Windows library that jnior_dll_calls
 * imports and that can't be had here. `dotnet build` compiles it with gcc into each output folder
 * as libJniorDll.dll.so, the name under which .NET on Linux loads DllImport("JniorDll.dll").
 * It holds only the functions that the project's code calls, with the signatures and Pack=1
 * layouts that jnior_dll_calls declares.
 *
 * A session speaks plain text lines over TCP to the device (stubs/Device is its stand-in): one
 * request line, one answer line ("OK ..." or a refusal), one request at a time per session. A
 * reader thread per session takes every line that the device sends, so that a session also
 * receives the lines that the device sends on its own (those start with '!').
 * Login sends the username and password as they are; LOGIN_PROPS.encode is not used.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <netdb.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <unistd.h>

#pragma pack(push, 1)
typedef struct {
   char *host;
   int port;
   int retryCount;
   int retryInterval;
   int retriesRemaining;
   int webPort;
   int secondsRemaining;
   int status;
   char *message;
} CONNECTION_PROPS;

typedef struct {
   char *username;
   char *password;
   int encode; /* a C# bool marshals as a 4-byte BOOL */
} LOGIN_PROPS;
#pragma pack(pop)

typedef void (*Callback)(void *args);

#define REPLY_TIMEOUT_SECONDS 5
#define MAX_SESSIONS 4096

typedef struct {
   int handle;
   int fd;
   int connected;
   int loggedIn;
   pthread_mutex_t request; /* one request at a time */
   pthread_mutex_t lock;    /* guards the fields above and the answer */
   pthread_cond_t answered;
   char *answer;
} Session;

static Session *sessions[MAX_SESSIONS];
static int sessionCount = 0;
static pthread_mutex_t sessionsLock = PTHREAD_MUTEX_INITIALIZER;

static Session *session(int handle)
{
   pthread_mutex_lock(&sessionsLock);
   Session *s = handle > 0 && handle <= sessionCount ? sessions[handle - 1] : NULL;
   pthread_mutex_unlock(&sessionsLock);
   return s;
}

int CreateJniorSession(void)
{
   Session *s = calloc(1, sizeof(Session));
   s->fd = -1;
   pthread_mutex_init(&s->request, NULL);
   pthread_mutex_init(&s->lock, NULL);
   pthread_cond_init(&s->answered, NULL);
   pthread_mutex_lock(&sessionsLock);
   if (sessionCount < MAX_SESSIONS) {
      sessions[sessionCount++] = s;
      s->handle = sessionCount;
   }
   int handle = s->handle;
   pthread_mutex_unlock(&sessionsLock);
   if (handle == 0)
      free(s);
   return handle;
}

static void *readLoop(void *arg)
{
   Session *s = arg;
   FILE *in = fdopen(dup(s->fd), "r");
   char *line = NULL;
   size_t capacity = 0;
   ssize_t length;
   while ((length = getline(&line, &capacity, in)) > 0) {
      if (line[length - 1] == '\n')
         line[--length] = '\0';
      pthread_mutex_lock(&s->lock);
      free(s->answer);
      s->answer = strdup(line);
      pthread_cond_broadcast(&s->answered);
      pthread_mutex_unlock(&s->lock);
   }
   pthread_mutex_lock(&s->lock);
   s->connected = 0;
   s->loggedIn = 0;
   pthread_cond_broadcast(&s->answered);
   pthread_mutex_unlock(&s->lock);
   free(line);
   fclose(in);
   return NULL;
}

/* Sends one line to the device and waits for its answer: returns the malloc'd answer, or NULL
 * when the session is not connected or the device did not answer in time. */
static char *request(Session *s, const char *format, ...)
{
   if (s == NULL)
      return NULL;
   char *line;
   va_list args;
   va_start(args, format);
   int length = vasprintf(&line, format, args);
   va_end(args);
   if (length < 0)
      return NULL;
   line[length] = '\n';

   pthread_mutex_lock(&s->request);
   pthread_mutex_lock(&s->lock);
   char *answer = NULL;
   free(s->answer);
   s->answer = NULL;
   if (s->connected && send(s->fd, line, length + 1, MSG_NOSIGNAL) == length + 1) {
      struct timespec deadline;
      clock_gettime(CLOCK_REALTIME, &deadline);
      deadline.tv_sec += REPLY_TIMEOUT_SECONDS;
      while (s->answer == NULL && s->connected)
         if (pthread_cond_timedwait(&s->answered, &s->lock, &deadline) == ETIMEDOUT)
            break;
      answer = s->answer;
      s->answer = NULL;
   }
   pthread_mutex_unlock(&s->lock);
   pthread_mutex_unlock(&s->request);
   free(line);
   return answer;
}

/* The text after "OK" of an answer, or NULL when the device refused or did not answer. */
static const char *ok(const char *answer)
{
   if (answer == NULL || strncmp(answer, "OK", 2) != 0)
      return NULL;
   return answer[2] == ' ' ? answer + 3 : answer + 2;
}

/* 1 when the device accepted the request, else 0; frees the answer. */
static int succeeded(char *answer)
{
   int result = ok(answer) != NULL;
   free(answer);
   return result;
}

/* The number that the device answered with, or fallback; frees the answer. */
static long long number(char *answer, long long fallback)
{
   const char *text = ok(answer);
   long long result = text != NULL ? strtoll(text, NULL, 10) : fallback;
   free(answer);
   return result;
}

int GetDllVersion(char *dllVersion)
{
   strcpy(dllVersion, "1.0 (stand-in)");
   return 1;
}

static int dial(const char *host, int port)
{
   char service[16];
   struct addrinfo hints = { 0 }, *addresses, *address;
   hints.ai_socktype = SOCK_STREAM;
   snprintf(service, sizeof service, "%d", port);
   if (getaddrinfo(host, service, &hints, &addresses) != 0)
      return -1;
   int fd = -1;
   for (address = addresses; address != NULL && fd < 0; address = address->ai_next) {
      fd = socket(address->ai_family, address->ai_socktype, address->ai_protocol);
      if (fd >= 0 && connect(fd, address->ai_addr, address->ai_addrlen) != 0) {
         close(fd);
         fd = -1;
      }
   }
   freeaddrinfo(addresses);
   return fd;
}

int Connect(int handle, CONNECTION_PROPS *props)
{
   Session *s = session(handle);
   if (s == NULL || props == NULL || props->host == NULL)
      return 0;
   int fd = dial(props->host, props->port);
   for (int retry = 0; fd < 0 && retry < props->retryCount; retry++) {
      usleep(props->retryInterval * 1000);
      fd = dial(props->host, props->port);
   }
   if (fd < 0)
      return 0;
   pthread_mutex_lock(&s->lock);
   s->fd = fd;
   s->connected = 1;
   s->loggedIn = 0;
   pthread_mutex_unlock(&s->lock);
   pthread_t reader;
   pthread_create(&reader, NULL, readLoop, s);
   pthread_detach(reader);
   return 1;
}

int IsConnected(int handle)
{
   Session *s = session(handle);
   return s != NULL && s->connected;
}

int Login(int handle, LOGIN_PROPS *props)
{
   Session *s = session(handle);
   if (s == NULL || props == NULL)
      return 0;
   s->loggedIn = succeeded(request(s, "LOGIN %s %s", props->username ? props->username : "",
      props->password ? props->password : ""));
   return s->loggedIn;
}

int IsLoggedIn(int handle)
{
   Session *s = session(handle);
   return s != NULL && s->loggedIn;
}

long long RequestClock(int handle)
{
   return number(request(session(handle), "CLOCK"), 0);
}

int SetClock(int handle, long long milliseconds)
{
   if (milliseconds == -1) {
      struct timeval now;
      gettimeofday(&now, NULL);
      milliseconds = now.tv_sec * 1000LL + now.tv_usec / 1000;
   }
   return succeeded(request(session(handle), "SETCLOCK %lld", milliseconds));
}

int BlockSetRelays(int handle, int channelMask, int stateMask)
{
   return succeeded(request(session(handle), "SET %d %d", channelMask, stateMask));
}

/* SetOutput takes a 0-based channel. */
int SetOutput(int handle, int channel, int state)
{
   return BlockSetRelays(handle, 1 << channel, state ? 1 << channel : 0);
}

/* CloseOutput, OpenOutput and ToggleOutput take 1-based output numbers. */
int CloseOutput(int handle, int channel)
{
   return SetOutput(handle, channel - 1, 1);
}

int OpenOutput(int handle, int channel)
{
   return SetOutput(handle, channel - 1, 0);
}

int ToggleOutput(int handle, int channel)
{
   return succeeded(request(session(handle), "TOGGLE %d", 1 << (channel - 1)));
}

int GetOutputs(int handle)
{
   return (int)number(request(session(handle), "OUTPUTS"), -1);
}

/* No status callback can be added yet, so there is none to remove. */
int RemoveStatusCallback(int handle, Callback callback)
{
   return 0;
}
