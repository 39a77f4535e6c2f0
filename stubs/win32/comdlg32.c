/* Stand-in for Windows' comdlg32.dll (GetOpenFileName, GetSaveFileName), built as
 * libComdlg32.so beside HMScanner.exe, where Mono finds it for "Comdlg32.dll".
 * A dialog prints its title and reads the answer, one line, from the file that
 * HMSCANNER_DIALOG names (the terminal by default): a path, or several as
 * "folder|name|name"; an empty line cancels. The answer is written into the caller's
 * lpstrFile buffer as Windows does: one full path, or the folder and each name
 * separated by NULs and ended by two, with backslashes for separators. */
#include <string.h>
#include "answer.h"

typedef struct {
    int structSize; void *dlgOwner; void *instance; const char *filter; char *customFilter;
    int maxCustFilter; int filterIndex; char *file; int maxFile; char *fileTitle; int maxFileTitle;
    const char *initialDir; const char *title; int flags; short fileOffset; short fileExtension;
    const char *defExt; void *custData; void *hook; const char *templateName; void *reservedPtr;
    int reservedInt; int flagsEx;
} OPENFILENAME;

static int ask(const char *kind, OPENFILENAME *ofn)
{
    char line[4096];
    printf("[%s] %s\n", kind, ofn->title ? ofn->title : "");
    fflush(stdout);
    if (!read_answer(line, sizeof line) || line[0] == '\0')
        return 0;
    size_t len = strlen(line);
    if (ofn->file == NULL || (int)len + 2 > ofn->maxFile)
        return 0;
    memset(ofn->file, 0, len + 2);
    memcpy(ofn->file, line, len);
    for (size_t i = 0; i < len; i++) {
        if (ofn->file[i] == '|')
            ofn->file[i] = '\0';
        else if (ofn->file[i] == '/')
            ofn->file[i] = '\\';
    }
    return 1;
}

int GetOpenFileName(OPENFILENAME *ofn) { return ask("open", ofn); }
int GetSaveFileName(OPENFILENAME *ofn) { return ask("save", ofn); }
