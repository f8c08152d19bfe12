/* Stand-in for Windows' dwmapi.dll (the window manager), built into libdwmapi.so where Mono looks for dwmapi.dll.
 * Only DwmSetWindowAttribute, as Form1 calls it: there is no DWM here, so every attribute is unsupported and gets
 * E_INVALIDARG, which Form1 discards, keeping the default caption. */

int DwmSetWindowAttribute(void *hwnd, unsigned attr, const void *value, unsigned size)
{
    return (int)0x80070057; /* E_INVALIDARG */
}
