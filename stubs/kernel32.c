/* Stand-in for the Windows kernel's job object calls, in the non-Windows build only. A job is a
   plain non-null token: nothing is bound to it, and nothing is ended when it is closed. */
#include <stdint.h>

void *CreateJobObjectW(void *attributes, const uint16_t *name) {
    return (void *)1;
}

int SetInformationJobObject(void *job, int infoClass, void *info, unsigned int length) {
    return job != 0;
}

int AssignProcessToJobObject(void *job, void *process) {
    return job != 0 && process != 0;
}

int CloseHandle(void *handle) {
    return handle != 0;
}
