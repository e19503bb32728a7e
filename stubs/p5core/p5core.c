/*
 * Stand-in for the data-glove device and its native driver (p5core).
 * It plays back a sample file instead of reading a glove: the file that the environment variable
 * P5_GLOVE names holds one sample a line, "x y z yaw pitch roll thumb index middle ring pinky buttons"
 * (buttons as bits A=1 B=2 C=4 D=8); blank lines and lines starting with '#' are skipped.
 * Only glove 0 exists. The record starts with the layout that P5Glove reads at fixed offsets.
 */
#include <stdbool.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct CP5Base {
    int buttonMap[3];                                /* 0: finger 0 thumb .. 4 pinky for left, middle, right */
    float mouse[3];                                  /* 12 */
    int position[3];                                 /* 24 */
    float yaw, yawRel, pitch, pitchRel, roll, rollRel; /* 36 .. 56 */
    float bend[5];                                   /* 60 .. 76, thumb .. pinky */
    /* The stand-in's own state. */
    FILE *file;
    int index;
    bool mouseState, inverted[3], clipSet;
    int clip[6];
    int clickSensitivity[5];
    float origin[3];
    float bendZero[5];
    float raw[11];                                   /* the current sample: x y z yaw pitch roll, five bends */
    int buttons;
    char path[512];
} CP5Base;

/* P5Glove allocates the record with this size (CP5Base in P5Glove.cs). */
_Static_assert(sizeof(CP5Base) == 736, "the record size must match CP5Base in P5Glove.cs");

void *new(unsigned int size) { return calloc(1, size); }
void delete(void *pointer) { free(pointer); }

CP5Base *Construct(CP5Base *core)
{
    memset(core, 0, sizeof *core);
    core->buttonMap[0] = 1;
    core->buttonMap[1] = 2;
    core->buttonMap[2] = 3;
    return core;
}

void CloseDevice(CP5Base *core)
{
    if (core != NULL && core->file != NULL) {
        fclose(core->file);
        core->file = NULL;
    }
}

void Destruct(CP5Base *core) { CloseDevice(core); }

void SelectDevice(CP5Base *core, int index) { core->index = index; }

static FILE *openCal(CP5Base *core, const char *mode)
{
    char name[sizeof core->path + 4];
    snprintf(name, sizeof name, "%s.cal", core->path);
    return fopen(name, mode);
}

bool Initialize(CP5Base *core)
{
    const char *path = getenv("P5_GLOVE");
    CloseDevice(core);
    if (core->index != 0 || path == NULL)
        return false;
    snprintf(core->path, sizeof core->path, "%s", path);
    core->file = fopen(core->path, "r");
    if (core->file == NULL)
        return false;
    FILE *cal = openCal(core, "r");
    if (cal != NULL) {
        for (int i = 0; i < 5; i++)
            if (fscanf(cal, "%f", &core->bendZero[i]) != 1)
                core->bendZero[i] = 0;
        fclose(cal);
    }
    return true;
}

static bool readSample(CP5Base *core)
{
    char line[1024];
    float *r = core->raw;
    int buttons;
    while (core->file != NULL && fgets(line, sizeof line, core->file) != NULL) {
        if (sscanf(line, " %f %f %f %f %f %f %f %f %f %f %f %i", &r[0], &r[1], &r[2], &r[3], &r[4], &r[5],
                   &r[6], &r[7], &r[8], &r[9], &r[10], &buttons) == 12) {
            core->buttons = buttons;
            return true;
        }
    }
    return false;
}

void Process(CP5Base *core)
{
    readSample(core);
    for (int i = 0; i < 3; i++) {
        float p = core->raw[i] - core->origin[i];
        if (core->inverted[i])
            p = -p;
        core->position[i] = (int)p;
        if (core->clipSet && p < core->clip[2 * i])
            p = core->clip[2 * i];
        if (core->clipSet && p > core->clip[2 * i + 1])
            p = core->clip[2 * i + 1];
        core->mouse[i] = p;
    }
    core->yawRel = core->raw[3] - core->yaw;
    core->yaw = core->raw[3];
    core->pitchRel = core->raw[4] - core->pitch;
    core->pitch = core->raw[4];
    core->rollRel = core->raw[5] - core->roll;
    core->roll = core->raw[5];
    for (int i = 0; i < 5; i++) {
        float b = core->raw[6 + i] - core->bendZero[i];
        core->bend[i] = b < 0 ? 0 : b;
    }
}

bool GetButton(CP5Base *core, int button) { return (core->buttons >> button) & 1; }
bool GetMouseState(CP5Base *core) { return core->mouseState; }
void SetMouseState(CP5Base *core, bool value) { core->mouseState = value; }
bool GetInvertedX(CP5Base *core) { return core->inverted[0]; }
void SetInvertedX(CP5Base *core, bool value) { core->inverted[0] = value; }
bool GetInvertedY(CP5Base *core) { return core->inverted[1]; }
void SetInvertedY(CP5Base *core, bool value) { core->inverted[1] = value; }
bool GetInvertedZ(CP5Base *core) { return core->inverted[2]; }
void SetInvertedZ(CP5Base *core, bool value) { core->inverted[2] = value; }

/* The mapping stays as Construct set it. */
void RefreshButtonMapping(CP5Base *core) { (void)core; }

void SetClipRegion(CP5Base *core, int xStart, int xEnd, int yStart, int yEnd, int zStart, int zEnd)
{
    int clip[6] = { xStart, xEnd, yStart, yEnd, zStart, zEnd };
    memcpy(core->clip, clip, sizeof clip);
    core->clipSet = true;
}

/* finger is a Fingers flag: Thumb 65536 .. Pinky 1048576. */
void SetClickSensitivity(CP5Base *core, int finger, int value)
{
    for (int i = 0; i < 5; i++)
        if (finger == 65536 << i)
            core->clickSensitivity[i] = value;
}

void CalibratePosition(CP5Base *core) { memcpy(core->origin, core->raw, sizeof core->origin); }
void CalibrateSensors(CP5Base *core) { memcpy(core->bendZero, core->raw + 6, sizeof core->bendZero); }

void SaveSensors(CP5Base *core)
{
    FILE *cal = openCal(core, "w");
    if (cal == NULL)
        return;
    for (int i = 0; i < 5; i++)
        fprintf(cal, "%g\n", core->bendZero[i]);
    fclose(cal);
}
