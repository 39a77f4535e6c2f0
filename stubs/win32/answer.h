/* The dialogs' answers, one line each, from the file HMSCANNER_DIALOG names, or from the
 * terminal. Both stand-in libraries read it: a regular file gives up its first line to each
 * reader (the rest is written back), so they share one order of answers; a terminal or a
 * pipe is read as it comes. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

static int read_answer(char *line, size_t size)
{
    static FILE *stream;
    const char *name = getenv("HMSCANNER_DIALOG");
    struct stat st;
    if (name == NULL || *name == '\0')
        name = "/dev/tty";
    if (stat(name, &st) == 0 && S_ISREG(st.st_mode)) {
        FILE *f = fopen(name, "r");
        if (f == NULL)
            return 0;
        char *rest = malloc(st.st_size + 1);
        int got = fgets(line, (int)size, f) != NULL;
        size_t n = got ? fread(rest, 1, st.st_size, f) : 0;
        fclose(f);
        if (got && (f = fopen(name, "w")) != NULL) {
            fwrite(rest, 1, n, f);
            fclose(f);
        }
        free(rest);
        if (!got)
            return 0;
    } else {
        if (stream == NULL && (stream = fopen(name, "r")) == NULL)
            return 0;
        if (fgets(line, (int)size, stream) == NULL)
            return 0;
    }
    line[strcspn(line, "\r\n")] = '\0';
    return 1;
}
