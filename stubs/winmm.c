/*
 * Stand-in for Windows' winmm.dll: MCI's state and codes for the commands Mci sends, with no sound.
 */
#include <stdio.h>
#include <string.h>

enum { UnknownCommand = 261, InvalidDevice = 263, NoRoom = 264, FileNotFound = 275, DuplicateAlias = 289, InvalidFile = 296 };

static struct slot { char alias[64]; int open, playing, volume; } slots[8];

// The open slot of that alias, or with open 0 a free slot.
static struct slot *find(const char *alias, int open)
{
    for (int i = 0; i < 8; i++)
        if (slots[i].open == open && (!open || !strcmp(slots[i].alias, alias))) return &slots[i];
    return NULL;
}

int mciSendStringA(const char *cmd, char *buf, int size, void *callback)
{
    char verb[16], alias[64], path[512], head[12] = "";
    int n = 0, volume;
    struct slot *s;
    fprintf(stderr, "winmm: %s\n", cmd);
    if (sscanf(cmd, "open \"%511[^\"]\" type waveaudio alias %63s%n", path, alias, &n) == 2 && !cmd[n])
    {
        FILE *f = fopen(path, "rb");
        if (!f) return FileNotFound;
        fread(head, 1, 12, f);
        fclose(f);
        if (memcmp(head, "RIFF", 4) || memcmp(head + 8, "WAVE", 4)) return InvalidFile;
        if (find(alias, 1)) return DuplicateAlias;
        if (!(s = find(alias, 0))) return NoRoom;
        *s = (struct slot){ .open = 1, .volume = 1000 };
        snprintf(s->alias, sizeof s->alias, "%s", alias);
        return 0;
    }
    if (sscanf(cmd, "%15s %63s %n", verb, alias, &n) != 2) return UnknownCommand;
    if (!(s = find(alias, 1))) return InvalidDevice;
    const char *rest = cmd + n;
    if (!strcmp(verb, "close") && !*rest) s->open = 0;
    else if (!strcmp(verb, "play") && !*rest) s->playing = 1;
    else if (!strcmp(verb, "seek") && !strcmp(rest, "to start")) s->playing = 0;
    else if (!strcmp(verb, "setaudio") && sscanf(rest, "volume to %d%n", &volume, &n) == 1 && !rest[n]) s->volume = volume;
    else if (!strcmp(verb, "status") && !strcmp(rest, "mode")) snprintf(buf, size, "%s", s->playing ? "playing" : "stopped");
    else if (!strcmp(verb, "status") && !strcmp(rest, "volume")) snprintf(buf, size, "%d", s->volume);
    else return UnknownCommand;
    return 0;
}
