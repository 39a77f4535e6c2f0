/* Stand-in for the user32.dll functions the program calls, built as libuser32.so beside
 * HMScanner.exe. MessageBox prints its text and reads a line from the file that
 * HMSCANNER_DIALOG names (the terminal by default): "1" or "ok" is IDOK (1), anything
 * else IDCANCEL (2). There is no window: GetForegroundWindow answers 0 and ShowWindow
 * prints what it would do. */
#include <string.h>
#include <strings.h>
#include "answer.h"

int MessageBox(void *owner, const char *text, const char *caption, unsigned int type)
{
    char line[256];
    printf("[message] %s: %s (1 or ok: OK, else Cancel)\n", caption ? caption : "", text ? text : "");
    fflush(stdout);
    if (read_answer(line, sizeof line) && (strcmp(line, "1") == 0 || strcasecmp(line, "ok") == 0))
        return 1;
    return 2;
}

void *GetForegroundWindow(void) { return 0; }

int ShowWindow(void *window, int cmdShow)
{
    printf("[window] %s\n", cmdShow == 6 ? "minimised" : "shown");
    fflush(stdout);
    return 1;
}
