/* stubs/coredll: a plain stand-in for the handheld OS library (Windows CE coredll) that Ordering
   (013) calls through DllImport, built as libcoredll.so by Ordering.csproj. There is no message
   queue of the handheld to drain nor a keyboard to press on this machine: PeekMessage finds no
   message and keybd_event presses nothing. */
int PeekMessage(void *msg, void *hwnd, unsigned int filterMin, unsigned int filterMax, unsigned int remove)
{
    return 0;
}

void keybd_event(unsigned char vk, unsigned char scan, unsigned int flags, unsigned int extraInfo)
{
}
