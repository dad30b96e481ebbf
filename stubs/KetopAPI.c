/*
 * Stand-in for KetopAPI.dll, the teach pendant's device library (built as libKetopAPI.so).
 * The program calls it to reset the pendant after a restart; these machines have no pendant,
 * so each call is traced to standard error and succeeds.
 */
#include <stdint.h>
#include <stdio.h>

int32_t KtpAPIInit(void)
{
    fputs("[KetopAPI] KtpAPIInit\n", stderr);
    return 0;
}

int32_t KtpReset(void)
{
    fputs("[KetopAPI] KtpReset: pendant reset requested\n", stderr);
    return 0;
}
