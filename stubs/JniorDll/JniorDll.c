/*
 * A small working stand-in for the native JniorDll.dll, the Windows library that jnior_dll_calls
 * imports and that can't be had here. `dotnet build` compiles it with gcc into each output folder
 * as libJniorDll.dll.so, the name under which .NET on Linux loads DllImport("JniorDll.dll").
 * It holds only the functions that the project's code and tests call, with the signatures and
 * Pack=1 layouts that jnior_dll_calls declares.
 *
 * A session speaks plain text lines over TCP to the device (stubs/Device is its stand-in): one
 * request line, one answer line ("OK ..." or a refusal), one request at a time per session. A
 * reader thread per session takes every line that the device sends, so that a session also
 * receives the lines that the device sends on its own (those start with '!').
 * Login sends the username and password as they are; LOGIN_PROPS.encode is not used.
 * A communications callback gets each line with its newline, direction 1 when the session sent
 * it and -1 when it received it. Callbacks must not make requests of the session that calls them.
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

typedef struct {
   int handle;
   int status;
   const char *message;
} STATUS_CALLBACK_ARGS;

typedef struct {
   int handle;
   unsigned char returnStatus;
   short count;
   void *bytePtr;
} CUSTOM_COMMAND_CALLBACK_ARGS;

typedef struct {
   int handle;
   signed char direction;
   short count;
   void *bytePtr;
} COMMUNICATION_CALLBACK_ARGS;

typedef struct {
   int handle;
   short count;
   void **keyPtrs;
} REGISTRY_CALLBACK_ARGS;

typedef struct {
   int handle;
   short count;
   const char *path;
   char **keyNamePtrs;
} REGISTRY_LISTING_CALLBACK_ARGS;
#pragma pack(pop)

typedef void (*Callback)(void *args);

/* Status codes, as jnior_dll_calls declares them. */
#define STATUS_DISCONNECTED 3
#define STATUS_CONNECTED 6
#define STATUS_CONNECTION_FAILED 7
#define STATUS_LOGGED_IN_GUEST 103
#define STATUS_LOGGED_IN_USER 104
#define STATUS_LOGGED_IN_ADMIN 105
#define STATUS_LOGIN_FAILED 106
#define LOGIN_ADMIN 128
#define LOGIN_USER 64

#define REPLY_TIMEOUT_SECONDS 5
#define MAX_SESSIONS 4096
#define MAX_CALLBACKS 16
#define VALUE_CAPACITY 256 /* the StringBuilder(255) buffers that receive names and values */

typedef struct {
   Callback functions[MAX_CALLBACKS];
   int count;
} Callbacks;

/* A key handle: the session's local record of one registry key. */
typedef struct Key {
   char *name;
   int id;
   char *value;
   Callbacks callbacks; /* called with each change of the key that the device reports */
   struct Key *next;
} Key;

typedef struct {
   int handle;
   int fd;
   int connected;
   int loggedIn;
   pthread_mutex_t request; /* one request at a time */
   pthread_mutex_t lock;    /* guards the fields above and the answer */
   pthread_cond_t answered;
   char *answer;
   Key *keys;
   int keyCount;
   Callbacks registryCallbacks;
   Callbacks listingCallbacks;
   Callbacks statusCallbacks;
   Callbacks communicationCallbacks;
   Callbacks customCommandCallbacks;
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

static Key *findKey(Session *s, const char *name)
{
   Key *key = s->keys;
   while (key != NULL && strcmp(key->name, name) != 0)
      key = key->next;
   return key;
}

static void setValue(Session *s, Key *key, const char *value)
{
   pthread_mutex_lock(&s->lock);
   free(key->value);
   key->value = strdup(value != NULL ? value : "");
   pthread_mutex_unlock(&s->lock);
}

static int addCallback(Session *s, Callbacks *list, Callback callback)
{
   pthread_mutex_lock(&s->lock);
   int added = list->count < MAX_CALLBACKS;
   if (added)
      list->functions[list->count++] = callback;
   pthread_mutex_unlock(&s->lock);
   return added;
}

/* Calls every callback of a list, outside the session's lock. */
static void fire(Session *s, Callbacks *list, void *args)
{
   pthread_mutex_lock(&s->lock);
   Callbacks copy = *list;
   pthread_mutex_unlock(&s->lock);
   for (int i = 0; i < copy.count; i++)
      copy.functions[i](args);
}

/* The text for a status code; the status callbacks carry the same text. */
const char *GetStatusDescription(int code)
{
   switch (code) {
   case STATUS_DISCONNECTED: return "Disconnected";
   case STATUS_CONNECTED: return "Connected";
   case STATUS_CONNECTION_FAILED: return "Connection failed";
   case STATUS_LOGGED_IN_GUEST: return "Logged in as guest";
   case STATUS_LOGGED_IN_USER: return "Logged in as user";
   case STATUS_LOGGED_IN_ADMIN: return "Logged in as administrator";
   case STATUS_LOGIN_FAILED: return "Login failed";
   default: return "Unknown status";
   }
}

static void status(Session *s, int code)
{
   STATUS_CALLBACK_ARGS args = { s->handle, code, GetStatusDescription(code) };
   fire(s, &s->statusCallbacks, &args);
}

static void communicate(Session *s, signed char direction, char *bytes, int count)
{
   COMMUNICATION_CALLBACK_ARGS args = { s->handle, direction, count, bytes };
   fire(s, &s->communicationCallbacks, &args);
}

/* A line that the device sent on its own: "KEY name value", a change of a subscribed key. It is
 * handled on the reader thread, so a callback that it fires must not wait on this session. */
static void report(Session *s, char *line)
{
   if (strncmp(line, "KEY ", 4) != 0)
      return;
   char *name = line + 4, *value = strchr(name, ' ');
   if (value != NULL)
      *value++ = '\0';
   pthread_mutex_lock(&s->lock);
   Key *key = findKey(s, name);
   pthread_mutex_unlock(&s->lock);
   if (key == NULL)
      return;
   setValue(s, key, value);
   REGISTRY_CALLBACK_ARGS args = { s->handle, 1, (void **)&key };
   fire(s, &key->callbacks, &args);
}

static void *readLoop(void *arg)
{
   Session *s = arg;
   FILE *in = fdopen(dup(s->fd), "r");
   char *line = NULL;
   size_t capacity = 0;
   ssize_t length;
   while ((length = getline(&line, &capacity, in)) > 0) {
      communicate(s, -1, line, length);
      if (line[length - 1] == '\n')
         line[--length] = '\0';
      if (line[0] == '!') {
         report(s, line + 1);
         continue;
      }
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
   status(s, STATUS_DISCONNECTED);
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
   if (s->connected)
      communicate(s, 1, line, length + 1);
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
   if (fd < 0) {
      status(s, STATUS_CONNECTION_FAILED);
      return 0;
   }
   pthread_mutex_lock(&s->lock);
   s->fd = fd;
   s->connected = 1;
   s->loggedIn = 0;
   pthread_mutex_unlock(&s->lock);
   pthread_t reader;
   pthread_create(&reader, NULL, readLoop, s);
   pthread_detach(reader);
   status(s, STATUS_CONNECTED);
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
   int level = (int)number(request(s, "LOGIN %s %s", props->username ? props->username : "",
      props->password ? props->password : ""), -1);
   s->loggedIn = level >= 0;
   if (level >= LOGIN_ADMIN)
      status(s, STATUS_LOGGED_IN_ADMIN);
   else if (level >= LOGIN_USER)
      status(s, STATUS_LOGGED_IN_USER);
   else
      status(s, s->loggedIn ? STATUS_LOGGED_IN_GUEST : STATUS_LOGIN_FAILED);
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

int AddStatusCallback(int handle, Callback callback)
{
   Session *s = session(handle);
   return s != NULL && addCallback(s, &s->statusCallbacks, callback);
}

int RemoveStatusCallback(int handle, Callback callback)
{
   Session *s = session(handle);
   if (s == NULL)
      return 0;
   pthread_mutex_lock(&s->lock);
   Callbacks *list = &s->statusCallbacks;
   int kept = 0;
   for (int i = 0; i < list->count; i++)
      if (list->functions[i] != callback)
         list->functions[kept++] = list->functions[i];
   int removed = kept < list->count;
   list->count = kept;
   pthread_mutex_unlock(&s->lock);
   return removed;
}

int AddCommunicationsCallback(int handle, Callback callback)
{
   Session *s = session(handle);
   return s != NULL && addCallback(s, &s->communicationCallbacks, callback);
}

Key *GetRegistryKeyHandle(int handle, const char *name)
{
   Session *s = session(handle);
   if (s == NULL || name == NULL)
      return NULL;
   pthread_mutex_lock(&s->lock);
   Key *key = findKey(s, name);
   if (key == NULL) {
      key = calloc(1, sizeof(Key));
      key->name = strdup(name);
      key->id = ++s->keyCount;
      key->next = s->keys;
      s->keys = key;
   }
   pthread_mutex_unlock(&s->lock);
   return key;
}

int GetRegistryKeyId(int handle, Key *key)
{
   return session(handle) != NULL && key != NULL ? key->id : 0;
}

int GetRegistryKey(int handle, Key *key, char *name)
{
   if (session(handle) == NULL || key == NULL)
      return 0;
   snprintf(name, VALUE_CAPACITY, "%s", key->name);
   return 1;
}

int GetRegistryKeyValue(int handle, Key *key, char *value)
{
   Session *s = session(handle);
   if (s == NULL || key == NULL)
      return 0;
   pthread_mutex_lock(&s->lock);
   snprintf(value, VALUE_CAPACITY, "%s", key->value != NULL ? key->value : "");
   pthread_mutex_unlock(&s->lock);
   return 1;
}

/* Sets the local value only; a write sends it to the device. */
int SetRegistryKeyValue(int handle, Key *key, const char *value)
{
   Session *s = session(handle);
   if (s == NULL || key == NULL)
      return 0;
   setValue(s, key, value);
   return 1;
}

/* Fetches each key's value from the device (defaultValue where it has none), then calls every
 * registry callback with the keys read. SUB also asks the device to report later changes. */
static int readKeys(int handle, Key **keys, short size, const char *defaultValue, const char *command)
{
   Session *s = session(handle);
   if (s == NULL)
      return 0;
   for (int i = 0; i < size; i++) {
      char *answer = request(s, "%s %s", command, keys[i]->name);
      if (answer == NULL)
         return 0;
      const char *value = ok(answer);
      setValue(s, keys[i], value != NULL ? value : defaultValue);
      free(answer);
   }
   REGISTRY_CALLBACK_ARGS args = { handle, size, (void **)keys };
   fire(s, &s->registryCallbacks, &args);
   return 1;
}

/* The ...Async calls do their work before they return, and report through the same callbacks. */
int ReadRegistryKeys(int handle, Key **keys, short size, const char *defaultValue)
{
   return readKeys(handle, keys, size, defaultValue, "READ");
}

int ReadRegistryKeysAsync(int handle, Key **keys, short size, const char *defaultValue)
{
   return ReadRegistryKeys(handle, keys, size, defaultValue);
}

int SubscribeRegistryKeys(int handle, Key **keys, short size, const char *defaultValue)
{
   return readKeys(handle, keys, size, defaultValue, "SUB");
}

int SubscribeRegistryKeysAsync(int handle, Key **keys, short size, const char *defaultValue)
{
   return SubscribeRegistryKeys(handle, keys, size, defaultValue);
}

/* Sends the local values to the device; TRUE when at least one key was written. */
int WriteRegistryKeys(int handle, Key **keys, short size)
{
   Session *s = session(handle);
   int written = 0;
   for (int i = 0; s != NULL && i < size; i++) {
      pthread_mutex_lock(&s->lock);
      char *value = strdup(keys[i]->value != NULL ? keys[i]->value : "");
      pthread_mutex_unlock(&s->lock);
      written |= succeeded(request(s, "WRITE %s %s", keys[i]->name, value));
      free(value);
   }
   return written;
}

int WriteRegistryKeysAsync(int handle, Key **keys, short size)
{
   return WriteRegistryKeys(handle, keys, size);
}

/* Asks the device for the names of the keys directly under path, then calls every listing
 * callback with them. */
int ListRegistryAsync(int handle, const char *path)
{
   Session *s = session(handle);
   char *answer = request(s, "LIST %s", path);
   char *names = (char *)ok(answer), *save;
   if (names == NULL) {
      free(answer);
      return 0;
   }
   char **keyNames = malloc((strlen(names) / 2 + 1) * sizeof(char *));
   short count = 0;
   for (char *name = strtok_r(names, " ", &save); name != NULL; name = strtok_r(NULL, " ", &save))
      keyNames[count++] = name;
   REGISTRY_LISTING_CALLBACK_ARGS args = { handle, count, path, keyNames };
   fire(s, &s->listingCallbacks, &args);
   free(keyNames);
   free(answer);
   return 1;
}

int AddRegistryCallback(int handle, Callback callback)
{
   Session *s = session(handle);
   return s != NULL && addCallback(s, &s->registryCallbacks, callback);
}

int AddRegistryListingCallback(int handle, Callback callback)
{
   Session *s = session(handle);
   return s != NULL && addCallback(s, &s->listingCallbacks, callback);
}

/* The callback is called with each change of these keys that the device reports. */
int AddRegistryKeyCallback(int handle, Key **keys, int size, Callback callback)
{
   Session *s = session(handle);
   int added = s != NULL;
   for (int i = 0; added && i < size; i++)
      added = addCallback(s, &keys[i]->callbacks, callback);
   return added;
}

int AddCustomCommandCallback(int handle, Callback callback)
{
   Session *s = session(handle);
   return s != NULL && addCallback(s, &s->customCommandCallbacks, callback);
}

/* Sends the command to the device's custom application handler, its payload in hex, and hands
 * the handler's answer (return status and bytes) to every custom command callback. Returns 0 on
 * success, non-zero on failure. */
int CustomCommand(int handle, const char *commandName, unsigned char commandType, short payloadSize, unsigned char *payload)
{
   Session *s = session(handle);
   char *hex = calloc(2 * payloadSize + 1, 1);
   for (int i = 0; i < payloadSize; i++)
      sprintf(hex + 2 * i, "%02x", payload[i]);
   char *answer = request(s, "CUSTOM %s %u %s", commandName, commandType, hex);
   const char *reply = ok(answer);
   free(hex);
   if (reply == NULL) {
      free(answer);
      return 1;
   }
   char *bytes;
   unsigned returnStatus = strtoul(reply, &bytes, 10);
   bytes += strspn(bytes, " ");
   short count = strlen(bytes) / 2;
   for (int i = 0; i < count; i++)
      sscanf(bytes + 2 * i, "%2hhx", (unsigned char *)bytes + i);
   CUSTOM_COMMAND_CALLBACK_ARGS args = { handle, returnStatus, count, bytes };
   fire(s, &s->customCommandCallbacks, &args);
   free(answer);
   return 0;
}
