/*
 * Stand-in for user32's PostThreadMessage, for the program under Mono on Linux.
 * Linux has no Windows thread message queue, so this delivers nothing and returns 0
 * (the message was not posted), as user32 does when it cannot post.
 * The program's project builds it into its output folder as libuser32.so.
 */
int PostThreadMessage(unsigned int idThread, unsigned int Msg, void *wParam, void *lParam)
{
    return 0;
}
