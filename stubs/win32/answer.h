/* The dialogs' answers: one line each from the file HMSCANNER_DIALOG names, kept open
 * across calls (opened anew when the setting names another file), or from the terminal. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static int read_answer(char *line, size_t size)
{
    static FILE *answers;
    static char opened[4096];
    const char *name = getenv("HMSCANNER_DIALOG");
    if (name == NULL || *name == '\0')
        name = "/dev/tty";
    if (answers == NULL || strcmp(name, opened) != 0) {
        if (answers != NULL)
            fclose(answers);
        snprintf(opened, sizeof opened, "%s", name);
        answers = fopen(name, "r");
        if (answers == NULL)
            return 0;
    }
    if (fgets(line, (int)size, answers) == NULL)
        return 0;
    line[strcspn(line, "\r\n")] = '\0';
    return 1;
}
