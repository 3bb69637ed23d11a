/*
 * Stand-in for the joystick driver t_joy_dll.dll, which these machines lack.
 * The "device" is a state file named by the environment variable T_JOY_STATE:
 * it is there when that file exists, and the file holds the states of the ten
 * buttons, numbers separated by white space, 0 for released.
 */
#include <stdio.h>
#include <stdlib.h>
#include <stdint.h>
#include <unistd.h>

static const char *state_file(void)
{
    return getenv("T_JOY_STATE");
}

/* BOOL: true when the device is there. */
int InitJoyStick(void)
{
    const char *fn = state_file();
    return fn != NULL && access(fn, R_OK) == 0;
}

/* Button num (1..10), read from the state file at each call. */
int64_t GetJoyStickKey(int16_t num)
{
    const char *fn = state_file();
    long long v = 0;
    FILE *f;
    int i;
    if (fn == NULL || num < 1 || num > 10 || (f = fopen(fn, "r")) == NULL)
        return 0;
    for (i = 1; i <= num; i++) {
        if (fscanf(f, "%lld", &v) != 1) {
            v = 0;
            break;
        }
    }
    fclose(f);
    return v;
}
