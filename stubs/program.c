/* Stand-in for the app and the service that the installer stops and starts; they are not part
   of this code. It runs until it is killed. It is native because Mono names every managed
   process "mono-sgen"; a native file NAME.exe is found by GetProcessesByName("NAME"). */
#include <unistd.h>

int main(void)
{
    for (;;)
        pause();
}
